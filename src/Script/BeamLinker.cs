/*
 * Draws a strip-line beam between two linked objects, with optional effect objects at both ends
 * and an optional physics object stretched between the effects. UpdateBeam calls BuildBeam once
 * MyObject.LinkedObjectList holds enough links. BuildBeam picks the endpoints, swaps in named
 * child parts, spawns the end effects, emits the strip line and keeps its first two particles.
 * Each update then moves all of these onto the endpoints. If an endpoint is destroyed or killed,
 * KillMe tears everything down and, outside the editor, destroys this object; DestroyBeam only
 * clears state, so a later update can rebuild.
 */
using System;
using Microsoft.Xna.Framework;

namespace SyreVel.Script 
{
	public class BeamLinker : BehaviorScript
	{
		#region Fields

		/// <summary>
		/// Beam endpoints; they may be child parts found by id, so the editor checks compare their
		/// main parts with the link list.
		/// </summary>
		private GameObject _fromObject;
		private GameObject _toObject;

		private GameObject _fromEffectObject;
		private GameObject _toEffectObject;

		private GameObject _physObject;
		private PartData _physPartData;

		private bool _killEndObjects;
		/// <summary>
		/// In solo mode the beam runs from this object to the first link, rather than between the
		/// first two links.
		/// </summary>
		private bool _soloMode;
		/// <summary>
		/// Set by BuildBeam only when a start endpoint exists; effects and the physics object are
		/// moved only while it is true.
		/// </summary>
		private bool _isConnected;

		#endregion

		#region Init

		/// <summary>
		/// UpdateBeam treats a non-null _startParticle as the sign that the beam is built.
		/// </summary>
		private Particle _startParticle;
		private Particle _endParticle;
		private int _effectZorder;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
			if (GameCore.IsEditorEnabled)
			{
				MyObject.OnEditorUpdate += OnUpdate;
				MyObject.OnEditorUpdate += OnEditorUpdate;
			}
			MyObject.OnDestroy += OnDestroy;
			MyObject.OnDeactivate += OnDeactivate;
		}
		public override void Init()
		{
			base.Init();
			if (MyObject.Emitter != null)
			{
				MyObject.Emitter.IsEmitedByBehavior = true;
			}
			var phys = ParamString("phys_id", null);
			if (phys != null)
			{
				_physPartData = GameCore.GetPartData(phys);
			}
			_soloMode = ParamBool("solo_mode", false);
			_effectZorder = ParamInt("effect_zorder", 1);
			_killEndObjects = ParamBool("kill_end", true);
		}

		#endregion

		#region Events

		private void OnDeactivate()
		{
			DestroyBeam();
		}

		#endregion

		private void BuildBeam()
		{
			DestroyBeam();
			if (!Utils.IsNullOrEmpty(MyObject.LinkedObjectList))
			{
				if (_soloMode)
				{
					_fromObject = MyObject;
					_toObject = MyObject.LinkedObjectList[0];
				}
				else
				{
					_fromObject = MyObject.LinkedObjectList[0];
					if (MyObject.LinkedObjectList.Count > 1)
					{
						_toObject = MyObject.LinkedObjectList[1];
					}
					else
					{
						_toObject = _fromObject;
					}
				}

				if (_fromObject != null)
				{
					var partname = ParamString("part_from", null);
					if (partname != null)
					{
						var po = _fromObject.GetChildByIdDeep(partname);
						if (po != null)
						{
							_fromObject = po;
						}
					}
					partname = ParamString("effect_from", null);
					if (partname != null)
					{
						// Effects take the endpoint's world transform and draw effect_zorder
						// (default 1) above the endpoint's main part.
						_fromEffectObject = MyObject.MyLayer.CreateObjectByPartData(partname, _fromObject.WorldPosition, _fromObject.WorldScale, _fromObject.WorldRotation, _fromObject.GetMainPart().ZOrder + _effectZorder);
					}
					_isConnected = true;
				}

				if (_toObject != null)
				{
					var partname = ParamString("part_to", null);
					if (partname != null)
					{
						var po = _toObject.GetChildByIdDeep(partname);
						if (po != null)
						{
							_toObject = po;
						}
					}
					partname = ParamString("effect_to", null);
					if (partname != null)
					{
						_toEffectObject = MyObject.MyLayer.CreateObjectByPartData(partname, _toObject.WorldPosition, _toObject.WorldScale, _toObject.WorldRotation, _toObject.GetMainPart().ZOrder + _effectZorder);
					}
				}

				// Indexing needs the emitter to yield at least two particles; with
				// ParentTransformation cleared, endpoint world positions are written straight into
				// particle positions.
				MyObject.Emitter.Emit(true);
				MyObject.Emitter.StripLine.ParentTransformation = null;
				_startParticle = MyObject.Emitter.StripLine.ParticleList[0];
				_endParticle = MyObject.Emitter.StripLine.ParticleList[1];

				BuildPhysObject();
			}
		}
		/// <summary>
		/// Needs both end effects, since its size comes from their distance. Y scale is length /
		/// 100: effects 300 apart give scale (1, 3), placed 150 units from the start along the
		/// beam.
		/// </summary>
		private void BuildPhysObject()
		{
			_physObject?.Destroy();
			if (_physPartData != null && _fromEffectObject != null && _toEffectObject != null)
			{
				var rotation = Utils.GetRotationTo(_fromEffectObject.WorldPosition, _toEffectObject.WorldPosition, 0);
				var len = (_fromEffectObject.WorldPosition - _toEffectObject.WorldPosition).Length();
				var position = _fromObject.WorldPosition + Utils.GetVelocityVector2(len / 2, rotation);
				var scale = new Vector2(1, len / 100);
				_physObject = MyLayer.CreateObjectByPartData(_physPartData, position, scale, rotation, MyObject.ZOrder);
			}
		}

		private void OnDestroy()
		{
			DestroyBeam();
		}

		/// <summary>
		/// Endpoints are cleared too, so UpdateBeam rebuilds on a later update if the link list
		/// still has enough entries.
		/// </summary>
		private void DestroyBeam()
		{
			_isConnected = false;
			_fromObject = null;
			_toObject = null;
			_fromEffectObject?.Destroy();
			_fromEffectObject = null;
			_toEffectObject?.Destroy();
			_toEffectObject = null;
			_physObject?.Destroy();
			_physObject = null;
			MyObject.Emitter?.Reset();
			_startParticle?.Destroy();
			_startParticle = null;
			_endParticle?.Destroy();
			_endParticle = null;
		}

		/// <summary>
		/// Unlike DestroyBeam, it calls Kill on the end effects. Outside the editor, with kill_end
		/// set (default true), it also kills the main parts of both endpoints.
		/// </summary>
		private void KillMe()
		{
			_isConnected = false;
			_fromEffectObject?.Kill();
			_fromEffectObject = null;
			_toEffectObject?.Kill();
			_toEffectObject = null;
			_startParticle?.Destroy();
			_startParticle = null;
			_endParticle?.Destroy();
			_endParticle = null;
			_physObject?.Destroy();
			_physObject = null;
			if (!GameCore.IsEditorEnabled && _killEndObjects)
			{
				_fromObject?.GetMainPart().Kill();
				_fromObject = null;
				_toObject?.GetMainPart().Kill();
				_toObject = null;
			}

			MyObject.OnUpdate -= OnUpdate;
			if (!GameCore.IsEditorEnabled)
			{
				MyObject.Destroy();
			}
		}

		private void UpdateBeam()
		{
			if (_fromObject == null && MyObject.LinkedObjectList != null)
			{
				// && binds tighter than ||, so solo mode needs one link and otherwise two are
				// needed.
				if (_soloMode && MyObject.LinkedObjectList.Count > 0 ||
					MyObject.LinkedObjectList.Count > 1)
				{
					BuildBeam();
				}
			}
			if (_startParticle != null)
			{
				_startParticle.Position = _fromObject.WorldPosition;
				_endParticle.Position = _toObject.WorldPosition;
			}
		}

		private void OnEditorUpdate(float elapsedTime)
		{
			// Nothing is checked while a selection group exists. In solo mode the start is this
			// object, so only the end's main part must stay in the link list.
			if (GameCore.Editor.CurrentSelectionGroup != null)
			{
				return;
			}
			if (MyObject.LinkedObjectList == null ||
				(_fromObject != null && !_soloMode && !MyObject.LinkedObjectList.Contains(_fromObject.GetMainPart())) ||
				(_toObject != null && !MyObject.LinkedObjectList.Contains(_toObject.GetMainPart())))
			{
				DestroyBeam();
			}
		}

		private void UpdatePhys(float elapsedTime)
		{
			// Same condition as BuildPhysObject, so _physObject exists here. The rigid body exists
			// only while the object is visible; X scale is kept and Y scale tracks length / 100.
			if (_physPartData != null && _fromEffectObject != null && _toEffectObject != null)
			{
				_physObject.IsVisible = MyObject.IsVisible;
				if (_physObject.IsVisible && _physObject.RigidBody == null)
				{
					_physObject.CreateRigidBodyByData();
				}
				else if (!_physObject.IsVisible && _physObject.RigidBody != null)
				{
					_physObject.DestroyRigidBody();
				}
				_physObject.Update(elapsedTime);
				var rotation = Utils.GetRotationTo(_fromEffectObject.WorldPosition, _toEffectObject.WorldPosition, 0);
				var len = (_fromEffectObject.WorldPosition - _toEffectObject.WorldPosition).Length();
				_physObject.SetRotation(rotation);
				_physObject.SetPosition(_fromObject.WorldPosition + Utils.GetVelocityVector2(len / 2, rotation));
				_physObject.SetScale(new Vector2( _physObject.CurrentState.Scale.X, len / 100));
			}
		}

		private void OnUpdate(float elapsedTime)
		{
			if ((_fromObject != null && (_fromObject.IsDestroyed || _fromObject.IsKilled)) ||
				(_toObject != null && (_toObject.IsDestroyed || _toObject.IsKilled)))
			{
				KillMe();
				return;
			}

			UpdateBeam();
			if (_isConnected)
			{
				if (_fromObject != null && _fromEffectObject != null)
				{
					_fromEffectObject.IsVisible = MyObject.IsVisible;
					_fromEffectObject.SetPosition(_fromObject.WorldPosition);
					// The effects turn with the physics body, which needs _physObject. Without it
					// they keep their current rotation.
					if (_physObject != null)
					{
						_fromEffectObject.SetRotation(_physObject.WorldRotation);
					}
				}

				if (_toObject != null && _toEffectObject != null)
				{
					_toEffectObject.IsVisible = MyObject.IsVisible;
					_toEffectObject.SetPosition(_toObject.WorldPosition);
					if (_physObject != null)
					{
						_toEffectObject.SetRotation(_physObject.WorldRotation);
					}
				}

				UpdatePhys(elapsedTime);
			}
		}
	}
}
