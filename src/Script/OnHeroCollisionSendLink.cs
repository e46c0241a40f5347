/*
 * Sends a link to all linked objects once both players are finished. A player is finished by
 * touching this object as a hero or by having a destroyed hero, and with a single player the
 * second counts as finished. After sending, both handlers are removed and the object can destroy
 * itself.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class OnHeroCollisionSendLink : BehaviorScript
    {
        private string _linkOut;
        private bool _player1Done;
        private bool _player2Done;

        public override void RegisterEvents()
        {
            MyObject.OnCollision += OnCollision;
            MyObject.OnUpdate += OnUpdate;
        }

        public override void Init()
        {
            base.Init();

            _linkOut = ParamString("link_out", null);
        }

        public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
        {
            if( collisionObject.IsHero)
            {
                // A hero with PlayerNumber 1 sets _player2Done, and any other number sets
                // _player1Done.
                if(collisionObject.MyHero.PlayerNumber == 1)
                {
                    _player2Done = true;
                }
                else
                {
                    _player1Done = true;
                }
            }
        }
        private void OnUpdate(float elapsedTime)
        {
            // This is applied again on every update, so a single-player game needs only the first
            // flag.
            if ( GameJnG.PlayerCount < 2)
            {
                _player2Done = true;
            }

            foreach (Hero hero in GameJnG.HeroList)
            {
                if ( hero.IsDestroyed)
                {
                    // Here PlayerNumber 0 sets the first flag and any other number the second.
                    if(hero.PlayerNumber == 0)
                    {
                        _player1Done = true;
                    }
                    else
                    {
                        _player2Done = true;
                    }
                }
            }

            if (_player1Done && _player2Done)
            {
                MyObject.SendLinkToAll(MyObject, _linkOut);
                MyObject.OnCollision -= OnCollision;
                MyObject.OnUpdate -= OnUpdate;

                if ( ParamBool("destroy", false))
                {
                    MyObject.Destroy();
                }
            }
        }
    }
}
