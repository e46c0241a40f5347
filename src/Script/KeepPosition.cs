/*
 * Holds the object at fixed coordinates on each pinned axis, with -999 meaning an axis is not
 * pinned. When the object has a parent, unpinned axes follow the parent's world position plus the
 * object's starting local offset. In that case the object is detached from the parent's
 * transformation.
 */
namespace SyreVel.Script
{
	using Microsoft.Xna.Framework;

	public class KeepPosition : BehaviorScript
	{
		Vector2 _position;
		Vector2 _offset;
		GameObject _parentObject;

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
			_parentObject = MyObject.ParentObject;
			if (_parentObject != null)
			{
				// The local position is saved as the offset before the parent transformation is
				// cleared; from then on OnUpdate sets positions from the parent's world position.
				_offset = MyObject.Position;
				MyObject.ParentTransformation = null;
			}
		}

		public void OnUpdate(float elapsedTime)
		{
			if (_parentObject == null)
			{
				MyObject.SetPosition(_position.X != -999 ? _position.X : MyObject.Position.X,
					_position.Y != -999 ? _position.Y : MyObject.Position.Y);
				return;
			}
			if (_parentObject.IsDestroyed)
				MyObject.Destroy();

			// Example: parent at (400,300), offset (10,-20) and position (-999, 50) place the
			// object at (410, 50).
			MyObject.SetPosition(_position.X != -999 ? _position.X : _parentObject.WorldPosition.X + _offset.X,
				_position.Y != -999 ? _position.Y : _parentObject.WorldPosition.Y + _offset.Y);
		}
	}
}
