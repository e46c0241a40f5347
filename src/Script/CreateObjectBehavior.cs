/*
 * Abstract base for behaviors that spawn game objects from part data. Init reads all spawn
 * settings once from the behavior's parameters: count, layer, z-order, offset area, rotation,
 * scale, velocity, color, damage and self-destroy count. CreateAndReturnObjectList then creates a
 * random number of objects. For each one it computes a randomized offset, calls CreateObject to
 * place it either as a child or on a level layer, and then applies color, rotation, scale,
 * velocity and damage. Main parts are then fully initialized and activated, and the owner's hero
 * gets to process the object. Each call to CreateAndReturnObjectList counts toward destroying the
 * owner.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public abstract class CreateObjectBehavior : BehaviorScript
	{
		/// <summary>
		/// Offset added to the target's world z-order for objects placed on a layer.
		/// </summary>
		protected int _zorder;
		/// <summary>
		/// The layer mode selects the placement. 0 makes a child of the target, 10 makes a child of
		/// the main part, -1 uses the part data's default layer number, and any other value is a
		/// layer number for CreateObject's switch.
		/// </summary>
		protected int _layer;
		/// <summary>
		/// The number of spawn calls, not objects, after which MyObject is destroyed.
		/// </summary>
		protected int _countToDestroy;
		protected int _createCount;
		protected bool _useParentScale;
		protected FloatRange _rotationRange;
		protected FloatRange _rotationSpeedRange;
		protected Vector2Range _scaleRange;
		protected bool _scaleXY;
		protected Vector2 _offsetPivot;
		protected Vector2 _offsetSize;
		protected Vector2Range _velocityRange;
		protected IntRange _countRange;
		protected FloatRange _speedRange;
		protected float _parentVelocityFactor;
		protected bool _parentArc;
		protected float _scrollFactor;
		protected bool _parentAngle;
		protected Color _color;
		protected int _damage;
		protected bool _useDamageFactor;
		protected ColorMode _colorMode;

		/// <summary>
		/// Angles are read in degrees and scales in percent. Parent velocity and scroll factors are
		/// also percent, so a value of 50 becomes 0.5.
		/// </summary>
		public override void Init()
		{
			base.Init();
			_layer = ParamInt("layer", 1);
			_zorder = ParamInt("zorder", MyObject.ZOrder);
			_countToDestroy = ParamInt("destroy", int.MaxValue);
			_useParentScale = ParamBool("parent_scale", false);
			// 0.017453292 is pi/180, which converts the degree range to radians.
			_rotationRange = ParamRange("angle", 0.0f) * 0.017453292f;
			_rotationSpeedRange = ParamRange("rotation_speed", 0.0f, 0.0f);
			_scaleRange = ParamVector2Range("scale_xy", 0.0f, 0.0f) / 100.0f;
			// When scale_xy is given, it takes over from scale and _scaleXY is set. At spawn time
			// one value is then drawn between FromX and FromY and applied to both axes.
			if(_scaleRange.IsZero == true)
			{
				_scaleRange = ParamVector2Range("scale", 100.0f, 100.0f) / 100.0f;
				_scaleXY = false;
			}
			else
			{
				_scaleXY = true;
			}
			_countRange = ParamIntRange("count", 1, 1);
			_velocityRange = ParamVector2Range("velocity");
			_speedRange = ParamRange("speed", 0.0f, 0.0f);
			_parentVelocityFactor = Param("parent_velocity", 0.0f) / 100.0f;
			_scrollFactor = Param("scroll_factor", 0.0f) / 100.0f;
			_parentAngle = ParamBool("parent_angle", true);
			_parentArc = ParamBool("parent_arc", _parentArc);
			_color = ParamColor("color", Color.Transparent);
			// -999 means the damage is left unchanged. Other negative values are read as a
			// percentage of the owner's damage.
			_damage = ParamInt("damage", -999);
			_useDamageFactor = ParamBool("use_damage_factor", false);
			_colorMode = DataUtils.GetColorModeByString(ParamString("color_mode", null));

			// The offset array defines a random area. One value gives a square of that size. Two
			// values give width and height. A third value sets a uniform pivot, and a fourth value
			// makes the pivot (third, fourth). For example, [20, 10] spreads objects over x in
			// [-10, 10] and y in [-5, 5] around a zero pivot.
			float[] offset = ParamArray("offset");
			if(Utils.IsNullOrEmpty(offset) == true)
			{
				_offsetPivot = Vector2.Zero;
				_offsetSize = Vector2.Zero;
			}
			else
			{
				if(offset.Length == 1)
				{
					_offsetSize = new Vector2(offset[0], offset[0]);
					_offsetPivot = Vector2.Zero;
				}
				else
				{
					_offsetSize = new Vector2(offset[0], offset[1]);
					if(offset.Length == 3)
					{
						_offsetPivot = new Vector2(offset[2], offset[2]);
					}
					else if(offset.Length > 3)
					{
						_offsetPivot = new Vector2(offset[2], offset[3]);
					}
					else
					{
						_offsetPivot = Vector2.Zero;
					}
				}
			}
		}

		/// <summary>
		/// Returns null when object_id is "none" or names unknown part data. Without a target, it
		/// falls back to the main part for layer 10 and to MyObject otherwise.
		/// </summary>
		protected virtual GameObject CreateObject(GameObject targetObject, Vector2 offset, Layer targetLayer)
		{
			GameObject gameObject = null;
			if(targetObject == null)
			{
				if(_layer == 10)
				{
					targetObject = MyObject.GetMainPart();
				}
				else
				{
					targetObject = MyObject;
				}
			}
			string objectId = ParamRandomString("object_id", "");
			if(Utils.Equals(objectId, "none"))
			{
				return null;
			}
			PartData objectData = GameCore.GetPartData(objectId, true);
			if(objectData == null)
			{
				return null;
			}
			if(_layer == 0)
			{
				gameObject = targetObject.CreateChildByPartData(objectData, true);
				gameObject.SetPosition(offset);
			}
			else if(_layer == 10)
			{
				// Layer 10 keeps only one child with this id: an existing child with the same id
				// is removed before the new one is created.
				GameObject sameObject = targetObject.GetChildByIdFlat(objectId);
				if(sameObject != null)
				{
					targetObject.RemoveChildImediately(sameObject);
				}
				gameObject = targetObject.CreateChildByPartData(objectData, true);
				gameObject.SetPosition(offset);
			}
			else
			{
				// Cases -3, 2 and 3 pick the level's first, main or last main layer and convert
				// the target's position with GetMainLayerPosition. Other numbers use the target's
				// own layer and its world position. A non-null targetLayer overrides the chosen
				// layer in every case.
				int layerNumber = (_layer == -1 ? objectData.DefaultLayerNumber : _layer);
				Layer layer;
				Vector2 startPos;
				switch(layerNumber)
				{
					case -3:
						layer = targetLayer ?? targetObject.MyLevel.FirstMainLayer;
						startPos = targetObject.GetMainLayerPosition(targetObject.WorldPosition);
						break;
					case 2:
						layer = targetLayer ?? targetObject.MyLevel.MainLayer;
						startPos = targetObject.GetMainLayerPosition(targetObject.WorldPosition);
						break;
					case 3:
						layer = targetLayer ?? targetObject.MyLevel.LastMainLayer;
						startPos = targetObject.GetMainLayerPosition(targetObject.WorldPosition);
						break;
					default:
						layer = targetLayer ?? targetObject.MyLayer;
						startPos = targetObject.WorldPosition;
						break;
				}
				gameObject = layer.CreateObjectByPartData(objectData, startPos  + offset,
					(_useParentScale == true ? targetObject.WorldScale : Vector2.One), targetObject.WorldRotation, targetObject.WorldZOrder + _zorder, true);
			}
			if(gameObject == null)
			{
				LogErr("ObjectCreator: Unable to create object '{0}'", objectData.Id);
			}
			return gameObject;
		}

		/// <summary>
		/// rotation -999 and a null createVelocity mean that none was supplied. The returned list
		/// comes from GameCore.Allocator and belongs to the caller.
		/// </summary>
		protected List<GameObject> CreateAndReturnObjectList(GameObject targetObject = null, Vector2 offset = default, Layer layer = null, float rotation = -999.0f, Vector2? createVelocity = null)
		{
			List<GameObject> createdObjectList = GameCore.Allocator.GetGameObjectList();
			int count = _countRange.GetRandom();
			for(; count > 0; count--)
			{
				Vector2 fullOffset = offset + _offsetPivot + new Vector2(Utils.GetRandom(-_offsetSize.X / 2.0f, _offsetSize.X / 2.0f),
					Utils.GetRandom(-_offsetSize.Y / 2.0f, _offsetSize.Y / 2.0f));
				// Child objects keep the unrotated offset. Layer objects get it rotated by the
				// target's rotation, or by the owner's rotation when there is no target and
				// parent_arc is set.
				if(_layer != 0)
				{
                    if (targetObject != null)
                    {
                        fullOffset = Vector2.Transform(fullOffset, Matrix.CreateRotationZ(targetObject.WorldRotation));
                    }
                    else if(_parentArc == true)
                    {
                        fullOffset = Vector2.Transform(fullOffset, Matrix.CreateRotationZ(MyObject.WorldRotation));
                    }
                }
				GameObject createdObject = CreateObject(targetObject, fullOffset, layer);
				if(createdObject != null)
				{
					// Color.Transparent means no fixed color, so the color mode decides. A fixed
					// color whose alpha is 0 still sets the RGB but copies the owner's alpha.
					if(_color != Color.Transparent)
					{
						createdObject.SetColor(_color);
						if(_color.A == 0)
						{
							createdObject.Alpha = MyObject.Alpha;
						}
					}
					else
					{
						switch(_colorMode)
						{
							case ColorMode.ParentAlpha:
								createdObject.Alpha = MyObject.Alpha;
								break;
							case ColorMode.ParentRGB:
								createdObject.SetColor(MyObject.Color, 255);
								break;
							case ColorMode.ParentRGBA:
								createdObject.SetColor(MyObject.Color);
								break;
						}
					}
					// Once the first object sets rotation, it is no longer -999, so later objects
					// in the same call reuse that value. Part data's own BehaviorRotation wins
					// over the configured angle range.
					if(rotation == -999.0f)
					{
						if(createdObject.PartData.BehaviorRotation != -999.0f)
						{
							rotation = createdObject.PartData.BehaviorRotation;
						}
						else if(_parentAngle == true)
						{
							rotation = createdObject.Rotation + _rotationRange.GetRandom();
						}
						else
						{
							rotation = _rotationRange.GetRandom();
						}
					}
					float objectRotation = rotation;
					// For horizontally mirrored layer objects (negative X scale) the rotation is
					// negated.
					if(_layer != 0 && createdObject.Scale.X < 0.0f)
					{
						objectRotation *= -1.0f;
					}
					createdObject.SetRotation(objectRotation);
					if(_scaleXY == true)
					{
						createdObject.SetScale(createdObject.Scale * new Vector2(Utils.GetRandom(_scaleRange.FromX, _scaleRange.FromY)));
					}
					else
					{
						createdObject.SetScale(createdObject.Scale * _scaleRange.GetRandom());
					}
					// The velocity is built from several parts: a random velocity, plus a share of
					// the level scroll speed, plus the supplied velocity, plus a share of the
					// parent's velocity, plus a speed along the created object's world rotation.
					// VelocityNoScroll is used when a scroll share was already added. Only main
					// parts receive this velocity.
					Vector2 velocity = _velocityRange.GetRandom() + (MyLevel.ScrollSpeed * _scrollFactor);
					if(createVelocity != null)
					{
						velocity += createVelocity.Value;
					}
					if(_parentVelocityFactor != 0.0f)
					{
						if(_scrollFactor != 0.0f)
						{
							velocity += ((targetObject ?? MyObject).VelocityNoScroll * _parentVelocityFactor);
						}
						else
						{
							velocity += ((targetObject ?? MyObject).Velocity * _parentVelocityFactor);
						}
					}
					if(_speedRange.IsZero == false)
					{
						velocity += Utils.GetVelocityVector2(_speedRange.GetRandom(), createdObject.WorldRotation);
					}
					if(_damage >= 0)
					{
						createdObject.Damage = _damage;
					}
					else
					{
						if(_damage != -999)
						{
							// Example: _damage -50 with an owner damage of 40 gives 40 * -50 /
							// -100 = 20.
							createdObject.Damage = MyObject.Damage * _damage / -100.0f;
						}
					}
					// Main parts are initialized, given physics, velocity and spin, and then
					// activated. Other parts get a zero-time Update instead.
					if(createdObject.IsMainPart == true)
					{
						createdObject.Init();
						createdObject.AwakePhysics(true);
						createdObject.ParentThrowVelocity = (MyObject.Velocity * _parentVelocityFactor);
						createdObject.SetVelocity(velocity);
						createdObject.SetRotationSpeedInDeg(_rotationSpeedRange.GetRandom());
						createdObject.LevelInit();
						createdObject.Activate();
					}
					else
					{
						createdObject.Update(0.0f);
					}
					// The global damage factor is applied after the fixed or percentage damage was
					// set.
					if(_useDamageFactor == true)
					{
						createdObject.Damage *= FactorManager.DamageFactor;
					}
					Hero hero = MyObject.GetMainPart().MyHero;
					if(hero != null)
					{
						hero.ProcessObject(createdObject);
					}
					createdObjectList.Add(createdObject);
				}
			}
			_createCount++;
			if(_createCount >= _countToDestroy)
			{
				MyObject.Destroy();
			}
			return createdObjectList;
		}

		/// <summary>
		/// Creates the objects and only hands the list back to the allocator, for callers that do
		/// not need the created objects.
		/// </summary>
		protected void CreateObjectList(GameObject targetObject = null, Vector2 offset = default, Layer layer = null, float rotation = -999.0f, Vector2? createVelocity = null)
		{
			List<GameObject> createdObjectList = CreateAndReturnObjectList(targetObject, offset, layer, rotation, createVelocity);
			GameCore.Allocator.DeleteAliasingGameObjectList(createdObjectList);
		}
	}
}
