/*
 * Base for devices that drain mana continuously while _isEnabled is set; subclasses supply
 * OnManaOut.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public abstract class HeroDeviceManaPerSec : ItemBehaviorScript
    {
        protected float _manaPerSec;

        protected bool _isEnabled = false;

        public abstract void OnManaOut();

        public override void RecalculateParams()
        {
            base.RecalculateParams();
            _manaPerSec = Param("mana_per_sec", 0);
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            if (_isEnabled)
            {
                float mana = _manaPerSec * elapsedTime;

                // With mana_per_sec 20 and a 0.05-second frame, 1 mana is taken. If less than that
                // remains, mana is set to zero and OnManaOut is called on every such frame until
                // _isEnabled is cleared.
                if (MyHero.Mana >= mana)
                    MyHero.UseMana(mana);
                else
                {
                    MyHero.SetMana(0);
                    OnManaOut();
                }
            }
        }
    }
}
