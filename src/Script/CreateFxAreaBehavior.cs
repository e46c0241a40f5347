/*
 * Periodically scatters copies of a part across a parent's effect rectangle. Init reads the
 * settings, and a subclass calls StartCreate to pick the parent part and subscribe UpdateLoop.
 * Each time the timer fires, a burst of children is placed at random points in the rectangle,
 * scaled and given damage, and the timer is rearmed from the loop delay range.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public abstract class CreateFxAreaBehavior : BehaviorScript
    {
        FloatRange _loopDelayRange;
        FloatRange _scaleRange;
        float _loopTimer;
        GameObject _parentPart;
        PartData _objectData;
        int _step = 64;
        int _damage;
        bool _useParentPart;

        public override void Init()
        {
            base.Init();
            _step = ParamInt("step", 64);
            // The range is divided by 1000, so the default 100 becomes 0.1; the scale range is
            // divided by 100, so 100 becomes 1.
            _loopDelayRange = ParamRange("loop_delay", 100f) / 1000f;
            _scaleRange = ParamRange("scale", 100f) / 100f;
            _damage = ParamInt("damage", -999);
            _objectData = GameCore.GetPartData(ParamString("object_id"));
            _useParentPart = ParamBool("use_parent_part");
        }

        protected void StartCreate()
        {
            // Falls back to this object when use_parent_part is off or there is no parent; the
            // parent part is fixed at start time.
            _parentPart = (_useParentPart && MyObject.ParentObject != null) ? MyObject.ParentObject : MyObject;
            _loopTimer = 0f;
            MyObject.OnUpdate += UpdateLoop;
            if (_doInEditor)
            {
                MyObject.OnEditorUpdate += UpdateLoop;
            }
        }

        protected void UpdateLoop(float elapsedTime)
        {
            // The timer is passed by reference with target 0 and step elapsedTime. A true result
            // spawns a burst and rearms the timer; since the timer starts at 0, the first burst
            // comes on the first update.
            if (Utils.ChangeValueToTarget(ref _loopTimer, 0f, elapsedTime))
            {
                var rect = _parentPart.FxRectangle;
                var stepX = _step / _parentPart.Scale.X;
                var stepY = _step / _parentPart.Scale.Y;
                // The number of children is the rectangle area over one step cell, clamped to
                // 1..10. For a 128x128 rectangle with step 64 at scale 1 that is 16384/4096 = 4;
                // at scale 2 the cell is 32x32, giving 16, which is clamped to 10.
                var count = Utils.Clamp((int)((rect.Width * rect.Height) / (stepX * stepY)), 1, 10);
                for (int i = 0; i < count; i++)
                {
                    var go = _parentPart.CreateChildByPartData(_objectData);
                    go.SetPosition(rect.Left + Utils.GetRandom(rect.Width), rect.Top + Utils.GetRandom(rect.Height));
                    var scale = _scaleRange.GetRandom();
                    // Dividing by the parent's world scale makes the child's effective size equal
                    // the random scale, whatever the parent's scale.
                    go.SetScale(scale / _parentPart.WorldScale.X, scale / _parentPart.WorldScale.Y);
                    go.Alpha = MyObject.Alpha;
                    // Non-negative damage is absolute, and -999 (the default) leaves damage alone.
                    // Other negatives are a percentage of this object's damage: -50 gives Damage *
                    // -50 / -100, which is half.
                    if (_damage >= 0)
                    {
                        go.Damage = _damage;
                    }
                    else if (_damage != -999)
                    {
                        go.Damage = MyObject.Damage * _damage / -100f;
                    }
                }
                _loopTimer = _loopDelayRange.GetRandom();
            }
        }
    }
}
