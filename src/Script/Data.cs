namespace SyreVel.Script
{
	public enum BehaviorEventTypeEnum
	{
		Number,
		State
	};

	public enum DroneTypeEnum
	{
		/// <summary>
		/// Undefined is 0, so an unset drone type reads as Undefined.
		/// </summary>
		Undefined = 0,
		Rammer = 1,
		Xenon = 2,
		Circulus = 3,
		EBall = 4
	};

	/// <summary>
	/// AttackEnemyScript.cs
	/// </summary>
	public enum ItemDamageMode
	{
		Normal,
		/// <summary>
		/// Damage scales from the hero's total DPS as a percentage instead of a fixed value.
		/// </summary>
		HeroTotalDPSPercent
	};

	/// <summary>
	/// Mode by which to determine whether the gun fires or not.
	/// </summary>
	public enum SpineGunMode
	{
		/// <summary>
		/// Gun will always fire when available.
		/// </summary>
		Auto,
		/// <summary>
		/// Gun will only fire if triggered externally.
		/// </summary>
		Manual,
		Stubborn
	};

	/// <summary>
	/// Internal state values for a gun.
	/// </summary>
	public enum SpineGunStateEnum
	{
		Inactive,
		Activate,
		Fire,
		/// <summary>
		/// FireWait is the gap between shots, BurstWait the gap between bursts.
		/// </summary>
		FireWait,
		BurstWait,
		Deactivate,
		Done,
		/// <summary>
		/// Wreck follows Done, so a destroyed gun keeps its own state after its cycle ends.
		/// </summary>
		Wreck
	};

	/// <summary>
	///  SpineEnemy05.cs
	/// </summary>
	public interface IBehaviorScript
	{
		void Init();
	}
}
