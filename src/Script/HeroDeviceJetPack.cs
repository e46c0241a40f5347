/*
 * Lets the hero eject a jetpack object from the ship and later call it back, and ejects it
 * automatically when the hero is killed. MyHero.JetPackObject is the shared state. When it exists,
 * activation sends it the land_on_ship link; when it does not, a new jetpack is created at the
 * hero. Update copies the live jetpack's HP into _jetPackHP, so the next ejection starts from that
 * value instead of full HP.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class HeroDeviceJetPack : ItemBehaviorScript
    {
        PartData _jetPackData;
        PartData _ejectData;

        private bool _isJetPackObjectActive { get { return MyHero.JetPackObject != null; } }
        /// <summary>
        /// -1 marks that no HP has been recorded yet, so a new jetpack keeps its default HP;
        /// RegisterEvents resets it to this value.
        /// </summary>
        float _jetPackHP = -1;

        public override void RegisterEvents()
        {
            MyItem.OnActivated += OnActivated;
            MyHero.MyObject.OnKill += OnHeroKill;

            _jetPackHP = -1;
        }

        public override void StartInSlot()
        {
            base.StartInSlot();
            MyHero.IsJetPackInstalled = true;            
        }

        public override void Init()
        {
            base.Init();

            _jetPackData = GameCore.GetPartData("hero_jetpack");
            _ejectData = GameCore.GetPartData("hero_jet_pack_eject");
        }

        void OnHeroKill()
        {
            // Ejects only when no jetpack is out yet. The eject effect here is created on the
            // layer at the hero's world position, while OnActivated attaches it to the hero as a
            // child.
            if (!_isJetPackObjectActive)
            {
                EjectJetPack();

                MyLayer.CreateObjectByPartData(_ejectData, MyHero.MyObject.WorldPosition, MyHero.MyObject.Scale, 0, -1, false);
            }
        }

        void EjectJetPack()
        {
            if (MyHero.JetPackObject == null)
            {
                GameObject jetPackObject = MyHero.MyObject.MyLayer.CreateObjectByPartData(_jetPackData,
                                                                                            MyHero.MyObject.WorldPosition,
                                                                                            Vector2.One,
                                                                                            0,
                                                                                            -1,
                                                                                            true);
                if (jetPackObject != null)
                {
                    if (_jetPackHP >= 0)
                        jetPackObject.CurrentHP = _jetPackHP;

                    // While the time compressor is on, the upward speed of 900 is divided by
                    // GameCore.TimeFactor, so a factor of 0.3 gives 3000.
                    if (GameJnG.IsTimeCompressorEnabled)
                        jetPackObject.SetVelocity(MyLayer.ScrollSpeed.X, -900 / GameCore.TimeFactor);
                    else
                        jetPackObject.SetVelocity(MyLayer.ScrollSpeed.X, -900);

                    MyHero.SetJetPackObject(jetPackObject);
                }
            }
        }

        void OnActivated()
        {
            if (_isJetPackObjectActive)
                MyHero.JetPackObject.DoOnLink(MyHero.MyObject, "land_on_ship");
            else
            {
                EjectJetPack();
                MyHero.MyObject.CreateChildByPartData(_ejectData, false);
            }
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            if (MyHero.JetPackObject != null) 
            {
                _jetPackHP = MyHero.JetPackObject.CurrentHP;

                // With IsZeldorPanzerEnabled the stored value is ten times the live HP, so 40
                // becomes 400.
                if (MyHero.IsZeldorPanzerEnabled)
                    _jetPackHP *= 10;
            }
        }
    }
}
