/*
 * Sets up the shared firing behavior as a bazooka user, with its show/hide atlas, missile part, a
 * weapon-hide threshold of 60 and a jetpack object.
 */
using SyreVel;

namespace SyreVel.Script.Man
{
    /// <summary>
    /// BehaviorManFireBase
    /// </summary>
    public class BazookaFire : BehaviorManFireBase
    {
        public override void Init()
        {
            base.Init();

            _showHideAtlas = GameCore.GetSpriteAtlas("man_bazooka_out");
            _shotData = GameCore.GetPartData("man_bazooka_missile");

            _hideWeaponProbability = 60;
            _jetpackId = "man_jetpack_bazooka";
        }
    }
}
