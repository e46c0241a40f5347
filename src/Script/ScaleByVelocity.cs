/*
 * Stretches the object from its default part-state scale by its horizontal velocity; both axes use
 * velocity X over 1000 times their factor.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class ScaleByVelocity : BehaviorScript
	{
		private Vector2 _scaleFactor;
		private Vector2Range _scaleLimit;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
			MyObject.OnEditorUpdate += OnUpdate;
		}

		public override void Init()
		{
			base.Init();
			_scaleFactor = ParamVector2("scale_factor", 100f, 100f) / 100;
			_scaleLimit = ParamVector2Range("scale_limit", 10, 200) / 100;
		}

		private void OnUpdate(float elapsedTime)
		{
            Vector2 newScale = MyObject.Velocity.X / 1000f * _scaleFactor;
            // With factor 100%, velocity 500 gives 1.5, and -1000 gives 0, clamped to the default
            // minimum 0.1.
            MyObject.SetScale(MyObject.PartData.DefaultPartState.Scale * new Vector2(Utils.Clamp(1 + newScale.X, _scaleLimit.FromX, _scaleLimit.ToX), Utils.Clamp(1 + newScale.Y, _scaleLimit.FromY, _scaleLimit.ToY)));
		}
	}
}
