/*
 * One option within a part choice: part ids selected by an id index, plus an optional map from
 * other choice ids to the id index each should take. ApplyChoiceIndexes looks up each named choice
 * through GameJnG and sets its id index, so choosing this option reconfigures the linked choices.
 */
using System.Collections.Generic;

namespace SyreVel.JnG
{
    public class HeroPartChoiceItem
    {
        public int NumId;
        public List<string> IdList;

        public Dictionary<string, int> ChoiceIdIndexDictionary;

        public HeroPartChoiceItem(string[] idArray, int numId)
        {
            NumId = numId;
            IdList = new List<string>(idArray);
        }

        public string GetCurrentId(int index)
        {
            if (IdList.IsNullOrEmpty()) return "undefined";
            // An out-of-range index falls back to the first id. An empty or null list returns the
            // literal "undefined".
            if (index < 0 || index >= IdList.Count) return IdList[0];
            return IdList[index];
        }

        public void AddChoiceIdIndex(string choiceId, int index)
        {
            if (ChoiceIdIndexDictionary == null) 
                ChoiceIdIndexDictionary = new Dictionary<string, int>();

            // The map is created on first use; a repeated choice id keeps the last index given.
            ChoiceIdIndexDictionary[choiceId] = index;
        }

        public void ApplyChoiceIndexes()
        {
            if (ChoiceIdIndexDictionary != null)
            foreach (var kvp in ChoiceIdIndexDictionary)
            {
                var choice = GameJnG.GetHeroPartChoiceById(kvp.Key);
                // Choice ids that GameJnG cannot find are skipped silently.
                if (choice != null) choice.SetIdIndex(kvp.Value);
           
            }
        }
    }
}
