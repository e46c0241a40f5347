/*
 * Interpolates the object's scale linearly from its value at registration to a target over a
 * duration, then unhooks its handlers and starts the exit state. Duration is read in thousandths
 * and scale in percent, so 1000 and 200 become 1 and 2.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class ScaleFader : ExitStateBehavior
    {
        private Vector2 _originalScale;
        private Vector2 _deltaScale;


        private Vector2 _targetScale;
        private float _duration;
        private float _timer;

        public override void Init ()
        {
            base.Init();
            _duration = Param("duration", 1000f) / 1000f;
            _targetScale = ParamVector2("scale", 200f, 200f) / 100f;
        }

        public override void RegisterEvents()
        {
            if (DoInEditor)
            {
                MyObject.OnEditorUpdate += OnUpdate;
            }
            MyObject.OnUpdate += OnUpdate;
            _timer = 0;
            _originalScale = MyObject.Scale;
            // The delta is fixed at registration, so the fade starts from whatever scale the
            // object has then.
            _deltaScale = _targetScale - _originalScale;
        }

        private void OnUpdate(float elapsedTime)
        {
            if (_timer.ChangeValueToTarget(_duration, elapsedTime))
            {
                MyObject.OnUpdate -= OnUpdate;
                MyObject.OnEditorUpdate -= OnUpdate;
                StartExit();
            }
            // When the timer equals the duration, this gives the original scale plus the full
            // delta, which is the target.
            MyObject.SetScale(_originalScale + (_deltaScale * (_timer / _duration)));
        }
    }
}
