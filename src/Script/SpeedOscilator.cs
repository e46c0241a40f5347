/*
 * Makes the object weave around its first velocity. The first update records that velocity and a
 * direction 90 degrees off it. Each update then adds sine of the phase times amplitude along that
 * direction and turns the object to face its new velocity.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class SpeedOscilator : BehaviorScript
	{
		Vector2 _startVelocity;
		float _startRotation;
		float _startOffset;
		float _amplitude;
		float _changeSpeed;
		bool _isInitialized;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
			// With _doInEditor, the same handler also runs on editor updates, sharing the same
			// phase.
			if ( _doInEditor )
			{
				MyObject.OnEditorUpdate += OnUpdate;
			}
		}

		public override void Init()
		{
			base.Init();
			_amplitude = Param( "amplitude", 100 );
			_changeSpeed = Param( "change_speed", 200 );
			// The start offset is converted to radians, but change_speed is not, so the phase
			// advances 200 radians per second by default.
			_startOffset = Utils.DegToRad( Param( "start_offset", 0 ) );
		}

		public void OnUpdate( float elapsedTime )
		{
			//Начальная инициализация
			if ( !_isInitialized )
			{
				_startVelocity = MyObject.Velocity;
				_startRotation = Utils.GetRotationFromZero( MyObject.Velocity ) + Utils.DegToRad( -90 );
				_isInitialized = true;
			}

			_startOffset += elapsedTime * _changeSpeed;
			MyObject.SetVelocity( _startVelocity + Utils.GetVelocityVector2( Utils.Sin( _startOffset ) * _amplitude, _startRotation ) );
			MyObject.SetRotation( Utils.GetRotationFromZero( MyObject.Velocity ) );
		}
	}
}
