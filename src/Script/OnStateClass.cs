/*
 * On registration sets the object's physics and target classes from the parameters, deriving one
 * from the other when only one is given. It can also override the rigid body's static flag.
 */
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class OnStateClass : BehaviorScript
	{
		private string _targetClassId;
		private string _physClassId;
		private bool _bApplyToChildren;


		// --------------------------------
		// Init
		// --------------------------------

		public override void Init()
		{
			base.Init();

			_targetClassId = ParamString("target_class", null);
			_physClassId = ParamString("phys_class", null);
			_bApplyToChildren = ParamBool("apply_to_children", true);
		}


		// --------------------------------
		// RegisterEvents
		// --------------------------------

		public override void RegisterEvents()
		{
			TargetClass targetClass;
			PhysClass physClass;


			targetClass = TargetClass.None;
			physClass = PhysClass.None;

			// If both are given, each is parsed on its own. If only target_class is given, the
			// physics class is derived from it, and if only phys_class is given, the reverse
			// happens. If neither is given, both stay None.
			if (_targetClassId != null)
			{
				targetClass = DataUtils.GetTargetClassByString(_targetClassId);
				if (_physClassId == null)
				{
					physClass = DataUtils.GetPhysClassByTargetClass(targetClass);
				}
			}
			if (_physClassId != null)
			{
				physClass = DataUtils.GetPhysClassByString(_physClassId);
				if (_targetClassId == null)
				{
					targetClass = DataUtils.GetTargetClassByPhysClass(physClass);
				}
			}

			// Child parts receive the same classes unless apply_to_children is set to false.
			MyObject.SetHitAndTargetClass(physClass, targetClass, _bApplyToChildren);

			if (MyObject.RigidBody != null)
			{
				// The default is the body's current value, so only an explicit static parameter
				// changes it.
				MyObject.RigidBody.IsStatic = ParamBool("static", MyObject.RigidBody.IsStatic);
			}
		}
	}
}
