namespace SyreVel
{
    /// <summary>
    /// Defines an animation for a sprite. Animations are just a series of frames played over time and can be set to loop.
    /// Animation is updated by game
    /// Class has recycling object pool in game.
    /// </summary>
    public class SpriteAnimator
    {
        /// <summary>
        /// Loops the animation or not.
        /// </summary>
        public bool IsLooped;

        /// <summary>
        /// Returns animation state.
        /// </summary>
        public AnimStateEnum AnimState;

        /// <summary>
        /// Atlas frame numbers indexed by _currentFrame. Set by SetFrames and shared with the
        /// caller.
        /// </summary>
        private int[] _frameArray;

        private float _timer;

        private int _currentFrame;

        /// <summary>
        /// Returns -1 when _currentFrame is negative. This happens after a non-looped run over an
        /// empty frame array.
        /// </summary>
        public int AtlasFrame
        {
            get
            {
                if (_currentFrame >= 0)
                    return _frameArray[_currentFrame];

                return -1;
            }
        }

        public float Duration { get; internal set; }

        public SpriteAnimator()
        {
        }

        /// <summary>
        /// Restarts playback from the first frame. IsLooped is left as it was.
        /// </summary>
        public void SetFrames(int[] frameArray, float duration)
        {
            _frameArray = frameArray;
            Duration = duration;
            _timer = 0f;
            _currentFrame = 0;
            AnimState = AnimStateEnum.Start;
        }

        /// <summary>
        /// Resets the animator to its freshly constructed state before it goes back to the pool.
        /// </summary>
        public void ClearSpriteAnimator()
        {
            IsLooped = false;
            AnimState = AnimStateEnum.Unknown;

            Duration = 0f;
            _frameArray = null;
            _timer = 0f;
            _currentFrame = 0 ; 
        }

        /// <summary>
        /// Returns true only on the update where the timer reaches Duration. A finished non-looped
        /// animator stays in LastReached and returns false afterwards.
        /// </summary>
        public bool Update(float elapsedTime)
        {
            if (AnimState != AnimStateEnum.LastReached)
            {
                _timer += elapsedTime;

                if (_timer >= Duration)
                {
                    if (IsLooped)
                    {
                        AnimState = AnimStateEnum.Forward;
                        // Leftover time past Duration is dropped, and the frame shown on this
                        // update is not recomputed.
                        _timer = 0f;
                    }
                    else
                    {
                        AnimState = AnimStateEnum.LastReached;
                        _currentFrame = _frameArray.Length - 1;
                        _timer = Duration;
                    }
                    return true;
                }
                else
                {
                    AnimState = AnimStateEnum.Forward;
                    // With 4 frames over 1.0 s, a timer of 0.6 gives 0.6 / 0.25 = 2.4, which
                    // selects frame 2.
                    _currentFrame = (int)(_timer / (Duration / _frameArray.Length));
                }
            }
            return false;
        }
    }
}
