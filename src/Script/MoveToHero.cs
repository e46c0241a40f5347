/*
 * Moves the object toward the nearest hero with a distance-driven accelerate and brake state
 * machine, optionally switching part states when it starts moving or comes to rest. In
 * keep_distance mode it backs off inside the inner stop radius, brakes between the stop radii, and
 * approaches within start_radius. Otherwise it starts approaching inside start_radius but outside
 * the outer stop radius, and brakes to rest once it leaves that band.
 */
namespace SyreVel.Script
{
	using Microsoft.Xna.Framework;
	using SyreVel.JnG;

	public class MoveToHero : BehaviorScript
	{
		/// <summary>
		/// 1 means accelerating, -1 braking and 0 at rest.
		/// </summary>
		int _speedMode;
		float _startRadius;
		FloatRange _stopRadiusRange;
		float _speedUp;
		float _slowDown;
		float _maxSpeed;
		float _currSpeed;
		bool _keepDistance;
		int _jetPackMode;

		PartState _moveState;
		PartState _stayState;

		Vector2 _targetOffset;
		bool _compensateScroll;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
			_currSpeed = MyObject.Velocity.Length();
		}

		public override void Init()
		{
			base.Init();
			_startRadius = Param("start_radius", 100);
			// stop_radius is a range: From is used only with keep_distance, while To is the inner
			// limit of the approach band.
			_stopRadiusRange = ParamRange("stop_radius", 0);
			_maxSpeed = Param("max_speed", 500);
			_speedUp = Param("speed_up", 1000);
			// The braking rate defaults to the acceleration rate.
			_slowDown = Param("slow_down", _speedUp);
			_keepDistance = ParamBool("keep_distance", false);
			_targetOffset = ParamRandomVector2Range("offset");
			_jetPackMode = ParamInt("jet_pack_mode", 0);
			_compensateScroll = ParamBool("compensate_scroll");
			string s = ParamString("move_state", null);
			if (s != null)
				_moveState = MyObject.PartData.FindPartState(s);
			s = ParamString("stay_state", null);
			if (s != null)
				_stayState = MyObject.PartData.FindPartState(s);
		}

		void OnUpdate(float elapsedTime)
		{
			GameObject goHero = MyObject.FindNearestHeroObject(_jetPackMode);
			// Without a hero this frame, nothing is changed.
			if (goHero == null) return;
			Vector2 offset;
			// With compensate_scroll, the level scroll speed is passed to every velocity set
			// below.
			Vector2 scrollSpeed = _compensateScroll ? MyLevel.ScrollSpeed : Vector2.Zero;

			// The offset applies only when the found object is its hero's own main object, scaled
			// by that object's scale.
			if (goHero == goHero.MyHero.MyObject)
				offset = _targetOffset * goHero.Scale;
			else
				offset = Vector2.Zero;
			float dist = Utils.GetDistance(MyObject.WorldPosition, goHero.WorldPosition);
			if (_keepDistance)
			{
				if (dist < _stopRadiusRange.From)
				{
					_speedMode = 1;
					// Inside From the speed is driven toward -max_speed, so it moves along the
					// heading to the hero with a negative speed.
					Utils.ChangeValueToTarget(ref _currSpeed, -_maxSpeed, _speedUp * elapsedTime);
				}
				else if (dist < _stopRadiusRange.To)
				{
					_speedMode = -1;
					Utils.ChangeValueToTarget(ref _currSpeed, 0, _slowDown * elapsedTime);
				}
				else if (dist < _startRadius)
				{
					_speedMode = 1;
					Utils.ChangeValueToTarget(ref _currSpeed, _maxSpeed, _speedUp * elapsedTime);
				}

				// Beyond start_radius none of the branches above runs, and the last speed is kept.
				MyObject.SetRotationVelocity(_currSpeed,
					Utils.GetRotationTo(MyObject.WorldPosition, goHero.WorldPosition + offset), scrollSpeed);
				return;
			}

			// Example with start_radius 100 and stop To 20: an idle object at distance 60 starts
			// moving, and a moving one at 110 or 15 starts braking.
			if (_speedMode == 1)
			{
				if (dist > _startRadius || dist < _stopRadiusRange.To)
					_speedMode = -1;
			}
			else if (dist <= _startRadius && dist >= _stopRadiusRange.To)
			{
				_speedMode = 1;
				if (_moveState != null)
					MyObject.ChangePartState(_moveState);
			}

			if (_speedMode == 1)
			{
				Utils.ChangeValueToTarget(ref _currSpeed, _maxSpeed, _speedUp * elapsedTime);
				MyObject.SetRotationVelocity(_currSpeed,
					Utils.GetRotationTo(MyObject.WorldPosition, goHero.WorldPosition + offset), scrollSpeed);
			}
			else if (_speedMode == -1)
			{
				// When braking reaches zero, the mode becomes rest, the velocity is left as just
				// the scroll term, and the stay state is applied.
				if (Utils.ChangeValueToTarget(ref _currSpeed, 0, _slowDown * elapsedTime))
				{
					_speedMode = 0;
					MyObject.SetVelocity(scrollSpeed);
					if (_stayState != null)
						MyObject.ChangePartState(_stayState);
				}
				else
					MyObject.SetRotationVelocity(_currSpeed,
						Utils.GetRotationTo(MyObject.WorldPosition, goHero.WorldPosition + _targetOffset), scrollSpeed);
			}
		}
	}
}
