/*
 * Sets the immortal flag of every hero that has a game object to $immortal (default true) when the
 * state registers. Heroes without an object are skipped.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;
using SyreVel;

namespace SyreVel.Script
{
    /// <summary>
    /// Set Hero Immortal status
    /// </summary>
    public class OnStateHeroImmortal: BehaviorScript
    {
        bool _isImmortal;

        public override void RegisterEvents()
        {
            foreach (Hero hero in GameJnG.HeroList)
            {
                if (hero.MyObject != null)
                {
                    hero.MyObject.IsImmortal = _isImmortal;
                }
            }
        }

        public override void Init()
        {
            base.Init();

            _isImmortal = ParamBool("immortal", true);
        }


    }
}
