using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    public class OnStateText: TextBehavior
    {
        public override void RegisterEvents()
        {
            // Sets the text once, when the state starts.
            SetText();
        }
    }
}
