/*
 * Adds a boss meter when the state registers. The meter is for the main part, or for the object
 * itself when $main_part is false, and its name comes from the text bundle. With $hp_kill, each
 * update checks this object's HP and kills it once the HP is zero or below, then stops checking.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class OnStateBossMeter: ExitStateBehavior
    {
        private string _name;
        private bool _useMainPart;

        public override void RegisterEvents()
        {         
            GameJnG.AddBossMeter(_useMainPart ? MyObject.GetMainPart() :  MyObject, _name);

            if (ParamBool("hp_kill", false))
            {
                MyObject.OnUpdate += OnUpdate;
            }
        }

        public override void Init()
        {
            base.Init();
                      
            _name = ParamString("name");
            if (_name != null)
            {
                // $name is a text key. With no name, null is passed to AddBossMeter.
                _name = TextBundle.GetText(_name);
            }
            _useMainPart = ParamBool("main_part", true);
        }

        private void OnUpdate(float elapsedTime)
        {
            if (MyObject.CurrentHP <= 0)
            {
                MyObject.OnUpdate -= OnUpdate;
                MyObject.Kill();
            }
        }
    }
}
