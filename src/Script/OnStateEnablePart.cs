/*
 * Enables the parts named in $enable_part and then disables those in $disable_part when the state
 * registers. Init resolves the ids once through GetExitPartList with root mode 1. The special ids
 * work there, other ids are searched from the main part, and "all" yields null so it changes
 * nothing.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class OnStateEnablePart: ExitStateBehavior
    {
        private List<GameObject> _enableList;
        private List<GameObject> _disableList;

        public override void RegisterEvents()
        {
            if (_enableList != null)
            {
                foreach (GameObject go in _enableList)
                {
                    go.IsEnabled = true;
                }
            }

            // Disabling runs second, so a part named in both lists ends up disabled.
            if (_disableList != null)
            {
                foreach (GameObject go in _disableList)
                {
                    go.IsEnabled = false;
                }
            }
        }

        public override void Init()
        {            
            base.Init();

            bool _;
            _enableList = ExitStateBehavior.GetExitPartList(ParamStringArray("enable_part"), MyObject, out _, 1);
            _disableList = ExitStateBehavior.GetExitPartList(ParamStringArray("disable_part"), MyObject, out _, 1);
        }
    }
}
