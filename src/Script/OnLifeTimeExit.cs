/*
 * Starts the exit sequence once the object's timer reaches a lifetime drawn from $exit_time, which
 * is divided by 1000 (the default 1000 becomes 1). The check runs on every update until it fires,
 * once.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class OnLifeTimeExit: OnLifeTimeBehavior
    {
        public override void RegisterEvents()
        {
            base.RegisterEvents();
            MyObject.OnUpdate += OnUpdate;
        }

        public override void Init()
        {            
            base.Init();
            _exitTimeRange = ParamRange("exit_time", 1000) / 1000;
        }

        private void OnUpdate(float elapsedTime)
        {
            if (MyObject.Timer >= _exitTime)
            {
                // Unsubscribes before StartExit so that a further update cannot start a second
                // exit.
                MyObject.OnUpdate -= OnUpdate;

                StartExit();

                IsDone = true;
            }
        }
    }
}
