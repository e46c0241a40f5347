/*
 * Pulses the object's alpha between a minimum fraction and the full alpha it had when events were
 * registered. Init reads the parameters and picks the first target and starting intensity. Each
 * update moves the current intensity toward the target, picks a new target when it arrives, and
 * writes the scaled alpha to the object or to all its children.
 */
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class AlphaIntensitor : BehaviorScript
	{
		private float _minIntensity;
		private float _targetIntensity;
		private float _changeSpeed;
		private float _currIntensity;
		/// <summary>
		/// Full-strength alpha captured in RegisterEvents, from the state colour when the state
		/// uses colour and from the object colour otherwise; every frame's alpha is a fraction of
		/// it.
		/// </summary>
		private byte _initAlpha;
		private bool _isRandom;
		private bool _forward;
		private bool _applyToChildren;
		private bool _useParentAlpha; // true if use parent alpha and _initAlpha

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += new GameObject.OnUpdateHandler(Update);
			if (DoInEditor)
			{
				MyObject.OnEditorUpdate += new GameObject.OnUpdateHandler(Update);
			}
			if (MyObject.CurrentState.UseColor)
			{
				_initAlpha = MyObject.CurrentState.Color.A;
			}
			else
			{
				_initAlpha = MyObject.Color.A;
			}
		}

		public override void Init()
		{
			base.Init();
			// The percent is clamped to 0–100 before dividing, so 75 gives 0.75 and 150 gives 1.0.
			_minIntensity = Utils.Clamp(Param("intensity", 75f), 0, 100) / 100;
			_useParentAlpha = ParamBool("use_parent_alpha", false);
			_changeSpeed = ParamRandomRange("speed", 100f) / 100f;
			int random = ParamInt("random", 1);
			_isRandom = random > 0;
			_applyToChildren = ParamBool("apply_to_children", false);
			_forward = true;
			SetTargetIntensity();
			// Only these values set a starting intensity: 1, -1 and 0 start at a random point in
			// range, ±2 start at the minimum, and ±3 start full with the minimum as the first
			// target; any other value leaves _currIntensity as it was.
			switch (random)
			{
				case 1:
				case -1:
				case 0:
					_currIntensity = Utils.GetRandom(_minIntensity, 1);
					break;
				case 2:
				case -2:
					_currIntensity = _minIntensity;
					break;
				case 3:
				case -3:
					_currIntensity = 1;
					_targetIntensity = _minIntensity;
					break;
			}
		}

		private void SetTargetIntensity()
		{
			if (_isRandom)
			{
				_targetIntensity = Utils.GetRandom(_minIntensity, 1);
			} 
			else if (_forward)
			{
				_targetIntensity = 1;
			} 
			else
			{
				_targetIntensity = _minIntensity;
			}
			// The flag flips on every call, even in random mode, so non-random pulses alternate
			// between a target of 1 and the minimum, starting with 1.
			_forward = !_forward;
		}

		private void Update(float elapsedTime)
		{
			if (Utils.ChangeValueToTarget(ref _currIntensity, _targetIntensity, _changeSpeed * elapsedTime))
			{
				SetTargetIntensity();
			}
			// For example, _initAlpha 200 at intensity 0.75 gives 150.
			byte alpha = (byte)((float)_initAlpha * _currIntensity);
			if (_useParentAlpha && MyObject.ParentObject != null)
			{
				// Scales by the parent's opacity: 150 under a parent alpha of 128 gives
				// 150·128/255 ≈ 75.
				alpha = (byte)(alpha * (MyObject.ParentObject.Alpha / 255f));
			}
			if (_applyToChildren)
			{
				MyObject.SetAlphaToAll(alpha);
			} 
			else
			{
				MyObject.Alpha = alpha;
			}
		}
	} 
}
