/*
 * Records a configured hero item as taken for the level's achievement tracking when a hero
 * collides with the object. TakeItemBehavior loads the item data in Init and logs when the
 * parameter or the item is missing. OnCollisionTakeItem subscribes only if that load succeeded, so
 * Init must run before RegisterEvents.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class TakeItemBehavior : BehaviorScript
    {
        protected HeroItemData _itemData;

        public override void RegisterEvents()
        {
            
        }

        public override void Init()
        {
            base.Init();

            string itemFile = ParamString("item", null);
            if(itemFile != null)
            {
                _itemData = GameCore.GetHeroItemData(itemFile);
                if (_itemData == null)
                {
                    LogErr("Unable to found [item = {0}]", itemFile);
                }
            }
            else
            {
                LogErr("Undefined param '$item'");
            }
        }

        protected void TakeItem()
        {
            if (_itemData != null)
            {
                GameJnG.AchievementManager.LevelTakenItemDataList.Add(_itemData);
            }
        }
    }

    public class OnCollisionTakeItem : TakeItemBehavior
    {
        public override void RegisterEvents()
        {
            if (_itemData != null)
            {
                MyObject.OnCollision += OnCollision;
            }
        }

         protected void OnCollision(GameObject myObject, GameObject collisionObject, Vector2  contactPoint, Vector2  normal)
        {
            // Only objects with a hero attached count; any other collision is ignored.
            if (collisionObject.MyHero != null)
            {
                TakeItem();
            }
        }
    }
}
