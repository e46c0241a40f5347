/*
 * On kill, sends a "fall" link to all linked objects and pushes each linked object that has a
 * rigid body away. FallAndThrowBehavior holds the push, and OnKillFallAndThrow runs it once, then
 * unsubscribes.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class FallAndThrowBehavior : BehaviorScript
	{
		public override void RegisterEvents()
		{
		}

		protected void FallAndThrow()
		{
			if (MyObject.LinkedObjectList != null)
			{
				MyObject.SendLinkToAll(MyObject, "fall", 0, true);
				foreach (GameObject obj in MyObject.LinkedObjectList)
				{
					if (obj.RigidBody != null)
					{
						// The linear impulse is ten times the body's mass, directed along this
						// object's rotation toward the linked object.
						obj.ApplyLinearImpulse(Utils.GetVelocityVector2(obj.RigidBody.Mass * 10, MyObject.GetRotationToTarget(obj, 0)));
						// The spin impulse is mass times a random factor from 4 to 10, signed by
						// that rotation. The resulting rotation speed is then clamped to -6..6.
						obj.ApplyAngularImpulse(obj.RigidBody.Mass * Utils.GetRandom(4, 10, false) * (MyObject.GetRotationToTarget(obj, 0) < 0 ? -1 : 1));
						if (obj.RotationSpeed < -6)
						{
							obj.RotationSpeed = -6;
						}
						else if (obj.RotationSpeed > 6)
						{
							obj.RotationSpeed = 6;
						}
					}
				}
			}
		}
	}

	public class OnKillFallAndThrow : FallAndThrowBehavior
	{
		public override void RegisterEvents()
		{
			MyObject.OnKill += OnKill;
		}

		private void OnKill()
		{
			FallAndThrow();
			MyObject.OnKill -= OnKill;
		}
	}
}
