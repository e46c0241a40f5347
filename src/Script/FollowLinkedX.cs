/*
 * Keeps the object at a fixed horizontal distance from its first linked object, copying that
 * object's X movement while keeping its own Y, and destroys the object once the target is
 * destroyed.
 */
namespace SyreVel.Script
{
	public class FollowLinkedX : BehaviorScript
	{
		GameObject _targetObject;
		float _startOffset;

		public override void RegisterEvents()
		{
			// Without a linked target no update is hooked, so OnUpdate never runs with a null
			// target.
			if (_targetObject != null)
				MyObject.OnUpdate += OnUpdate;
		}

		public override void Init()
		{
			base.Init();
			if (MyObject.LinkedObjectList != null && MyObject.LinkedObjectList.Count > 0)
			{
				_targetObject = MyObject.LinkedObjectList[0];
				// The offset is measured once in world space; self at X 250 and target at 200
				// gives 50 on every update.
				_startOffset = MyObject.WorldPosition.X - _targetObject.WorldPosition.X;
			}
		}

		public void OnUpdate(float elapsedTime)
		{
			if (_targetObject.IsDestroyed)
			{
				MyObject.Destroy();
				return;
			}
			MyObject.SetPosition(_targetObject.WorldPosition.X + _startOffset, MyObject.Position.Y);
		}
	}
}
