/*
 * Stretches the object from its default part-state scale according to the main part's world
 * rotation. Each axis is 1 plus rotation over pi times the factor, clamped to the limit.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class ScaleByRotation : BehaviorScript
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
			Vector2 newScale = MyObject.GetMainPart().WorldRotation / MathHelper.Pi * _scaleFactor;
			// With factor 100%, a rotation of pi/2 gives 1.5, inside the default 0.1..2 limit.
			MyObject.SetScale(MyObject.PartData.DefaultPartState.Scale * new Vector2(Utils.Clamp(1 + newScale.X, _scaleLimit.FromX, _scaleLimit.ToX), Utils.Clamp(1 + newScale.Y, _scaleLimit.FromY, _scaleLimit.ToY)));
		}
	}
}
