/*
 * Drives an object's fade alpha over time from script parameters: Init reads fade-in and fade-out
 * durations (given in thousandths and divided by 1000) and the option flags, RegisterEvents hooks
 * Update to the object's update events and may zero the alpha before the first frame, and Update
 * advances one shared timer each frame. While the timer is inside the fade-in window, alpha ramps
 * up from zero to the captured original alpha. After that it either fades out after a fixed hold,
 * scales with the lifetime, or, with no fade-out, restores the original alpha, unhooks itself and
 * marks the script done. Alpha values are fractions of 255.
 */
namespace SyreVel.Script
{
    public class AlphaFader : BehaviorScript
    {
        float _fadeInTime;
        float _fadeOutTime;
        float _fullTime;
        float _timer;
        bool _bFadeOutByLifeTime = true;
        bool _bDestroyOnFadeOut = true;
        float _originalAlpha;
        bool _bApplyToChildren;
        bool _parentAlphaStart;
        bool _useStateAlpha;
        /// <summary>
        /// Uses the object's own lifetime when it is below float.MaxValue or the object is the main
        /// part; otherwise it falls back to the parent's lifetime, so a child with no limit of its
        /// own follows its parent.
        /// </summary>
        float _lifeTime  { get { return (MyObject.LifeTime < float.MaxValue || MyObject.IsMainPart) ? MyObject.LifeTime : MyObject.ParentObject.LifeTime; } }
        #region Events

        public override void RegisterEvents()
        {
            if (_doInEditor && GameCore.IsEditorEnabled)
            {
                this.MyObject.OnEditorUpdate += this.Update;
            }


            this.MyObject.OnUpdate += this.Update;

            if(_useStateAlpha)
            {
                // With state_alpha the original alpha is read again here, replacing the Init
                // value, so the fade target reflects the alpha at registration; this happens
                // before the parent alpha copy below.
                _originalAlpha = MyObject.Alpha / 255f;
            }

            _timer = 0;
            if (MyObject.ParentObject != null && _parentAlphaStart)
            {
                MyObject.Alpha = MyObject.ParentObject.Alpha;
                MyObject.CurrentState.Color.A = MyObject.Alpha;
            }
            if (_fadeInTime > 0)
            {
                if(_doInEditor == true || GameCore.IsEditorEnabled == false)
                {
                    // Start at zero so the first frames ramp up from invisible; in the editor this
                    // only happens when the script is set to run there.
                    MyObject.SetFadeAlpha(0, _bApplyToChildren);
                }
            }
        }

        #endregion  // Events

        #region Init
        public override void Init()
        {
            base.Init();

            _fadeInTime = Param("time_in", 0)/1000.0f;
            _fadeOutTime = Param("time_out", 0) / 1000.0f;
            _originalAlpha = MyObject.Alpha / 255f;

            // Without time_out, percent_out sets the fade-out duration to the share of the
            // lifetime past that percentage, e.g. lifetime 4 and percent_out 75 give 4 - 3 = 1. At
            // 100 or more, fade-out stays zero and out_life_time keeps its default of true.
            if (_fadeOutTime <= 0)
            {
                int percent = ParamInt("percent_out", 100);
                if(percent < 100)
                {
                    _fadeOutTime = _lifeTime - _lifeTime * percent / 100f;
                }
            }
            else
            {
                _bFadeOutByLifeTime = ParamBool("out_life_time", true);
                _bDestroyOnFadeOut = ParamBool("destroy_on_out", true);
            }
            // _fullTime is the hold at full alpha between fade-in and fade-out, and it is read
            // only when a fixed time_out is used with out_life_time off.
            if (_bFadeOutByLifeTime == false)
            {
                _fullTime = Param("time_full", 0) / 1000.0f;
            }
           
            _bApplyToChildren = ParamBool("apply_to_children", true);
            _parentAlphaStart = ParamBool("parent_alpha_start", false);

            _useStateAlpha = ParamBool("state_alpha", false);
        }
        #endregion  // Init
        public void Update(float elapsedTime)
        {
            _timer += elapsedTime;
            // Linear fade-in, e.g. fade-in 0.5, timer 0.25 and original alpha 0.8 give 0.4.
            if (_fadeInTime > 0 && _timer <= _fadeInTime)
            {
                MyObject.SetFadeAlpha(_originalAlpha * (_timer/_fadeInTime), _bApplyToChildren);
            }
            else if(_fadeOutTime > 0)
            {
                if(_bFadeOutByLifeTime == false)
                {
                    // Fraction of the fade-out still left after fade-in and hold; e.g. in 0.5,
                    // full 1, out 2 and timer 2.5 give 1 - 1/2 = 0.5. During the hold the value is
                    // above 1 and is held at full alpha below.
                    float fadeOutPercent = 1 - ((_timer - _fadeInTime - _fullTime) / _fadeOutTime);
                    if (fadeOutPercent <= 0)
                    {
                        if (_bDestroyOnFadeOut)
                        {
                            MyObject.Destroy();
                        }
                        MyObject.SetFadeAlpha(0, _bApplyToChildren);
                        // Once alpha reaches zero, both update hooks are removed so the fade stops
                        // running.
                        this.MyObject.OnUpdate -= this.Update;
                        MyObject.OnEditorUpdate -= this.Update;
                    }
                    else
                    {
                        MyObject.SetFadeAlpha((fadeOutPercent < 1) ?_originalAlpha * fadeOutPercent : _originalAlpha, _bApplyToChildren);
                    }
                }
                else
                {
                    // Lifetime mode fades only once the lifetime is no longer above the fade-out
                    // duration, and it scales alpha by their ratio, e.g. lifetime 0.5 and fade-out
                    // 2 give a quarter of the original alpha. Otherwise it holds full alpha, and
                    // this branch never unhooks itself.
                    if (_fadeOutTime >= _lifeTime)
                    {
                        float fadeOutPercent = _lifeTime/_fadeOutTime;
                        
                        if (fadeOutPercent <= 0)
                        {
                            if (_bDestroyOnFadeOut)
                            {
                                MyObject.Destroy();
                            }
                            else
                            {
                                MyObject.SetFadeAlpha(0, _bApplyToChildren);
                            }
                        }
                        else
                        {
                            MyObject.SetFadeAlpha(_originalAlpha * fadeOutPercent, _bApplyToChildren);
                        }
                    }
                    else
                    {
                        MyObject.SetFadeAlpha(_originalAlpha, _bApplyToChildren);
                    }
                }
            }
            else
            {
                // No fade-out configured: once any fade-in is over, restore the original alpha,
                // unhook, and flag the script finished.
                MyObject.SetFadeAlpha(_originalAlpha, _bApplyToChildren);
                this.MyObject.OnUpdate -= this.Update;
                MyObject.OnEditorUpdate -= this.Update;
                IsDone = true;
            }

        }
    }
}
