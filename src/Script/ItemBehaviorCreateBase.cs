/*
 * Base for item scripts that spawn a game object. Init reads the spawn options from parameters,
 * converting them to radians, scale factors and seconds, and RecalculateParams reads the
 * probability. CreateObject then rolls that probability, picks the part data, and places the
 * object in one of three ways: as a child, in the parent's layer, or in this object's layer.
 * Afterwards it wakes its physics and applies the optional damage and speed. Subclasses decide
 * when to call CreateObject and what position and parent to pass.
 */
using System;
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
public abstract class ItemBehaviorCreateBase : ItemBehaviorScript
{
    protected int _zorder;
    protected int _createMode; // 0-child, 1-parent, 2-extern
    protected float _lifeTime;
    protected int _probability;
    protected FloatRange _rotationRange;
    protected float _damage;
    protected FloatRange _scaleRange;
    private Vector2Range _offsetRange;
    protected FloatRange _speedRange;
    protected PartData _objectData;
    protected bool _isRandomObject;
    protected bool _turnOffsetByHeroPosition;
    protected bool _useParentRotation;
    protected bool _useParentScale;

    public override void Init()
    {
        // Mode 0 makes a child, mode 1 places the object in the parent's layer, and any other
        // mode, or mode 1 without a parent, places it in this object's layer.
        _createMode              = ParamInt("mode", 1);
        _zorder                  = ParamInt("zorder", 0);
        _lifeTime                = ParamInt("life_time", 0) / 1000f;
        _rotationRange           = ParamRange("angle", 0f) * ((float)Math.PI / 180);
        _useParentRotation       = ParamBool("parent_angle", false);
        _useParentScale          = ParamBool("parent_scale", false);
        // Scale is given in percent, so the default 100 becomes 1.
        _scaleRange              = ParamRange("scale", 100, 100) / 100f;
        _speedRange              = ParamRange("speed", 0);
        _offsetRange             = ParamVector2Range("offset");
        // -1 means "leave the object's own damage alone"; CreateObject only overrides when damage
        // is 0 or more.
        _damage                  = Param("damage", -1);
        _turnOffsetByHeroPosition = ParamBool("offset_by_hero", false);

        string[] ids = ParamStringArray("object_id");

        if (!Utils.IsNullOrEmpty(ids))
        {
            // A single id is resolved once here. Several ids are resolved to a random pick on each
            // CreateObject call.
            if (ids.Length == 1)
            {
                _objectData = GameCore.GetPartData(ParamRandomString("object_id", ""));
                _isRandomObject = false; // only one element
            }
            else
            {
                _isRandomObject = true;
            }
        }
    }

    public override void RecalculateParams()
    {
        base.RecalculateParams();
        _probability = ParamInt("probability", 100);
    }

    public virtual GameObject CreateObject(Vector2 position, GameObject parentObject = null)
    {
        GameObject obj = null;

        // The roll is in 0..99 and creation goes ahead only when it is below the probability.
        // Example: probability 30 passes when the roll is under 30.
        if (_probability <= Utils.GetRandom(0, 99))
        {
            return null;
        }

        if (_isRandomObject)
        {
            _objectData = GameCore.GetPartData(ParamRandomString("object_id", ""));
        }

        if (_objectData == null)
        {
            return null;
        }

        // The scale is rolled before the mode is chosen, so every branch uses the same value.
        float scale = _scaleRange.GetRandom();

        if (_createMode == 0)
        {
            if (parentObject != null)
            {
                obj = parentObject.CreateChildByPartData(_objectData, true);
                // Dividing by the parent's world scale makes the child's world scale equal the
                // rolled value. Example: parent scale 2 and rolled scale 1 give local scale 0.5.
                obj.SetScale(scale / parentObject.WorldScale.X, scale / parentObject.WorldScale.Y);
                obj.SetPosition(parentObject.GetRelativePosition(position + _offsetRange.GetRandom()));
            }
            else
            {
                // Without a parent, the position argument is ignored and the child sits at a
                // random offset from this object.
                obj = MyObject.CreateChildByPartData(_objectData, true);
                obj.SetScale(scale, scale);
                obj.SetPosition(_offsetRange.GetRandom());
            }
        }
        else if (_createMode == 1 && parentObject != null)
        {
            // This mode anchors to the parent's world position rather than the position argument,
            // and its z-order is relative to the parent.
            obj = parentObject.MyLayer.CreateObjectByPartData(_objectData,
                parentObject.WorldPosition + _offsetRange.GetRandom(),
                _useParentScale ? parentObject.WorldScale * scale : new Vector2(scale),
                _useParentRotation ? parentObject.WorldRotation + _rotationRange.GetRandom() : _rotationRange.GetRandom(),
                parentObject.ZOrder + _zorder, true);

        }
        else
        {
            float angle = _rotationRange.GetRandom();
            if (_useParentRotation && parentObject != null)
            {
                angle += parentObject.WorldRotation;
            }

            Vector2 offset = position;
            // With offset_by_hero, the offset is rotated toward the hero so it points the same way
            // relative to the hero from any position.
            if (_turnOffsetByHeroPosition)
            {
                offset += Utils.RotateVector2(_offsetRange.GetRandom(),
                    Utils.GetRotationTo(position, MyHero.MyObject.WorldPosition));                
            }
            else
            {
                offset += _offsetRange.GetRandom();
            }


            // level creation
            obj = MyObject.MyLayer.CreateObjectByPartData(_objectData, offset,
                new Vector2(scale), 
                angle,
                _zorder, true);
        }

        if (obj != null)
        {
            // Physics is woken for every created object before its damage and velocity are set.
            obj.AwakePhysics(true);

            if (_damage >= 0)
            {
                obj.Damage = _damage;
            }

            if (!_speedRange.IsZero)
            {
                Vector2 vector;

                // With offset_by_hero, the velocity direction is the object's rotation plus the
                // angle toward the hero; otherwise it is the object's rotation alone.
                if (_turnOffsetByHeroPosition)
                {
                    vector = Utils.GetVelocityVector2(_speedRange.GetRandom(),
                        obj.WorldRotation + Utils.GetRotationTo(position, MyHero.MyObject.WorldPosition));
                }
                else
                {
                    vector = Utils.GetVelocityVector2(_speedRange.GetRandom(), obj.WorldRotation);
                }
                obj.SetVelocity(vector);
            }
        }
        else
        {
            // _objectData is non-null here because of the earlier check, so the log can read its
            // Id.
            LogErr("ItemBehaviorObjectCreator: Unable to create oobject '{0}'", _objectData.Id);
        }

        return obj;

    }
}
}
