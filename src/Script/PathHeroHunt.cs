/*
 * Each update, for each axis with a positive hunt speed, moves the object's path oscillation
 * offset toward the nearest hero and keeps it within plus or minus the hunt range. Far from the
 * hero, velocity ramps toward the maximum speed. Within the slow zone, velocity scales with the
 * square root of the distance. Near either range edge, speed is capped the same way so the object
 * brakes, and at the edge it is clamped. Events change speeds and ranges at runtime.
 */
using SyreVel.JnG;
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class PathHeroHunt : BehaviorScript
	{
		public static string[] PathEvents = new string[] { "hunt_speed_x", "hunt_speed_y", "hunt_max_x", "hunt_max_y" };
		private Vector2 _velocity;
		private Vector2 _huntMaxSpeed;
		private Vector2 _huntMaxRange;
		private Vector2 velocityToHero;
		/// <summary>
		/// Width of the zone, both around the hero and inside each range edge, where speed follows
		/// max speed times the square root of the distance divided by 200.
		/// </summary>
		const float huntSlowZone = 200;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += Update;
		}

		public override void Init()
		{
			// An axis whose hunt speed is zero or negative is never moved.
			_huntMaxSpeed = ParamVector2( "hunt_speed" );
			// Defaults to 999 on each axis, so the offset can move up to 999 units either way.
			_huntMaxRange = ParamVector2( "hunt_max_range", 999, 999 );
		}

		public void Update( float elapsedTime )
		{
			Hero hero = MyObject.FindNearestHero();
			// Twice max speed per second, so the velocity goes from 0 to full speed in half a
			// second outside the slow zone.
			float huntAcceleration = _huntMaxSpeed.X * 2 * elapsedTime;
			if ( _huntMaxSpeed.X > 0 )
			{
				// The velocity persists between frames in velocityToHero, so outside the slow zone
				// the object accelerates instead of jumping to full speed.
				float deltaX = hero.MyObject.WorldPosition.X - MyObject.WorldPosition.X;
				if ( deltaX < -huntSlowZone )
				{
					velocityToHero.X -= huntAcceleration;
					if ( velocityToHero.X < -_huntMaxSpeed.X )
					{
						velocityToHero.X = -_huntMaxSpeed.X;
					}
				}
				else if ( deltaX > huntSlowZone )
				{
					velocityToHero.X += _huntMaxSpeed.X * 2 * elapsedTime;
					if ( velocityToHero.X > _huntMaxSpeed.X )
					{
						velocityToHero.X = _huntMaxSpeed.X;
					}
				}
				else if ( deltaX > 0 )
				{
					// Example: max speed 100 and deltaX 50 give 100 * sqrt(50 / 200) = 50. A
					// deltaX of exactly 0 matches no branch, and the previous velocity is kept.
					velocityToHero.X = _huntMaxSpeed.X * Utils.Sqrt( deltaX / huntSlowZone );
				}
				else if ( deltaX < 0 )
				{
					velocityToHero.X = -_huntMaxSpeed.X * Utils.Sqrt( -deltaX / huntSlowZone );
				}

				// Edge braking: with range 999, speed 100 and offset 899, the cap is sqrt(100 /
				// 200) * 100 ≈ 70.7 toward the edge. It only limits motion toward that edge.
				if ( MyObject.PathOscilation.X <= -_huntMaxRange.X + huntSlowZone )
				{
					float speedSignMaxH = Utils.Sqrt( (_huntMaxRange.X + MyObject.PathOscilation.X) / huntSlowZone ) * -_huntMaxSpeed.X;
					if ( speedSignMaxH > velocityToHero.X )
					{
						velocityToHero.X = speedSignMaxH;
					}
				}
				else if ( MyObject.PathOscilation.X >= _huntMaxRange.X - huntSlowZone )
				{
					float speedSignMaxH = Utils.Sqrt( (_huntMaxRange.X - MyObject.PathOscilation.X) / huntSlowZone ) * _huntMaxSpeed.X;
					if ( speedSignMaxH < velocityToHero.X )
					{
						velocityToHero.X = speedSignMaxH;
					}
				}

				_velocity.X = velocityToHero.X;
				MyObject.PathOscilation.X += _velocity.X * elapsedTime;
				// Hitting a range limit clamps the offset and zeroes the velocity, so acceleration
				// starts again from rest.
				if ( MyObject.PathOscilation.X <= -_huntMaxRange.X )
				{
					velocityToHero.X = 0;
					MyObject.PathOscilation.X = -_huntMaxRange.X;
				}
				else if ( MyObject.PathOscilation.X >= _huntMaxRange.X )
				{
					velocityToHero.X = 0;
					MyObject.PathOscilation.X = _huntMaxRange.X;
				}
			}

			// The Y axis repeats the X logic with its own speed, range and hero distance.
			if ( _huntMaxSpeed.Y > 0 )
			{
				float deltaY = hero.MyObject.WorldPosition.Y - MyObject.WorldPosition.Y;
				if ( deltaY < -huntSlowZone )
				{
					velocityToHero.Y -= _huntMaxSpeed.Y * 2 * elapsedTime;
					if ( velocityToHero.Y < -_huntMaxSpeed.Y )
					{
						velocityToHero.Y = -_huntMaxSpeed.Y;
					}
				}
				else if ( deltaY > huntSlowZone )
				{
					velocityToHero.Y += _huntMaxSpeed.Y * 2 * elapsedTime;
					if ( velocityToHero.Y > _huntMaxSpeed.Y )
					{
						velocityToHero.Y = _huntMaxSpeed.Y;
					}
				}
				else if ( deltaY > 0 )
				{
					velocityToHero.Y = _huntMaxSpeed.Y * Utils.Sqrt( deltaY / huntSlowZone );
				}
				else if ( deltaY < 0 )
				{
					velocityToHero.Y = -_huntMaxSpeed.Y * Utils.Sqrt( -deltaY / huntSlowZone );
				}

				if ( MyObject.PathOscilation.Y <= -_huntMaxRange.Y + huntSlowZone )
				{
					float speedSignMaxH = Utils.Sqrt( (_huntMaxRange.Y + MyObject.PathOscilation.Y) / huntSlowZone ) * -_huntMaxSpeed.Y;
					if ( speedSignMaxH > velocityToHero.Y )
					{
						velocityToHero.Y = speedSignMaxH;
					}
				}
				else if ( MyObject.PathOscilation.Y >= _huntMaxRange.Y - huntSlowZone )
				{
					float speedSignMaxH = Utils.Sqrt( (_huntMaxRange.Y - MyObject.PathOscilation.Y) / huntSlowZone ) * _huntMaxSpeed.Y;
					if ( speedSignMaxH < velocityToHero.Y )
					{
						velocityToHero.Y = speedSignMaxH;
					}
				}

				_velocity.Y = velocityToHero.Y;
				MyObject.PathOscilation.Y += _velocity.Y * elapsedTime;
				if ( MyObject.PathOscilation.Y <= -_huntMaxRange.Y )
				{
					velocityToHero.Y = 0;
					MyObject.PathOscilation.Y = -_huntMaxRange.Y;
				}
				else if ( MyObject.PathOscilation.Y >= _huntMaxRange.Y )
				{
					velocityToHero.Y = 0;
					MyObject.PathOscilation.Y = _huntMaxRange.Y;
				}
			}
		}

		/// <summary>
		/// The checks are independent, and each matching event overwrites one component with the
		/// event's integer value.
		/// </summary>
		public override void DoEvent( BehaviorEvent pathEvent, BehaviorTimeLine sourceTimeLine )
		{
			if ( Utils.Equals( pathEvent.Name, PathEvents[0] ) )
			{
				_huntMaxSpeed.X = pathEvent.ValueInt;
			}

			if ( Utils.Equals( pathEvent.Name, PathEvents[1] ) )
			{
				_huntMaxSpeed.Y = pathEvent.ValueInt;
			}

			if ( Utils.Equals( pathEvent.Name, PathEvents[2] ) )
			{
				_huntMaxRange.X = pathEvent.ValueInt;
			}

			if ( Utils.Equals( pathEvent.Name, PathEvents[3] ) )
			{
				_huntMaxRange.Y = pathEvent.ValueInt;
			}
		}
	}
}
