/*
 * Each update, scales the object's damage by its hero's X scale; only objects with a hero at
 * registration get the handler. The base damage is captured on the first update, so every frame
 * multiplies that original value and does not compound.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class DamageByHeroScale : BehaviorScript
    {
        private float _damage;
        private bool _isInitialized;

        public override void RegisterEvents()
        {
            if (MyObject.MyHero != null)
            {
                MyObject.OnUpdate += OnUpdate;
            }
        }

        private void OnUpdate(float elapsedTime)
        {
            if (!_isInitialized)
            {
                _damage = MyObject.Damage;
                _isInitialized = true;
            }
            if (MyObject.MyHero != null)
            {
                MyObject.Damage = _damage * MyObject.MyHero.MyObject.Scale.X;
            }
        }
    }
}
