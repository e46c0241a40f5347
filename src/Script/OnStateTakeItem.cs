using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    public class OnStateTakeItem: TakeItemBehavior
    {
        public override void RegisterEvents()
        {
            // Takes the item once, when the state starts.
            TakeItem();
        }        
    }
}
