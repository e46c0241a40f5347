using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    /// <summary>
    /// Attach itself to Linked object as a child. Useful at start level.
    /// </summary>
    public class OnStateLinkedChild: BehaviorScript
    {
        public override void RegisterEvents()
        {
            // Only linked objects without a parent are attached, keeping their current offset and
            // z order.
            if (MyObject.LinkedObjectList != null && DoInEditor)
            {
                foreach (GameObject go in MyObject.LinkedObjectList)
                {
                    if (go.ParentObject == null)
                    {
                        // Uses local positions, so the offset is correct only when both objects
                        // share a frame.
                        Vector2 posDelta = go.Position - MyObject.Position;
                        MyObject.AddChildRelative(go, posDelta.X, posDelta.Y, go.ZOrder);
                    }
                }
            }
        }
    }
}
