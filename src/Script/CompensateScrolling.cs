/*
 * Adds to the object's position each frame the part of its layer's scroll speed that exceeds a
 * configured minimum, so only the excess scrolling carries the object along.
 */
namespace SyreVel.Script
{
	using Microsoft.Xna.Framework;

	public class CompensateScrolling : BehaviorScript
	{
		Vector2 _minScrollSpeed;

		public override void RegisterEvents()
		{
			// The update is hooked only if at least one scroll component is above the minimum.
			if (MyLayer.ScrollSpeed.X > _minScrollSpeed.X || MyLayer.ScrollSpeed.Y > _minScrollSpeed.Y)
				MyObject.OnUpdate += OnUpdate;
		}

		public override void Init()
		{
			base.Init();
			_minScrollSpeed = ParamVector2("min_speed", 0, 0);
		}

		public void OnUpdate(float elapsedTime)
		{
			// Example: scroll (300,0), min_speed (100,0) and elapsed 0.5 shift the object by
			// (100,0).
			MyObject.SetPosition(MyObject.Position + ((MyLayer.ScrollSpeed - _minScrollSpeed) * elapsedTime));
		}
	}
}
