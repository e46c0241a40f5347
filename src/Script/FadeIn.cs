/*
 * Fades an object's alpha up to full and then starts the exit sequence of its base behavior. Init
 * reads the speed and the start mode, RegisterEvents sets the starting fraction and hooks Update,
 * and Update steps the fraction toward 1 until it arrives.
 */
using SyreVel;

namespace SyreVel.Script
{
    public class FadeIn : ExitStateBehavior
    {
        float _alphaPecent;
        float _fadeSpeed;
        bool _fromZero;
        #region Events

        public override void RegisterEvents()
        {
            MyObject.OnUpdate += this.Update;

            if (DoInEditor)
            {
                MyObject.OnEditorUpdate += this.Update;
            }

            if (_fromZero)
            {
                _alphaPecent = 0;
            }
            else
            {
                _alphaPecent = MyObject.Alpha / 255.0f;
            }
        }

        #endregion  // Events

        #region Init
        public override void Init()
        {
            base.Init();

            // Converted from thousandths, so the default 1000 becomes a rise of 1.0 per unit of
            // elapsed time, a full fade from zero.
            _fadeSpeed = Param("fade_speed", 1000.0f)/1000.0f;
            _fromZero = ParamBool("from_zero", false);
        }
        #endregion  // Init

        public void Update(float elapsedTime)
        {
            // When ChangeValueToTarget reports arrival, the handlers are removed before StartExit
            // so Update no longer runs during the exit.
            if(Utils.ChangeValueToTarget(ref _alphaPecent, 1, _fadeSpeed * elapsedTime))
            {
                MyObject.OnUpdate -= this.Update;
                MyObject.OnEditorUpdate -= this.Update;
                MyObject.SetFadeAlpha(_alphaPecent, true);
                StartExit();
            }
            else
            {
                MyObject.SetFadeAlpha(_alphaPecent, true);
            }
        }
    }
}
