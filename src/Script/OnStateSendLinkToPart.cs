using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    /// <summary>
    /// Apply outgoing event to parts specified in $part_id
    /// </summary>
    public class OnStateSendLinkToPart : SendLinkToPart
    {
        public override void RegisterEvents()
        {
            base.RegisterEvents();

            // The link is sent only when DoInEditor is true.
            if (DoInEditor)
            {
                DoAction();
            }
        }
    }
}
