/*
 * Sets the immortal flag of the parts named in $part to $immortal (default true) when the state
 * registers. Init resolves the ids once through GetExitPartList using $root_mode (default 1). A
 * missing $part or the id "all" gives a null list, and then nothing changes.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    /// <summary>
    /// Set immortality of parts listed in $part.
    /// </summary>
    public class OnStateImmortal: BehaviorScript
    {
        List<GameObject> _partList;
        bool _immortality;

        public override void Init()
        {
            base.Init();

            _immortality = ParamBool("immortal", true);

            bool _;
            _partList = ExitStateBehavior.GetExitPartList(ParamStringArray("part"), MyObject, out _, ParamInt("root_mode", 1));
        }

        public override void RegisterEvents()
        {
            if (_partList == null)
            {
                return;
            }

            foreach (GameObject go in _partList)
            {
                go.IsImmortal = _immortality;
            }           
        }
    }
}
