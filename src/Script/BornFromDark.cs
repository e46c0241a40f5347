/*
 * Fades its object in from fully transparent and then replaces it. Once alpha reaches 1, the
 * inherited CreateObjectList spawns the configured objects and the object destroys itself.
 * Optional flipping mirrors both the object and the inherited scale range, so that the spawned
 * objects match.
 */
using SyreVel.JnG;
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class BornFromDark : CreateObjectBehavior
    {
        #region Fields
        float _alpha;
        float _fadeInSpeed;
        #endregion

        #region Methods
        public override void RegisterEvents()
        {
            MyObject.OnUpdate += OnUpdate;
            MyObject.OnEditorUpdate += OnUpdate;
        }

        public override void Init()
        {
            base.Init();
            // "fade_in" is in 0-255 units per time unit; the default 255 gives a speed of 1, so
            // alpha reaches 1 after one unit of elapsed time.
            _fadeInSpeed = Param("fade_in", 255) / 255f;
            var flip = ParamIntRange("flip", 0);
            // The "flip" From value controls X and the To value controls Y: 1 always flips, and
            // values above 1 flip depending on Utils.GetRandom(1).
            if (flip.From == 1 || (flip.From > 1 && Utils.GetRandom(1) != 0))
            {
                MyObject.Scale.X *= -1;
                _scaleRange.FromX *= -1;
                _scaleRange.ToX *= -1;
            }
            if (flip.To == 1 || (flip.To > 1 && Utils.GetRandom(1) != 0))
            {
                MyObject.Scale.Y *= -1;
                _scaleRange.FromY *= -1;
                _scaleRange.ToY *= -1;
            }
        }

        protected void OnUpdate(float elapsedTime)
        {
            if (Utils.ChangeValueToTarget(ref _alpha, 1f, _fadeInSpeed * elapsedTime))
            {
                CreateObjectList();
                MyObject.Destroy();
            }
            MyObject.Color = new Color(_alpha, _alpha, _alpha, _alpha);
        }

        #endregion
    }
}
