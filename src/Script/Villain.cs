/*
 * Ties an object to a bounty villain id. Init takes villain_id or falls back to the main part's
 * id. Outside the editor, in bounty hunter mode with that id not in BountyVillainSet, it destroys
 * the main part's linked objects and keeps the main part; otherwise it destroys the main part. A
 * kill reports the id to the achievement manager.
 */
using SyreVel;
using SyreVel.JnG;
using SyreVel.Script;

namespace SyreVel.Script
{ 
    public class Villain : BehaviorScript
    {
        string _villainId;
        
        #region Events

        public override void RegisterEvents()
        {
            this.MyObject.OnKill += OnKill;
        }

        #endregion  // Events

        #region Init
        public override void Init()
        {
            base.Init();

            _villainId = ParamString("villain_id", null);
            // Without a villain_id parameter, every part of the same main object shares the main
            // part's id.
            if (_villainId == null)
            {
                _villainId = this.MyObject.GetMainPart().Id;
            }
            // for editor
            if (!GameCore.IsEditorEnabled)
            {
                if(GameJnG.IsBountyHunterEnabled == true && !GameJnG.BountyVillainSet.Contains(_villainId))
                {
                    var mainPart = this.MyObject.GetMainPart();
                    // Only the linked objects are removed here; the main part itself stays.
                    foreach (var linkedObj in mainPart.LinkedObjectList)
                    {
                        linkedObj.Destroy();
                    }
                }
                else
                {
                    this.MyObject.GetMainPart().Destroy();
                }
            }
        }
        private void OnKill()
        {
            // 악당 상금 미션
            GameJnG.AchievementManager.TakeVilalin(_villainId);
        }
        #endregion  // Init
    }
}
