/*
 * At startup, and only outside the editor, decides whether this object stays: it is destroyed when
 * bounty hunter mode is off, and otherwise kept by a random roll against the probability
 * parameter.
 */
using SyreVel;
using SyreVel.JnG;
using SyreVel.Script;

namespace SyreVel.Script
{
    public class BountyPart : BehaviorScript
    {

        #region Events

        public override void RegisterEvents()
        {
            
        }

        #endregion  // Events

        #region Init
        public override void Init()
        {
            if (GameCore.IsEditorEnabled == false)
            {
                if(GameJnG.IsBountyHunterEnabled == false)
                {
                    this.MyObject.Destroy();
                }
                else
                {
                    // The object is destroyed when the roll reaches the probability value, so a
                    // higher probability keeps it more often.
                    if(Utils.GetRandom(99) >= ParamInt("probability", 100))
                    {
                        this.MyObject.Destroy();
                    }
                }
            }
        }
        #endregion  // Init
    }
}
