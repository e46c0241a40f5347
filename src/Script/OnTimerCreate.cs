/*
 * Calls the inherited CreateObjectList each time a random interval from $timer runs out; the
 * interval is divided by 1000, so the default 1000 becomes 1. A count of 9999, the default, is
 * never decremented and so repeats without end. Init draws the first interval. Once the count is
 * used up, the next expiry removes the update handlers.
 */
using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    /// <summary>
    /// Create new GameObject every specified time until deadline.
    /// </summary>
    public class OnTimerCreate: CreateObjectBehavior
    {
        FloatRange _timerRange;
        int _loopCount;
        float _timer;

        public override void RegisterEvents()
        {
            MyObject.OnUpdate += Update;
            // Editor updates are added only when the script acts in the editor and the editor is
            // enabled.
            if (_doInEditor && GameCore.IsEditorEnabled)
            {
                MyObject.OnEditorUpdate += Update;
            }
        }

        public override void Init()
        {
            base.Init();

            _timerRange = ParamRange("timer", 1000, 1000) / 1000;
            _loopCount = ParamRandomInt("loop", 9999);

            _timer = Utils.GetRandom(_timerRange);
        }

        public void Update(float elapsedTime)
        {
            _timer -= elapsedTime;
            if (_timer <= 0)
            {
                if (_loopCount <= 0)
                {
                    MyObject.OnUpdate -= Update;
                    MyObject.OnEditorUpdate -= Update;
                }
                else
                {
                    // Example: $loop 3 creates three times, and the fourth expiry removes the
                    // handlers.
                    if (_loopCount < 9999)
                    {
                        _loopCount -= 1;
                    }

                    _timer = _timerRange.GetRandom();

                    CreateObjectList();
                }
            }
        }
               

    }
}
