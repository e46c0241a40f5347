/*
 * On registration pushes every dynamic object of the chosen target classes that is visible within
 * radius of this object, then starts the exit.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
	public class OnStateImpulsInRadius : ExitStateBehavior
	{
		private TargetClass _targetClass;
		private float _radius;
		private Vector2Range _impulseRange;


		// --------------------------------
		// RegisterEvents
		// --------------------------------

		public override void RegisterEvents()
		{
			DoImpulse();
			StartExit();
		}


		// --------------------------------
		// Init
		// --------------------------------

		public override void Init()
		{
			base.Init();
			_radius = Param("radius", 500);
			// The default range lies between (0,-5) and (0,-10). Each object gets its own random
			// pick.
			_impulseRange = ParamVector2Range("impulse", 0, -5, 0, -10);

			string[] targetClass = ParamStringArray("target_class");
			if (targetClass != null)
			{
				// Without a target_class parameter, all enemies are affected.
				_targetClass = DataUtils.GetTargetClassByStringArray(targetClass);
			}
			else
			{
				_targetClass = TargetClass.AllEnemy;
			}
		}


		// --------------------------------
		// DoImpulse
		// --------------------------------

		private void DoImpulse()
		{
			System.Collections.Generic.List<GameObject> goList = MyLevel.GetVisibleObjectsInRangeInAllPhysLayers(MyObject.WorldPosition, _targetClass, _radius);

			foreach (GameObject go in goList)
			{
				if (go.IsDynamic)
				{
					// The impulse is the mass times the picked vector, which by impulse = mass ×
					// change in velocity gives every object the same velocity change regardless of
					// its mass.
					go.ApplyLinearImpulse(go.RigidBody.Mass * (_impulseRange.GetRandom()));
				}
			}
			// The list from the level search is handed back to the allocator after the loop.
			GameCore.Allocator.DeleteAliasingGameObjectList(goList);
		}
	}
}
