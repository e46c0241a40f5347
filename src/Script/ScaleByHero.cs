/*
 * Each update, multiplies the object's scale from Init by its hero's world scale; objects without
 * a hero at registration get no handler. Using the captured scale keeps the product from
 * compounding across frames.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class ScaleByHero : BehaviorScript
    {
        private Vector2 _originalScale;

        public override void Init()
        {
            base.Init();
            _originalScale = MyObject.Scale;
        }

        public override void RegisterEvents()
        {
            if (MyObject.MyHero != null)
            {
                MyObject.OnUpdate += OnUpdate;
            }
        }

        private void OnUpdate(float elapsedTime)
        {
            if (MyObject.MyHero != null)
            {
                MyObject.SetScale(_originalScale * MyObject.MyHero.MyObject.WorldScale);
            }
        }
    }
}
