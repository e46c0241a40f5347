/*
 * Plays a random animation from $anim on Spine track $track, then waits a random $pause before the
 * next play. The number of plays is drawn from $loop, and a negative count loops forever.
 * RegisterEvents draws the count and subscribes UpdatePause, which runs StartAnim once the pause
 * timer is at or below zero. That happens immediately while the timer holds its default of 0.
 * OnSpineAnimCompleted counts plays down and, after the last one, starts the exit instead of
 * another pause.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class OnStateSpineAnim: ExitStateBehavior
    {
        private int _trackNumber;
        private string[] _animNameArray;
        private IntRange _loopCountRange;
        private FloatRange _pauseRange;
        private bool _bNeverendingLoop;

        private int _loopCounter;
        private float _pauseTimer;


        public override void RegisterEvents()
        {
            _loopCounter = _loopCountRange.GetRandom();
            // With the default $loop of 1, the animation plays once and then the exit follows.
            if (_loopCounter < 0)
            {
                _bNeverendingLoop = true;
            }
            else
            {
                _bNeverendingLoop = false;
            }

            MyObject.OnUpdate += UpdatePause;
        }

        public override void Init()
        {
            base.Init();
            _trackNumber = ParamInt("track", 0);
            _animNameArray = ParamStringArray("anim");
            _loopCountRange = ParamIntRange("loop", 1);
            _pauseRange = ParamRange("pause", 0f, 0f) / 1000;
        }

        private void StartAnim()
        {
            string _animName = Utils.GetRandomItem(_animNameArray, "");
            MyObject.ResetSpineTrack(_trackNumber);

            // On failure only an error is logged, and no completion handler is added.
            if (MyObject.SetSpineAnimation(_trackNumber, _animName, false))
            {
                MyObject.OnSpineAnimCompleted += OnSpineAnimCompleted;
            }
            else
            {
                LogErr("Unable to set spine anim to '{0}'", _animName);
            }

            // Removing UpdatePause here makes StartAnim run once per pause.
            MyObject.OnUpdate -= UpdatePause;
        }

        private void UpdatePause(float elapsedTime)
        {
            _pauseTimer -= elapsedTime;
            if (_pauseTimer <= 0)
            {
                StartAnim();
            }
        }

        private void OnSpineAnimCompleted(int trackNumber, int loopCount)
        {
            // Completions on other tracks are ignored. The handler unsubscribes itself so each
            // play is counted once.
            if (trackNumber == _trackNumber)
            {
                MyObject.OnSpineAnimCompleted -= OnSpineAnimCompleted;

                if (_bNeverendingLoop == false)
                {
                    _loopCounter -= 1;
                    // Example: with $loop 3, completions bring the counter to 2, 1 and 0, and the
                    // third completion starts the exit.
                    if (_loopCounter <= 0)
                    {
                        MyObject.OnUpdate -= UpdatePause;
                        StartExit();
                        return;
                    }
                }

                // start pause
                _pauseTimer = _pauseRange.GetRandom();
                MyObject.OnUpdate += UpdatePause;
            }
        }
    }
}
