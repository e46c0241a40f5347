/*
 * Each update sets velocity to (sin of the X phase, minus cos of the Y phase) scaled per axis by
 * max_velocity, then advances the phases by change_speed, converted from degrees per second.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class VelocityOscilator : BehaviorScript
	{
		Vector2 _max_velocity;
		Vector2 _startAngle;
		Vector2 _radians;
		Vector2 _changeSpeed;
		Vector2 _startPosition;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
			if ( _doInEditor )
			{
				MyObject.OnEditorUpdate += OnUpdate;
			}

			_startPosition = MyObject.WorldPosition;
			// The start phases come from _startAngle, so Init has to run before this or the phases
			// start at zero.
			_radians = new Vector2( MathHelper.ToRadians( _startAngle.X ), MathHelper.ToRadians( _startAngle.Y ) );
		}

		public override void Init()
		{
			base.Init();
			// The default Y of 0 means the object has no vertical velocity unless one is set.
			_max_velocity = ParamVector2( "max_velocity", 100, 0 );
			_startAngle = ParamVector2( "start_angle" );
			_changeSpeed = ParamVector2( "change_speed", 100, 0 );
			_changeSpeed = new Vector2( MathHelper.ToRadians( _changeSpeed.X ), MathHelper.ToRadians( _changeSpeed.Y ) );
		}

		public void OnUpdate( float elapsedTime )
		{
			MyObject.SetVelocity( new Vector2( Utils.Sin( _radians.X ), -Utils.Cos( _radians.Y ) ) * _max_velocity );
			_radians += _changeSpeed * elapsedTime;
		}
	}
}
