/*
 * Lifecycle states of a ground turret, from inactive through firing to done or wrecked.
 */
namespace SyreVel.Script.EnemyGround
{
	enum TurretStateEnum
	{
		Inactive,
		Activate,
		Fire,
		Deactivate,
		Done,
		Wreck
	};
}
