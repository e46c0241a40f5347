/*
 * Hero sensor that keeps a list of everything it is touching and damages all of it at once every
 * 0.2 s. OnCollision records new contacts and the latest contact point, and shows an immediate
 * effect only while the cooldown is still running. OnSeparation drops contacts. Update prunes
 * destroyed objects, hits each live contact, and plays one effect per pass.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class HeroAirSensor : HeroHitSensor
	{
		private List<GameObject> _contactList;
		private float _hitTimer;
		private bool _newHit;

		public HeroAirSensor()
		{
			// Taken from the allocator in the constructor, so the list outlives later Init calls.
			_contactList = GameCore.Allocator.GetGameObjectList();
		}

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += new GameObject.OnUpdateHandler(Update);
			MyObject.OnCollision += new GameObject.OnCollisionHandler(OnCollision);
			MyObject.OnSeparation += new GameObject.OnGameObjectEventHandler(OnSeparation);
		}

		public override void Init()
		{
			base.Init();
			_hitTimer = 0;
		}

		protected void DoHitEffect(GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
		{
			if (_heroMainObject.MyHero.Shield <= 0)
			{
				if (collisionObject.Damage >= 0) // don't add hit effect on bonuses 
				{
					// A non-zero normal pushes the hero 16 units along it. Update passes
					// Vector2.Zero, so that path uses a small random offset instead.
					if (normal != Vector2.Zero)
					{
						_heroMainObject.SetPosition(_heroMainObject.WorldPosition + normal * 16);
					}
					else
					{
						_heroMainObject.SetPosition(_heroMainObject.WorldPosition.X + Utils.GetRandom(8, 12), _heroMainObject.WorldPosition.Y + Utils.GetRandom(8, 2));
					}

					// Only the first effect after a new contact uses the recorded point. Later
					// ones land at a random offset around the sensor, rotated with it.
					if (_newHit && _contactPoint != Vector2.Zero) // if a new collision
					{
						HitEffect(collisionObject, _contactPoint);
					} 
					else
					{
						HitEffect(collisionObject, MyObject.WorldPosition + Utils.RotateVector2(Utils.GetRandomVector2(-70, -10, 40, 10), MyObject.WorldRotation));
					}
				}
			}
			else // shield
			{
				if (_newHit && _contactPoint != Vector2.Zero) // if a new collision
				{
					ShieldHitEffect(collisionObject, _contactPoint);
				} 
				else
				{
					ShieldHitEffect(collisionObject, MyObject.WorldPosition + Utils.RotateVector2(Utils.GetRandomVector2(-100, -30, 80, 30), MyObject.WorldRotation));
				}
			}
		}

		public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
		{
			if (collisionObject.PhysClass == PhysClass.Bonus) 
			{
				return;
			}

			if (!_contactList.Contains(collisionObject)) // new collide
			{
				_contactList.Add(collisionObject);
				_contactPoint = contactPoint;
				_newHit = true;

				// A contact made while _hitTimer is 0 or less gets its effect from the next Update
				// pass instead of here.
				if (_heroMainObject != null && _hitTimer > 0)
				{
					DoHitEffect(collisionObject, contactPoint, normal);
					DoHUDHit(collisionObject, contactPoint);
				}
			}
		}

		public void OnSeparation(GameObject go)
		{
			_contactList.Remove(go);
		}

		public void Update(float elapsedTime)
		{
			if (_hitTimer > 0) {
				_hitTimer -= elapsedTime;
			}
			int effect = 0;
			if (_hitTimer <= 0) // hit at once for all fix
			{
				// Walks backward so RemoveAt does not skip the element after a removed one.
				for (int i = _contactList.Count - 1; i >= 0; i--)
				{
					GameObject go = _contactList[i];
					if (go.IsDestroyed)
					{
						_contactList.RemoveAt(i);
					} 
					else
					{
						if (go.RigidBody != null)
						{
							// Solid bodies are always hit; sensor bodies only when they carry
							// positive damage.
							if (!go.RigidBody.IsSensor || go.Damage > 0)
							{
								Hit(go, go.WorldPosition, true);
								DoHUDHit(go, _contactPoint);
							}
						}
						// Only the first live contact in a pass produces a visual effect, even
						// when several are hit.
						if (effect == 0) // do one effect to one collision object
						{
							DoHitEffect(go, _contactPoint, Vector2.Zero);
						}
						effect++;
						// The cooldown restarts only when at least one live contact remains. An
						// empty list leaves the timer at zero, so the next new contact is
						// processed on the next frame.
						_hitTimer = 0.2f;
					}
				}
				_newHit = false;
			}
		}
	} 
}
