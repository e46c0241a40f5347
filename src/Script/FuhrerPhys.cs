/*
 * Binds an object's linked objects to it and pulls it toward its path position with a physics
 * force. In game mode, Init makes the body dynamic and walks the linked objects by Z order. Each
 * one with a rigid body is welded to the object. The rest are taken out of their layer and
 * re-added as children at their current offset. In the editor, the transformation is saved when
 * each editor update begins. If the selected object was moved with Ctrl held, its linked objects
 * are shifted by the same amount.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using SyreVel.Editor;

namespace SyreVel.Script
{
	public class FuhrerPhys : BehaviorScript
	{
		private Transformation _oldTrans;
        public override void RegisterEvents()
        {
            MyObject.OnUpdate += OnUpdate;
            MyObject.OnEditorUpdateBegin += OnEditorUpdateBegin;
            MyObject.OnEditorUpdateEnd += OnEditorUpdateEnd;
        }

		public override void Init()
		{
			base.Init();
			if (!GameCore.IsEditorEnabled && MyObject.LinkedObjectList != null)
			{
                GameObject[] children = MyObject.LinkedObjectList.OrderBy(o => o.ZOrder).ToArray();
				MyObject.RigidBody.IsStatic = false;
				foreach (GameObject c in children)
				{
					if (c.RigidBody != null)
					{
						c.RigidBody.IsStatic = false;
						c.RigidBody.FixedRotation = false;
						// Welded parts stop being destroyed when out of view.
						c.DestroyOutOfView = OutOfFrame.None;
						MyObject.RigidBody.AddJoint(FarseerPhysics.Dynamics.Joints.JointType.Weld, c.RigidBody, c.WorldPosition, c.WorldPosition);
                    } else
					{
						// Removed from both layer lists before being attached, so the layer no
						// longer holds it directly.
						c.MyLayer.GameObjectList.Remove(c);
                        c.MyLayer.VisibleGameObjectList.Remove(c);
						Vector2 relPos = c.Position - MyObject.Position;
						// Offset and Z order become relative: child Z 5 under object Z 3 gives 2.
						MyObject.AddChildRelative(c, relPos.X, relPos.Y, c.ZOrder - MyObject.ZOrder);
					}
				}

			}
		}

        public void OnEditorUpdateBegin(Editor.Editor editor, float elapsedTime)
        {
            _oldTrans = new Transformation(MyObject.WorldTransformation);
        }

        public void OnEditorUpdateEnd(Editor.Editor editor, float elapsedTime)
        {
            if (_oldTrans != null && MyObject.LinkedObjectList != null && editor.CurrentObject == MyObject && _oldTrans.Position != MyObject.Position && GameInput.ControlDown)
            {
                foreach (GameObject o in MyObject.LinkedObjectList)
                {
                    o.SetPosition(o.Position + MyObject.Position - _oldTrans.Position);
                }
            }
        }

        public void OnUpdate(float elapsedTime)
        {
            Vector2 pos = MyObject.MyPath.GetPosition(MyObject.PathTime) + MyObject.PathOscilation;
            Vector2 velocity = Utils.GetVelocityVector2(20000, Utils.GetRotationTo(MyObject.WorldPosition, pos));
            // The force is scaled by the distance to the path point plus oscillation, so it falls
            // to zero on arrival.
            MyObject.ApplyForce(velocity * 0.02f * (MyObject.WorldPosition - pos).Length());
        }
    }
}
