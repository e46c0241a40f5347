/*
 * Fades a part's alpha from its current value to a random target from $alpha, over a random
 * duration from $duration divided by 1000. At the end it either destroys the part or stops
 * updating and starts the exit. RegisterEvents picks the part, the target and the speed. OnUpdate
 * steps the alpha and writes it with SetAlphaToAll, or with SetColorToAll when the main part's RGB
 * should be kept.
 */
using System;
using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    public class OnStateFade: ExitStateBehavior
    {
        private FloatRange _targetAlphaRange;
        private FloatRange _durationRange;
        private float _targetAlpha;
        private float _duration;
        private float _speed;
        private float _currAlpha;
        private bool _destroy;
        private bool _useMainPart;
        private bool _useMainColor;
        GameObject _fadePart;
        GameObject _mainPart;



        public override void RegisterEvents()
        {
            MyObject.OnUpdate += OnUpdate;

            if (_doInEditor)
            {
                MyObject.OnEditorUpdate += OnUpdate;
            }

            if (_useMainPart)
            {
                _fadePart = MyObject.GetMainPart();
            }
            else
            {
                _fadePart = MyObject;
            }

            // The target is clamped to 0..255 so the byte casts below stay within range.
            _targetAlpha = MathHelper.Clamp(_targetAlphaRange.GetRandom(), 0, 255);
            _duration = _durationRange.GetRandom();
            _currAlpha = _fadePart.Alpha;

            if (_duration > 0)
            {
                // The speed is alpha per unit of elapsed time; fading from 255 to 0 over 0.5 gives
                // 510. With a duration of zero or less, _speed keeps its earlier value.
                _speed = Math.Abs(_currAlpha - _targetAlpha) / _duration;
            }
        }

        
        public override void Init()
        {
            base.Init();

            _targetAlphaRange = ParamRange("alpha", 0);
            _durationRange = ParamRange("duration", 1000) / 1000;
            _useMainPart = ParamBool("main", true);
            _useMainColor = ParamBool("main_color", false);

            // The main part is cached here because its RGB is read on every update when
            // $main_color is set.
            _mainPart = MyObject.GetMainPart();

            // $destroy defaults to the alpha range's IsZero, so a zero alpha range ends in
            // destruction unless $destroy says otherwise.
            _destroy = ParamBool("destroy", _targetAlphaRange.IsZero);           
        }

        private void OnUpdate(float elapsedTime)
        {
            if (Utils.ChangeValueToTarget(ref _currAlpha, _targetAlpha, _speed * elapsedTime))
            {
                if (_destroy)
                {
                    _fadePart.Destroy();
                    // Returns at once so the destroyed part is not written to again.
                    return;
                }
                else
                {
                    MyObject.OnUpdate -= OnUpdate;
                    MyObject.OnEditorUpdate -= OnUpdate;
                    StartExit();
                }
            }

            // The finishing step without destroy also reaches this point, so the target alpha is
            // written. With $main_color, the main part's RGB is copied together with the alpha on
            // every update.
            if (_useMainColor)
            {
                _fadePart.SetColorToAll((int)_mainPart.Color.R, (int)_mainPart.Color.G, (int)_mainPart.Color.B, (byte)_currAlpha);
            }
            else
            {
                _fadePart.SetAlphaToAll((byte)_currAlpha);
            }
        }
    }
}
