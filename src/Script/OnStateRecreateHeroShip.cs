/*
 * Takes the hero of this object, or else the hero of the main part, and clears its object
 * reference. That hero then creates a small ship in the main layer at this object's world
 * position. Nothing happens when neither has a hero.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using SyreVel.JnG;
using SyreVel;

namespace SyreVel.Script
{
    /// <summary>
    /// Recreate Normal Hero Small Ship from Mech Hunter.
    /// </summary>
    public class OnStateRecreateHeroShip: BehaviorScript
    {
        public override void RegisterEvents()
        {
            Hero exHero = MyObject.MyHero != null ? MyObject.MyHero : MyObject.GetMainPart().MyHero;
            if (exHero != null)
            {
                exHero.MyObject = null;
                exHero.CreateSmallShip(MyLevel.MainLayer, MyObject.WorldPosition);
            }
        }
    }
}
