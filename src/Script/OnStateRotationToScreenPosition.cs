using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    /// <summary>
    /// Rotate own GameObject toward specified screen position, use $position param.
    /// </summary>
    public class OnStateRotationToScreenPosition: ExitStateBehavior
    {
        public override void RegisterEvents()
        {
            // The position param is a percentage of a 1920x1080 virtual screen; the default 50,50
            // gives 960,540.
            Vector2 targetPos = new Vector2(1920, 1080) * ParamVector2("position", 50, 50) / 100;

            MyObject.SetRotation(Utils.GetRotationTo(MyObject.VirtualScreenPosition, targetPos, 0));

            // The rotation is instant, so the exit starts at once.
            StartExit();
        }
    }
}
