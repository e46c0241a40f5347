/*
 * Facing directions and explicitly numbered states from 0 to 13 for the man characters.
 */
namespace SyreVel.Script.Man
{
	/// <summary>
	/// Josh.cs
	/// </summary>
	public enum ManDirectionEnum
	{
		West, East
	}

	/// <summary>
	/// Josh.cs
	/// </summary>
	public enum ManStateEnum
	{
		Undefined = 0,
		Idle = 1, 
		Walk = 2, 
		Run = 3, 
		Jump = 4,
		Fall = 5,
		ParachuteOpen = 6,
		Parachute = 7,
		Command = 8,
		WeaponShow = 9, 
		WeaponHide = 10,
		Fire = 11,
		JetPackIdle = 12,
		JetPackHunt = 13
	}
}
