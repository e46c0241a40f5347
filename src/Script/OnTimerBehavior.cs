/*
 * Base for scripts that run DoAction a number of times given by $loop (default 1), each after a
 * random delay from $timer divided by 1000, and then start the exit sequence. RegisterEvents draws
 * the first delay and the count. OnUpdate counts down and draws the next delay before each action.
 */
namespace SyreVel.Script
{    
    public abstract class OnTimerBehavior: ExitStateBehavior
    {
        protected FloatRange _delayRange;
        protected float _timer;
        protected float _lastDelay;
        protected int _loopCount;

        public override void RegisterEvents()
        {
            MyObject.OnUpdate += OnUpdate;

            if (_doInEditor)
            {
                MyObject.OnEditorUpdate += OnUpdate;
            }

            _timer = Utils.GetRandom(_delayRange);
            _lastDelay = _timer;
            _loopCount = ParamRandomInt("loop", 1);
        }

        public override void Init()
        {
            base.Init();
            _delayRange = ParamRange("timer", 0) / 1000;
        }

        private void OnUpdate(float elapsedTime)
        {
            if (_loopCount > 0)
            {
                _timer -= elapsedTime;
                if (_timer <= 0)
                {
                    _loopCount -= 1;
                    _timer = Utils.GetRandom(_delayRange);

                    DoAction();

                    // Updated after DoAction, so inside DoAction _lastDelay is still the delay
                    // that just ran out.
                    _lastDelay = _timer;
                }
            }
            
            // A $loop of 0 or less exits on the first update without running any action.
            if (_loopCount <= 0)
            {
                MyObject.OnUpdate -= OnUpdate;
                MyObject.OnEditorUpdate -= OnUpdate;

                StartExit();
            }
        }

        protected virtual void DoAction()
        {

        }
    }
}
