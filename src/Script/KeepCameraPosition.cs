/*
 * Pins the object to a fixed offset from the camera on each axis whose position parameter is set;
 * -999 marks an axis that is left free.
 */
namespace SyreVel.Script
{
	using Microsoft.Xna.Framework;

	public class KeepCameraPosition : BehaviorScript
	{
		Vector2 _position;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
			if (_doInEditor)
				MyObject.OnEditorUpdate += OnUpdate;
		}

		public override void Init()
		{
			base.Init();
			_position = ParamVector2("position", -999, -999);
		}

		public void OnUpdate(float elapsedTime)
		{
			// Example: position (100, -999) with the camera at (500, 20) puts X at 600 and keeps
			// the current Y.
			MyObject.SetPosition(_position.X != -999 ? _position.X + MyLevel.Camera.Position.X : MyObject.Position.X,
				_position.Y != -999 ? _position.Y + MyLevel.Camera.Position.Y : MyObject.Position.Y);
		}
	}
}
