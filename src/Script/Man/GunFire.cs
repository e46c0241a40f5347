/*
 * Sets up the shared firing behavior for a gun user, with its show/hide atlas, shot part, a
 * weapon-hide threshold of 20 and a jetpack object.
 */
using SyreVel;

namespace SyreVel.Script.Man
{
    /// <summary>
    /// BehaviorManFireBase
    /// </summary>
    public class GunFire : BehaviorManFireBase
    {
        public override void Init()
        {
            base.Init();

            _showHideAtlas = GameCore.GetSpriteAtlas("man_gun_out");
            _shotData = GameCore.GetPartData("man_gun_shot");

            _hideWeaponProbability = 20;
            _jetpackId = "man_jetpack_gun";
        }
    }
}
