/*
 * Each frame casts a short ray at angle pi from a contact point and turns the object toward the
 * hit surface's normal at a capped angular speed.
 */
namespace SyreVel.Script
{
	using Microsoft.Xna.Framework;

	public class RotateToNormal : BehaviorScript
	{
		Vector2 _rayOffset;
		int _rayLength;
		float _rotationSpeed;

		public override void Init()
		{
			// A child named contact_point supplies the ray origin and, unless contact_ray_length
			// is given, its Y scale as the ray length; with no such child the length defaults to
			// 5.
			GameObject go = MyObject.GetChildByIdDeep("contact_point");
			_rayLength = ParamInt("contact_ray_length", -1);
			if (go != null)
			{
				_rayOffset = go.Position;
				if(_rayLength < 0)
					_rayLength = (int)go.Scale.Y;
			}
			else if(_rayLength < 0)
				_rayLength = 5;
			_rotationSpeed = Utils.DegToRad(Param("rotation_speed", 180));
		}

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
		}

		public void OnUpdate(float elapsedTime)
		{
			// The ray origin follows the object's world transform.
			Vector2 pos = Vector2.Transform(_rayOffset, MyObject.WorldMatrix);
			// Only shield and missile enemy classes are detected; with no hit, the rotation is
			// left unchanged.
			RayCastResult rcr = MyLevel.GetRayCastResult(pos, MathHelper.Pi, _rayLength,
				PhysClass.ShieldEnemy | PhysClass.MissileEnemy);
			if (rcr.TargetObject != null)
			{
				float rot = MyObject.WorldRotation;
				Utils.ChangeValueToTarget(ref rot, Utils.GetRotationFromZero(rcr.CollisionNormal), 
					_rotationSpeed * elapsedTime);
				MyObject.SetRotation(rot);
			}
		}
	}
}
