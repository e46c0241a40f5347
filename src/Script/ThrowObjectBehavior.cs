/*
 * Throws batches of new objects from a part, either once or in a timed loop, and calls StartExit
 * when finished. Init turns settings into ranges and flags, and a subclass calls StartThrow with
 * an optional source part. StartThrow either throws at once or subscribes UpdateLoop, which counts
 * down a begin delay and then a per-loop delay. Throw spreads each batch over an arc and offset
 * range and places every object in a chosen layer. It then sets damage, velocity, acceleration,
 * rotation and lifetime before initialising and activating the object and raising OnThrow.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public abstract class ThrowObjectBehavior : ExitStateBehavior
    {
        /// <summary>
        /// Values of the "layer" setting. Child makes the object a child of the throw part, and the
        /// Main variants use the level's main layers. Current, and any value not listed, uses this
        /// script's layer.
        /// </summary>
        private const int LayerFromPartData = -1;
        private const int LayerChild = 0;
        private const int LayerCurrent = 1;
        private const int LayerMain = 2;
        private const int LayerLastMain = 3;
        private const int LayerFirstMain = -3;

        /// <summary>
        /// Raised with each object after it has been initialised and activated.
        /// </summary>
        public OnGameObjectEventHandler OnThrow;

        private GameObject _throwPart;
        private IntRange _countRange;
        private FloatRange _scaleRange;
        private FloatRange _arcRange;
        private FloatRange _angleRange;
        private FloatRange _speedRange;
        private FloatRange _lifeTimeRange;
        private FloatRange _startRadiusRange;
        private FloatRange _rotationSpeedRange;
        private FloatRange _beginDelayRange;
        private IntRange _loopCountRange;
        private FloatRange _loopDelayRange;
        private float _loopTimer;
        private float _scrollFactor;
        private int _loopCount;
        private int _zorder;
        private int _layer;
        private Vector2 _startImpulse;
        private Vector2Range _offsetRange;
        private Vector2 _acceleration;
        /// <summary>
        /// The boolean settings below all default to true in Init.
        /// </summary>
        private bool _doCCWCorrection;// correct RotationSpeed when object moves left
        private bool _parentAngle;// optional - default = true
        private bool _parentArc;// optional - default = true
        private bool _parentOffset;// optional - default = true
        private bool _parentScale;
        private bool _scaleSpeed;
        /// <summary>
        /// 1 takes offsets from this object's effect rectangle, and above 1 from its main part's;
        /// otherwise the "offset" setting is used.
        /// </summary>
        private int _fxRectMode;
        /// <summary>
        /// 0 picks arc and offset at random, 1 spaces them evenly across the range, and 2 spaces
        /// them evenly with jitter.
        /// </summary>
        private int _spreadMode;
        private float _parentVelocityFactor;
        /// <summary>
        /// Non-negative is absolute damage, -999 leaves damage unchanged, and other negatives are a
        /// percentage of this object's damage.
        /// </summary>
        protected int _damage;
        protected bool _useDamageFactor;

        public override void Init()
        {
            base.Init();
            _countRange = ParamIntRange("count", 1);
            _loopCountRange = ParamIntRange("loop", 1);
            // Delays are divided by 1000 and scales by 100. The defaults are a loop delay of 0.1,
            // no begin delay and a scale of 1.
            _loopDelayRange = ParamRange("loop_delay", 100f) / 1000f;
            _beginDelayRange = ParamRange("begin_delay", 0f) / 1000f;
            _scaleRange = ParamRange("scale", 100f, 100f) / 100f;
            _arcRange = ParamRange("arc", 0f);
            _parentAngle = ParamBool("parent_angle", true);
            _parentArc = ParamBool("parent_arc", true);
            _parentOffset = ParamBool("parent_offset", true);
            _parentScale = ParamBool("parent_scale", true);
            _parentVelocityFactor = Param("parent_velocity", 0f) / 100f;
            _scaleSpeed = ParamBool("scale_speed", true);
            _scrollFactor = Param("scroll_factor", 0f) / 100f;
            // -999 marks an unset angle; Throw then aims each object along its arc.
            _angleRange = ParamRange("angle", -999f);
            _speedRange = ParamRange("speed", 0f);
            _spreadMode = ParamInt("spread", 0);
            _lifeTimeRange = ParamRange("life_time", 0f) / 1000f;
            _startRadiusRange = ParamRange("start_radius", 0f);
            _rotationSpeedRange = ParamRange("rotation_speed", 0f);
            _acceleration = ParamVector2("acceleration", 0, 0);
            _doCCWCorrection = ParamBool("ccw_correction", true);
            _damage = ParamInt("damage", -999);
            _useDamageFactor = ParamBool("use_damage_factor", false);
            _layer = ParamInt("layer", LayerCurrent);
            _zorder = ParamInt("zorder", 0);
            _startImpulse = ParamVector2("start_impulse", 0, 0);
            _fxRectMode = ParamInt("fx_rect");
            // The rectangle is captured once here, so later changes to the rectangle do not affect
            // the offsets. Its corners become the offset range, so objects start inside it.
            if (_fxRectMode == 1)
            {
                var rect = MyObject.FxRectangle;
                _offsetRange = new Vector2Range(rect.Left, rect.Top, rect.Right, rect.Bottom);
            }
            else if (_fxRectMode > 1)
            {
                var rect = MyObject.GetMainPart().FxRectangle;
                _offsetRange = new Vector2Range(rect.Left, rect.Top, rect.Right, rect.Bottom);
            }
            else
            {
                _offsetRange = ParamVector2Range("offset");
            }
        }

        /// <summary>
        /// A single loop with no begin delay throws at once and exits without subscribing. More
        /// loops, or a delay, are driven by UpdateLoop. A loop count of zero or less throws nothing
        /// and does not call StartExit.
        /// </summary>
        protected void StartThrow(GameObject throwPart = null)
        {
            _throwPart = throwPart ?? MyObject;
            _loopCount = _loopCountRange.GetRandom();
            _loopTimer = _beginDelayRange.GetRandom();
            if (_loopCount == 1 && _loopTimer <= 0)
            {
                Throw();
                StartExit();
            }
            else if (_loopCount >= 1)
            {
                MyObject.OnUpdate += UpdateLoop;
                if (_doInEditor)
                {
                    MyObject.OnEditorUpdate += UpdateLoop;
                }
            }
        }

        /// <summary>
        /// The first throw waits out the begin delay and later ones the loop delay. After the last
        /// loop both update handlers are removed and StartExit runs.
        /// </summary>
        protected void UpdateLoop(float elapsedTime)
        {
            _loopTimer -= elapsedTime;
            if (_loopTimer <= 0)
            {
                Throw();
                _loopCount--;
                if (_loopCount <= 0)
                {
                    MyObject.OnUpdate -= UpdateLoop;
                    MyObject.OnEditorUpdate -= UpdateLoop;
                    StartExit();
                }
                else
                {
                    _loopTimer = _loopDelayRange.GetRandom();
                }
            }
        }

        private void Throw()
        {
            float arc;
            Vector2 offset;
            var count = _countRange.GetRandom();
            float arcstep;
            Vector2 offsetStep;
            if (count > 1)
            {
                // With count objects spanning the range, the step is range/(count-1): an arc of
                // 0..90 with 4 objects gives a step of 30 and arcs of 0, 30, 60 and 90. A single
                // object uses no step.
                arcstep = (_arcRange.To - _arcRange.From) / (count - 1);
                offsetStep = new Vector2((_offsetRange.ToX - _offsetRange.FromX) / (count - 1), (_offsetRange.ToY - _offsetRange.FromY) / (count - 1));
            }
            else
            {
                arcstep = 0;
                offsetStep = Vector2.Zero;
            }
            for (int i = 0; i < count; i++)
            {
                switch (_spreadMode)
                {
                    case 1:
                        arc = Utils.DegToRad(_arcRange.From + i * arcstep);
                        offset = new Vector2(_offsetRange.FromX + i * offsetStep.X, _offsetRange.FromY + i * offsetStep.Y);
                        break;
                    // Jitter of up to half a step per object. The first object may only move up
                    // and the last only down, so every result stays inside the range.
                    case 2:
                        if (i == 0)
                        {
                            arc = Utils.DegToRad(_arcRange.From + Utils.GetRandom(0f, arcstep / 2f));
                            offset = new Vector2(_offsetRange.FromX + Utils.GetRandom(0f, offsetStep.X / 2f), _offsetRange.FromY + Utils.GetRandom(0f, offsetStep.Y / 2f));
                        }
                        else if (i == count - 1)
                        {
                            arc = Utils.DegToRad(_arcRange.From + i * arcstep + Utils.GetRandom(-arcstep / 2f, 0f));
                            offset = new Vector2(_offsetRange.FromX + i * offsetStep.X + Utils.GetRandom(-offsetStep.X / 2f, 0f), _offsetRange.FromY + i * offsetStep.Y + Utils.GetRandom(-offsetStep.Y / 2f, 0f));
                        }
                        else
                        {
                            arc = Utils.DegToRad(_arcRange.From + i * arcstep + Utils.GetRandom(-arcstep / 2f, arcstep / 2f));
                            offset = new Vector2(_offsetRange.FromX + i * offsetStep.X + Utils.GetRandom(-offsetStep.X / 2f, offsetStep.X / 2f), _offsetRange.FromY + i * offsetStep.Y + Utils.GetRandom(-offsetStep.Y / 2f, offsetStep.Y / 2f));
                        }
                        break;
                    default:
                        arc = Utils.DegToRad(_arcRange.GetRandom());
                        offset = _offsetRange.GetRandom();
                        break;
                }
                if (_parentArc)
                {
                    arc += _throwPart.WorldRotation;
                }

                // The start position is a point at the random start radius along the arc, plus the
                // offset. With parent_offset the offset is scaled and rotated by the throw part.
                var pos = Utils.GetVelocityVector2(_startRadiusRange.GetRandom(), arc);
                if (_parentOffset)
                {
                    pos += Utils.RotateVector2(offset * _throwPart.WorldScale, _throwPart.WorldRotation);
                }
                else
                {
                    pos += offset;
                }

                // The object id is picked at random per object, from the listed ids. A missing
                // part logs and ends this whole batch, not just this object.
                PartData data = GameCore.GetPartData(ParamRandomString("object_id"));
                if (data == null)
                {
                    LogErr("Unable to create object - part data not found.");
                    return;
                }

                var layer = _layer == LayerFromPartData ? data.DefaultLayerNumber : _layer;

                float angle;
                // Priority order: a rotation set on the part data, then the arc when no angle is
                // configured, then a random angle plus the parent rotation. Children skip the
                // parent rotation.
                if (data.BehaviorRotation != -999f)
                {
                    angle = data.BehaviorRotation;
                }
                else if (_angleRange.From == -999f)
                {
                    angle = arc;
                }
                else
                {
                    angle = Utils.DegToRad(_angleRange.GetRandom());
                    if (_parentAngle && layer != LayerChild)
                    {
                        angle += _throwPart.WorldRotation;
                    }
                }

                var scale = new Vector2(_scaleRange.GetRandom());
                // Children skip the parent scale as well as the parent rotation.
                if (_parentScale && layer != LayerChild)
                {
                    scale *= _throwPart.WorldScale;
                }

                GameObject go;
                if (layer == LayerChild)
                {
                    // For a child the position, scale and angle are set after creation, relative
                    // to the throw part.
                    go = _throwPart.CreateChildByPartData(data);
                    go.SetPosition(pos);
                    go.SetScale(scale);
                    go.SetRotation(angle);
                }
                else
                {
                    var newLayer =
                        layer == LayerFirstMain ? _throwPart.MyLevel.FirstMainLayer :
                        layer == LayerMain ? _throwPart.MyLevel.MainLayer :
                        layer == LayerLastMain ? _throwPart.MyLevel.LastMainLayer :
                        MyLayer;
                    // Main layers get the throw part's position converted by GetMainLayerPosition;
                    // the current layer uses the world position unchanged.
                    var newPos =
                        layer == LayerFirstMain ||
                        layer == LayerMain ||
                        layer == LayerLastMain ? _throwPart.GetMainLayerPosition(_throwPart.WorldPosition) :
                        _throwPart.WorldPosition;
                    go = newLayer.CreateObjectByPartData(data,
                        newPos + pos,
                        scale,
                        angle,
                        _throwPart.WorldZOrder + _zorder);
                }

                if (go != null)
                {
                    var hero = MyObject.GetMainPart().MyHero;
                    if (hero != null)
                    {
                        hero.ProcessObject(go);
                    }
                    if (_damage >= 0)
                    {
                        go.Damage = _damage;
                    }
                    else if (_damage != -999)
                    {
                        go.Damage = MyObject.Damage * _damage / -100f;
                    }
                    if (_useDamageFactor)
                    {
                        go.Damage *= FactorManager.DamageFactor;
                    }
                    go.Alpha = MyObject.Alpha;

                    // A nonzero inherited throw velocity is passed on in preference to the part's
                    // own velocity, scaled by parent_velocity.
                    if (_throwPart.ParentThrowVelocity != Vector2.Zero)
                    {
                        go.ParentThrowVelocity = _throwPart.ParentThrowVelocity * _parentVelocityFactor;
                    }
                    else
                    {
                        go.ParentThrowVelocity = _throwPart.Velocity * _parentVelocityFactor;
                    }

                    // The arc is negated when this object is flipped on X; the placement above
                    // used the unflipped arc.
                    if (MyObject.WorldScale.X < 0)
                    {
                        arc *= -1;
                    }
                    var speed = Utils.GetVelocityVector2(_speedRange.GetRandom(), arc);
                    // With a scroll factor, the throw part's velocity without scrolling is used,
                    // plus a share of the level scroll speed. Otherwise the part's full velocity
                    // is scaled by parent_velocity.
                    if (_scrollFactor != 0)
                    {
                        speed += _throwPart.VelocityNoScroll * _parentVelocityFactor + MyLevel.ScrollSpeed * _scrollFactor;
                    }
                    else
                    {
                        speed += _throwPart.Velocity * _parentVelocityFactor;
                    }

                    // The start impulse is added before scaling, so a flipped part (negative
                    // scale) reverses both speed and impulse.
                    if (_scaleSpeed)
                    {
                        go.SetVelocity(
                            _throwPart.WorldScale.X * (speed.X + _startImpulse.X),
                            _throwPart.WorldScale.Y * (speed.Y + _startImpulse.Y));
                    }
                    else
                    {
                        go.SetVelocity(
                            speed.X + _startImpulse.X,
                            speed.Y + _startImpulse.Y);
                    }
                    
                    // Acceleration is always scaled by the throw part's world scale, whatever
                    // scale_speed says.
                    go.SetAcceleration(_acceleration * _throwPart.WorldScale);

                    if (!_rotationSpeedRange.IsZero)
                    {
                        // The rotation sign is inverted for objects moving left, which is why
                        // velocity must be set first.
                        if (_doCCWCorrection)
                        {
                            go.SetRotationSpeedInDeg(_rotationSpeedRange.GetRandom() * (go.VelocityX < 0 ? -1 : 1));
                        }
                        else
                        {
                            go.SetRotationSpeedInDeg(_rotationSpeedRange.GetRandom());
                        }
                    }
                    // A zero lifetime range leaves the part's own LifeTime unchanged.
                    if (!_lifeTimeRange.IsZero)
                    {
                        go.LifeTime = _lifeTimeRange.GetRandom();
                    }
                    // When the object belongs to an item with an ItemWeapon behavior, that
                    // weapon's re-registration handler is attached to the new object.
                    if (MyObject.MyItem != null)
                    {
                        var itemWeapon = MyObject.MyItem.GetBehaviorByType(typeof(ItemWeapon)) as ItemWeapon;
                        if (itemWeapon != null)
                        {
                            go.OnReRegisterEvents += itemWeapon.OnReRegisterEvents;
                        }
                    }
                    
                    // Init, LevelInit and Activate run only after all properties are set, and
                    // OnThrow sees the fully activated object.
                    go.Init();
                    go.LevelInit();
                    go.Activate();
                    OnThrow?.Invoke(go);
                }
                else
                {
                    LogErr("Unable to create object '{0}'.", data.Id);
                }
            }
        }

        public delegate void OnGameObjectEventHandler(GameObject go);
    }
}
