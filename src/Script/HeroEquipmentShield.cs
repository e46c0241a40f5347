/*
 * Keeps the hero's shield across loadout changes and draws a shield visual while any shield
 * remains. Before a loadout is applied, the shield percentage and wait timer are saved. Afterwards
 * the shield is restored to the same percentage of the new maximum. The visual's alpha follows the
 * shield percentage.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;
using static SyreVel.JnG.HeroItem;

namespace SyreVel.Script
{
    public class HeroEquipmentShield : ItemBehaviorScript
    {
        GameObject _shieldObject;
        PartData _shieldData;

        float _oldShieldPercent;
        float _oldShieldWaitTimer;

        public override void Init()
        {
            base.Init();
            _shieldData = GameCore.GetPartData("hero_shield");
        }

        public override void RegisterEvents()
        {
            base.RegisterEvents();
            _shieldObject = null;

            MyHero.OnBeforeApplyLoadout += OnBeforeApplyLoadout;
            MyHero.OnApplyLoadout += OnApplyLoadout;
        }

        void OnBeforeApplyLoadout()
        {
            if (MyHero != null)
            {
                _oldShieldPercent = MyHero.ShieldPercent;
                _oldShieldWaitTimer = MyHero.ShieldWaitTimer;
            }
            else
            {
                _oldShieldPercent = 0;
                _oldShieldWaitTimer = 0;
            }
        }

        void OnApplyLoadout()
        {
            // A percentage is restored rather than an amount: 50% of an old 200 maximum becomes
            // 150 under a new 300 maximum.
            MyHero.SetShield(MyHero.MaxShield * _oldShieldPercent);
            MyHero.ShieldWaitTimer = _oldShieldWaitTimer;
        }

        public override void Update(float elapsedTime)
        {
            if (MyHero.ShieldPercent <= 0)
            {
                if (_shieldObject != null)
                {
                    _shieldObject.Destroy();
                    _shieldObject = null;
                }
            }
            else
            {
                if (_shieldObject == null)                
                    _shieldObject = MyObject.CreateChildByPartData(_shieldData);                

                // A half-full shield gives alpha 127, because the byte cast truncates 127.5.
                _shieldObject.Alpha = (byte)(255 * MyHero.ShieldPercent);
            }
        }
    }
}
