/*
 * Runs a burning man: immortal at first, he runs back and forth and screams at random times until
 * a roll turns him into the end-of-burn object.
 */
using SyreVel;

namespace SyreVel.Script.Man
{
    /// <summary>
    /// BehaviorKillableMan
    /// </summary>
    public class Burn : BehaviorKillableMan
    {
        private float _screamTimer;

        public override void RegisterEvents()
        {
            // Only the update is hooked; the killable base's hit, shock and water handlers are not
            // registered here.
            MyObject.OnUpdate += OnUpdate;
        }

        public override void Init()
        {
            base.Init();

            // Starts immortal and unable to catch fire again. After half a second of life,
            // OnUpdate makes him mortal.
            SetImmortal(true);
            _noBurn = true;

            SetDirection(GetRandomDirection());

            MyObject.SpriteRenderer.Atlas = GameCore.GetSpriteAtlas("man_burn");
            MyObject.SpriteRenderer.ChangeAnim("burn", 0.5f);
            _stateTimer = Utils.GetRandom(0.75f, 2f);
            // Caps horizontal speed at 240 against the force of 2000 applied each update.
            _maxSpeed = new Microsoft.Xna.Framework.Vector2(240f, 999f);
        }

        protected void OnUpdate(float elapsedTime)
        {
            if (MyObject.LifeTime > 0.5f)
            {
                SetImmortal(false);
            }

            _screamTimer -= elapsedTime;
            if (_screamTimer <= 0f)
            {
                MyObject.PlaySound( string.Format("man_burn_{0}", Utils.GetRandom(3)) );
                _screamTimer = Utils.GetRandom(0.75f, 2f);
            }

            //Update burn state...
            _stateTimer -= elapsedTime;

            // When the run time is up, a roll of 0 ends the burn. Otherwise he turns around for
            // another 0.75-2 seconds.
            if(_stateTimer <= 0f)
            {
                int ch = Utils.GetRandom(3);

                if(ch == 0)
                {
                    MyObject.SwitchToObject("man_burn_end", true, _switchOffset);
                    return;
                }
                else
                {
                    _stateTimer = Utils.GetRandom(0.75f, 2f);
                    SwitchDirection();
                }
            }

            ApplyDirectionForceX(2000f);

            base.Update(elapsedTime);
        }
    }
}
