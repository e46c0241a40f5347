/*
 * When DoInEditor allows, sends the $link_out event with $link_value (default 0) through the main
 * part's SendLinkToAll, with this object as sender, and then starts the exit.
 */
using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    /// <summary>
    /// Apply outgoing event to main part
    /// </summary>
    public class OnStateSendLink: ExitStateBehavior
    {
        private string _eventName;
        private int _eventValue;

        public override void RegisterEvents()
        {
            if (DoInEditor)
            {
                MyObject.GetMainPart().SendLinkToAll(MyObject, _eventName, _eventValue, true);
                StartExit();
            }
        }

        public override void Init()
        {
            base.Init();

            _eventName = ParamString("link_out");
            _eventValue = ParamInt("link_value", 0);
        }
    }
}
