/*
 * Behavior script whose RegisterEvents hooks nothing, so it adds no behavior of its own.
 */
namespace SyreVel.Script
{
    public class OnStateLog : BehaviorScript
    {

        #region Events

        public override void RegisterEvents()
        {
        }

        #endregion  // Events
    }
}
