/*
 * Switches a part to a state drawn at random from the state parameter whenever ChangeState is
 * called; the script hooks no events itself.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class BehaviorScriptChangeStateBase : BehaviorScript
    {
        private GameObject _targetPart;

        public override void RegisterEvents()
        {
        }

        public void ChangeState()
        {
            // If the part was not found, the call does nothing.
            if (_targetPart != null)
            {
                _targetPart.ChangePartState(ParamRandomString("state", ""));
            }
        }

        public override void Init()
        {
            // With a part_id, the part is searched for among the main part's descendants and an
            // error is logged if absent; otherwise the script's own object is used.
            string partId = ParamString("part_id");
            if (partId != null)
            {
                _targetPart = MyObject.GetMainPart().GetChildByIdDeep(partId);
                if (_targetPart == null)
                {
                    LogErr("Unable to find part '{0}' in object [{1}]", partId, MyObject.GetMainPart().Id);
                }
            }
            else
            {
                _targetPart = MyObject;
            }
        }
    }
}
