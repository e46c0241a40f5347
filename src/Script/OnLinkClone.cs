/*
 * When a link arrives, clones this script's own object into the sender's layer at the sender's
 * world position plus a configured offset, then switches the clone to a configured part state.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class OnLinkClone : OnLinkBehavior
	{
		protected string _initSateId;
		protected Vector2 _offset;

		protected override void DoAction(GameObject senderObject, string linkIn, int linkValue)
		{
			Vector2 position = senderObject.WorldPosition + _offset;
			GameObject go = GameObject.CloneObject(MyObject, senderObject.MyLayer, position, true);
			go.ChangePartState(_initSateId);
		}

		public override void Init()
		{
			base.Init();
			_initSateId = ParamString("init_state", "idle");
			_offset = ParamVector2("offset", 0, 0);
		}
	}
}
