using System.Collections.Generic;

namespace SyreVel.JnG
{
    /// <summary>
    /// its a group-id of hero parts (note, linkSuffix0_1 {_0}nozzle	!explosion; for bomb_nest)
    /// wich can be changed immediately for upgraded or another hero without
    /// CHANGE OF IF OF THE PART (id of part in simple level files)
    /// </summary>
    public class HeroPartChoice
    {
        public string Id;
        public List<HeroPartChoiceItem> ItemList;

        private int _currentItemIndex;
        private int _currentIdIndex;

        public HeroPartChoice(string id)
        {
            Id = id;
            ItemList = new List<HeroPartChoiceItem>();
        }

        /// <summary>
        /// Choice indexes are applied again only when the item index actually changes.
        /// </summary>
        public void SetItemIndex(int index)
        {
            if (index != _currentItemIndex)
            {
                _currentItemIndex = index;
                ApplyCurrentChoiceIndex();
            }                
        }

        public void ApplyCurrentChoiceIndex()
        {
            var currentItem = GetItem(_currentItemIndex);
            if (currentItem != null)currentItem.ApplyChoiceIndexes();           
        }

        public void SetIdIndex(int index)
        {
            // This is not checked against the list here; GetCurrentId falls back to the first id
            // when the index is out of range.
            _currentIdIndex = index;
        }

        public void AddItem(HeroPartChoiceItem item)
        {
            ItemList.Add(item);
        }

        public HeroPartChoiceItem GetItem(int index)
        {
            if (index >= 0 && index < ItemList.Count) return ItemList[index];
            return null;
        }

        public int ItemCount
        {
            get { return ItemList.Count; }
        }

        public int ItemIndex
        {
            get { return _currentItemIndex; }
        }

        public string GetCurrentId()
        {
            HeroPartChoiceItem item = GetItem(_currentItemIndex);
            if (item != null) return item.GetCurrentId(_currentIdIndex);
            return null;
        }

        public bool SetIndexesByPartId(string partId)
        {
            for (int i = 0; i < ItemList.Count; i ++)
            {
                // With several matching items the last one wins. The method returns true even when
                // nothing matched.
                if (ItemList[i].IdList.Contains(partId))
                {
                    // SetIdIndex() not needed since it called inside
                    SetItemIndex(i);
                }
            }
            return true;
        }
    }
}
