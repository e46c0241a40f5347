/*
 * Each update, sets the object's Y scale from its vertical position on the virtual screen, keeping
 * the X scale captured in Init.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class ScaleByCameraY : BehaviorScript
    {
        private Vector2 _originalScale;
        private float scaleFactor;

        public override void Init()
        {
            base.Init();
            _originalScale = new Vector2(MyObject.Scale.X, 1);
            scaleFactor = Param("scale_factor", 30f);
        }

        public override void RegisterEvents()
        {
            MyObject.OnUpdate += OnUpdate;
            if (DoInEditor)
            {
                MyObject.OnEditorUpdate += OnUpdate;
            }
        }

        private void OnUpdate(float elapsedTime)
        {
            // The Y scale is (y - 540) / 2160 times the factor. With factor 30, y 1080 gives 7.5,
            // y 540 gives 0, and smaller y turns it negative.
            MyObject.SetScale(_originalScale.X, _originalScale.Y * (MyObject.VirtualScreenPosition.Y - 540) / 1080 / 2 * scaleFactor);
        }
    }
}
