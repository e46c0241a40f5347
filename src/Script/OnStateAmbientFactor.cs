/*
 * Moves the level's ambient factor toward $factor, given in percent per channel (the default
 * 100,100,100 becomes 1,1,1). The step per update is $speed / 100 times elapsed time. Once
 * ChangeValueToTarget reports arrival, both update handlers are removed and the exit sequence
 * starts.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class OnStateAmbientFactor: ExitStateBehavior
    {
        Vector3 _targetFactor;
        float _changeSpeed;

        public override void RegisterEvents()
        {
            MyObject.OnUpdate += OnUpdate;
            if (_doInEditor)
            {
                MyObject.OnEditorUpdate += OnUpdate;
            }
        }

        public override void Init()
        {
            base.Init();

            _targetFactor = ParamVector3("factor", 100, 100, 100) / 100;
            _changeSpeed = Param("speed", 0) / 100;
        }

        public void OnUpdate(float elaspsedTime)
        {
            if (Utils.ChangeValueToTarget(ref MyLevel.AmbientFactor, _targetFactor, _changeSpeed * elaspsedTime))
            {
                MyObject.OnUpdate -= OnUpdate;
                MyObject.OnEditorUpdate -= OnUpdate;

                StartExit();
            }
        }
    }
}
