/*
 * Builds and sorts the list of items a shop sells. Build picks candidate item data from the
 * current level's content and the global content, based on the shop stage and game mode. AddItems
 * turns the chosen data into new HeroItem instances through AddItem, and Order sorts them.
 * AddItems, Order and RemoveItem each refresh the shop panel's slots afterward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SyreVel.JnG
{
    public class ShopOffer
    {
        public enum orderModeEnum
        {
            ByName,
            ByPrice
        }

        public orderModeEnum OrderMode;

        public List<HeroItem> ItemList;

        public ShopOffer()
        {
            this.ItemList = new List<HeroItem>();
        }

        public void Clear()
        {
            ItemList.Clear();
        }

        /// <summary>
        /// Items are grouped by shop divider type first, then sorted by name or by price inside
        /// each group. The sort builds a new list that replaces ItemList rather than sorting it in
        /// place.
        /// </summary>
        public void Order()
        {
            switch (this.OrderMode)
            {
                case orderModeEnum.ByName:
                    this.ItemList = ItemList
                      .OrderBy(item => (int) Menu.ShopDivider.GetDividerType(item))
                      .ThenBy(item => item.GetShopName())
                      .ToList();
                    break;
                case orderModeEnum.ByPrice:
                    this.ItemList = ItemList
                      .OrderBy(item => (int)Menu.ShopDivider.GetDividerType(item))
                     .ThenBy(item => item.Price)
                      .ToList();
                    break;
            }

            GameJnG.ShopMenu.PanelShop.PrepareSlots();
        }

        /// <summary>
        /// Weapons and gems get a random number of copies; everything else gets one.
        /// </summary>
        private int GetItemCount(HeroItemData data)
        {
            if (data.IsShopTypeWeapon)
                return Utils.GetRandom(1, 3, false);
            if (data.ItemType == ItemTypeEnum.Gem)
                return Utils.GetRandom(1, 3, false);
            return 1;
        }

        /// <summary>
        /// Data whose ShopStageRange.From equals the current encoded stage is always kept, and
        /// random picks from the remaining data fill the rest of the maxCount places. For example,
        /// StageNumber 3 and Difficulty 2 encode as 2003; with two matching items and maxCount 5,
        /// three more are picked at random.
        /// </summary>
        private List<HeroItemData> GetItemDataList(List<HeroItemData> dataList, int maxCount)
        {
            List<HeroItemData> dataList2 = new List<HeroItemData>(dataList);

            // Difficulty below 1 is treated as 1, so stage 3 on difficulty 0 encodes as 1003.
            List<HeroItemData> stageDataList = dataList.Where(d => d.ShopStageRange.From == GameJnG.StageNumber + Math.Max(1, GameJnG.Difficulty) * 1000).ToList();
            foreach (var item in stageDataList)
            {
                if (dataList2.Contains(item))
                    dataList2.Remove(item);
            }

            Utils.AddList(stageDataList, Utils.GetRandomItemList(dataList2, maxCount - stageDataList.Count));

            return stageDataList;
        }

        private void AddItems(List<HeroItemData> dataList, int maxCount, bool bMultipleItems)
        {
            // Below the threshold, each shop category is filled separately, targeting 14 weapons
            // and 5 of each other category; here maxCount only selects the branch. At or above the
            // threshold, every item in dataList is added, with several copies per item when
            // bMultipleItems is set.
            if (maxCount < 99999)
            {
                foreach (var data in GetItemDataList(dataList.Where(d => d.IsShopTypeWeapon).ToList(), 14))
                    AddItem(new HeroItem(data));

                foreach (var data in GetItemDataList(dataList.Where(d => d.IsShopTypeGem).ToList(), 5))
                    AddItem(new HeroItem(data));

                foreach (var data in GetItemDataList(dataList.Where(d => d.IsShopTypeMissile).ToList(), 5))
                    AddItem(new HeroItem(data));

                foreach (var data in GetItemDataList(dataList.Where(d => d.IsShopTypeBomb).ToList(), 5))
                    AddItem(new HeroItem(data));

                foreach (var data in GetItemDataList(dataList.Where(d => d.IsShopTypeEquipment).ToList(), 5))
                    AddItem(new HeroItem(data));

                foreach (var data in GetItemDataList(dataList.Where(d => d.IsShopTypeDevice).ToList(), 5))
                    AddItem(new HeroItem(data));

                foreach (var data in GetItemDataList(dataList.Where(d => d.IsShopTypeOther).ToList(), 5))
                    AddItem(new HeroItem(data));
            }
            else
            {
                foreach (var data in dataList)
                {
                    if(bMultipleItems)
                    {
                        int itemCount = GetItemCount(data);
                        while(itemCount > 0)
                        {
                            AddItem(new HeroItem(data));
                            itemCount--;
                        }
                    }
                    else
                    {
                        AddItem(new HeroItem(data));
                    }
                }
            }

            GameJnG.ShopMenu.PanelShop.PrepareSlots();
        }

        /// <summary>
        /// An item qualifies when its inclusive ShopStageRange contains shopStage, whether it comes
        /// from the level content or the global content.
        /// </summary>
        private List<HeroItemData> GetAllAvailableItems(int shopStage)
        {
            List<HeroItemData> dataList = new List<HeroItemData>(
                   GameCore.CurrentLevel.Content.GetHeroItemDataList().Where(data =>
                   data.ShopStageRange.From <= shopStage && data.ShopStageRange.To >= shopStage));

            dataList.AddRange(GameCore.GlobalContent.GetHeroItemDataList().Where(data =>
                   data.ShopStageRange.From <= shopStage && data.ShopStageRange.To >= shopStage));

            return dataList;
        }

        private List<HeroItemData> GetAllItems()
        {
            List<HeroItemData> dataList = new List<HeroItemData>(
                GameCore.CurrentLevel.Content.GetHeroItemDataList());

            dataList.AddRange(GameCore.GlobalContent.GetHeroItemDataList());

            return dataList;
        }

        /// <summary>
        /// A shopStage of 999999 or more lists every item from both sources. Otherwise the basic
        /// campaign takes all items whose range bounds are both non-negative, and other modes take
        /// items whose range covers shopStage plus max(1, Difficulty) times 1000. A negative
        /// maxCount becomes 5, which keeps AddItems in the per-category branch.
        /// </summary>
        public void Build(int shopStage, int maxCount = -1)
        {
            this.Clear();

            List<HeroItemData> dataList;

            bool bMultipleItems;
            if (shopStage >= 999999)
            {
                dataList = GetAllItems();
                bMultipleItems = false;
            }
            else
            {
                bMultipleItems = false;
                if (GameJnG.GameMode == GameModeEnum.BasicCampaign)
                {
                    dataList = new List<HeroItemData>(GameCore.CurrentLevel.Content.GetHeroItemDataList().
                              Where(data => data.ShopStageRange.From >= 0 && data.ShopStageRange.To >= 0));

                    dataList.AddRange(GameCore.GlobalContent.GetHeroItemDataList().Where(data => data.ShopStageRange.From >= 0 && data.ShopStageRange.To >= 0));
                }
                else
                {
                    dataList = GetAllAvailableItems(shopStage + Math.Max(1, GameJnG.Difficulty) * 1000);
                }
            }

            if(maxCount < 0)
                maxCount = 5;

            AddItems(dataList, maxCount, bMultipleItems);

            this.Order();

            GameJnG.RecalculateItemParams(null);
        }

        /// <summary>
        /// Null is ignored. The item is marked as in the shop and taken out of cargo (index -1) and
        /// out of any slot. The panel is not refreshed here, so callers such as AddItems do that
        /// themselves.
        /// </summary>
        public void AddItem(HeroItem item)
        {
            if (item == null)
                return;
            ItemList.Add(item);
            item.CargoIndex = -1;
            item.IsInShop = true;
            item.SetSlot(null);
        }

        /// <summary>
        /// Refreshes the panel only when the item was actually in the list.
        /// </summary>
        public void RemoveItem(HeroItem item)
        {
            if (ItemList.Contains(item))
            {
                ItemList.Remove(item);
                GameJnG.ShopMenu.PanelShop.PrepareSlots();
            }
        }
    }
}
