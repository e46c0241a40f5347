/*
 * Each update moves the object's path offset along a sine wave perpendicular to the path
 * direction. With a nonzero scroll factor, the accumulated level scroll times that factor is added
 * on top.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class PathOscilator : BehaviorScript
	{
		private float _amplitudeY;
		private float _angle;
		private Vector2 _scrollCompensation;
		private float _scrollFactor;
		private Vector2 _changeSpeed;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += Update;
		}

		public override void Init()
		{
			_amplitudeY = ParamRandomRange( "amplitude", 10f );
			_angle = Utils.DegToRad( ParamRandomRange( "start_angle" ) );
			// The factor is a percentage: 50 makes the object follow half of the level scroll.
			_scrollFactor = Param( "scroll_factor" ) / 100;
			// Only the Y component is read: the phase advances 30 per second, in radians, as the
			// start angle is.
			_changeSpeed = new Vector2( 0, 30 );
		}

		public void Update( float elapsedTime )
		{
			_angle += _changeSpeed.Y * elapsedTime;
			if ( _scrollFactor == 0 )
			{
				// Subtracting 90 degrees from the path rotation points the swing across the path.
				MyObject.PathOscilation = Utils.GetVelocityVector2( Utils.Sin( _angle ) * _amplitudeY, MyObject.GetPathRotation() - Utils.DegToRad( 90 ) );
			}
			else
			{
				_scrollCompensation += MyLevel.ScrollSpeed * _scrollFactor * elapsedTime;
				MyObject.PathOscilation = Utils.GetVelocityVector2( Utils.Sin( _angle ) * _amplitudeY, MyObject.GetPathRotation() - Utils.DegToRad( 90 ) ) + _scrollCompensation;
			}
		}
	}
}
