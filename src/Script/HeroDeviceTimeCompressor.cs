/*
 * Slows game time while active. Activation sets the target time factor to 0.3, spends 100 mana,
 * plays a sound, and attaches an effect to the hero's jet_fx child, or to the hero if that child
 * is absent. Update keeps the effect alive, plays the sound again shortly before the end, and
 * counts the timer down. When the timer reaches zero, or when the item is removed from its slot,
 * time eases back to factor 1 and the effect is destroyed.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class HeroDeviceTimeCompressor : ItemBehaviorScript
    {
        float _timer = 0;
        float _duration;

        PartData _effectData;

        GameObject _effectObject;

        bool _wasEndSoundPlayed;

        public override void RegisterEvents()
        {
            MyItem.OnActivated += OnActivated;
        }

        public override void Init()
        {
            base.Init();
            _effectData = GameCore.GetPartData("hero_time_compressor");
        }

        public override void RecalculateParams()
        {
            base.RecalculateParams();

            _duration = Param("duration", 2);
            // The parameter is quartered, so the default 2 gives a 0.5-second timer.
            _duration /= 4;
        }

        void OnActivated()
        {
            GameCore.TargetTimeFactor = 0.3f;
            GameCore.TimeFactorChangeSpeed = 1.75f;

            GameJnG.IsTimeCompressorEnabled = true;
            _wasEndSoundPlayed = false;
            _timer = _duration;
            
            GameObject parent = MyHero.MyObject.GetChildByIdDeep("jet_fx") ?? MyHero.MyObject;
            
            _effectObject = parent.CreateChildByPartData(_effectData);
            // The 0.25-second lifetime is renewed on every update while active, so the effect
            // expires on its own shortly after renewals stop.
            _effectObject.LifeTime = .25f;

            MyHero.UseMana(100);
            GameCore.PlaySound("device_time_compressor", 100);
        }

        void CancelTimeCompresion()
        {
            GameCore.TargetTimeFactor = 1;
            GameCore.TimeFactorChangeSpeed = .75f;
            
            GameJnG.IsTimeCompressorEnabled = false;
            _effectObject?.Destroy();
            _effectObject = null;
        }

        public override void RemoveFromSlot()
        {
            base.RemoveFromSlot();
            CancelTimeCompresion();
        }

        public override void Update(float elapsedTime)
        {
            if (GameJnG.IsTimeCompressorEnabled)
            {
                if (_effectObject != null)
                    _effectObject.LifeTime = .25f;

                if (!_wasEndSoundPlayed &&
                    _timer < .1f)
                {
                    _wasEndSoundPlayed = true;
                    GameCore.PlaySound("device_time_compressor", 100);
                }

                if (Utils.ChangeValueToTarget(ref _timer, 0, elapsedTime))
                    CancelTimeCompresion();
            }
        }
    }
}
