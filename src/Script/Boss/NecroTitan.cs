/*
 * Boss script with an empty event registration, so it attaches no handlers.
 */
using SyreVel.JnG;

namespace SyreVel.Script.Boss
{
    class NecroTitan : BehaviorScript
    {
        public override void RegisterEvents() {}
    }
}
