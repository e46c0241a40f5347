/*
 * Turns the object to face its velocity relative to the layer scroll, running on editor updates
 * when enabled there and on game updates otherwise.
 */
namespace SyreVel.Script
{
	public class RotateByVelocity : BehaviorScript
	{
		public override void RegisterEvents()
		{
			if (_doInEditor && GameCore.IsEditorEnabled)
				MyObject.OnEditorUpdate += Update;
			else
				MyObject.OnUpdate += Update;
		}

		void Update(float elapsedTime)
		{
			MyObject.SetRotation(Utils.GetRotationFromZero(MyObject.Velocity - MyLayer.ScrollSpeed));
		}
	}
}
