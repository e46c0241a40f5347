/*
 * Jet sensor that deals damage over time. Every 0.1 s it hits each live, mortal contact with a
 * tenth of its dps value. It overrides HitEffect so the effect attaches to the struck object
 * rather than the sensor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class HeroJetSensor : HeroHitSensor
	{
		private List<GameObject> _contactList;
		private float _hitTimer;
		private float _dps;
		private float _hitDelay = 0.1f;

		public HeroJetSensor()
		{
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
			_dps = Param("dps", 0f);
		}

		public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
		{
			if (collisionObject.PhysClass == PhysClass.Bonus) // don't add hit effect on bonuses 
			{
				return;
			}

			if (!_contactList.Contains(collisionObject)) // new collide
			{
				_contactList.Add(collisionObject);
				_contactPoint = contactPoint;
			}
		}

		public void OnSeparation(GameObject go)
		{
			_contactList.Remove(go);
		}

		public void Update(float elapsedTime)
		{
			if (_hitTimer > 0)
			{
				_hitTimer -= elapsedTime;
			}

			if (_hitTimer <= 0) // hit at once 
			{
				for (int i = _contactList.Count - 1; i >= 0; i--)
				{
					GameObject go = _contactList[i];
					if (go.IsDestroyed)
					{
						_contactList.RemoveAt(i);
					} 
					else
					{
						if (!go.IsImmortal && !go.IsKilled && 
							((go.MaxHP > 0) || (!go.IsMainPart && go.GetMainPart().MaxHP > 0)))
						{
							if (go.RigidBody != null)
							{
								if (!go.RigidBody.IsSensor || go.Damage > 0)
								{
									// With dps 50 each tick deals 5, which adds up to 50 per
									// second.
									go.Hit(_dps * _hitDelay, MyObject.DamageType, MyObject);
								}
							}
						}
					}
					// Set for every list entry, destroyed ones included, so any non-empty list
					// restarts the 0.1 s wait.
					_hitTimer = _hitDelay;
				}
			}
		}

		protected override void HitEffect(GameObject go, Vector2 contactPoint)
		{
			if (contactPoint != Vector2.Zero)
			{
				GameObject hitObject = go.MyLayer.CreateObjectByPartData(_hitData, contactPoint, Vector2.One, 0f);
				// Attached to the struck object at its current offset so the effect follows that
				// object.
				go.AddChildRelative(hitObject, hitObject.WorldPosition.X - go.WorldPosition.X, hitObject.WorldPosition.Y - go.WorldPosition.Y);
			}
		}
	}
}
