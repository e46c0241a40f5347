namespace SyreVel.Script.Boss
{
	/// <summary>
	/// BossMegatank
	/// </summary>
	enum MegatankActionEnum
	{
		/// <summary>
		/// Internal, unlike the other Megatank enums, so it cannot appear in public signatures.
		/// </summary>
		Idle = 0,
		HeadOpen = 1,
		HeadClose = 2,
		HeadFly = 3,
		HeadLand = 4
	}

	/// <summary>
	/// BossHead
	/// </summary>
	public enum MegatankHeadMoveStateEnum
	{
		None = 0,
		Open = 1,
		Close = 2,
		StartPrepare = 3,
		Start = 4,
		MoveWait = 5,
		/// <summary>
		/// The head moves on screen only between Start and LandPrepare.
		/// </summary>
		MoveToScreenX = 6,
		LandPrepare = 7,
		Land = 8
	}

	/// <summary>
	/// BossHead
	/// </summary>
	public enum MegatankHeadStateEnum
	{
		Idle = 0,
		MoveOnScreen = 1
	}

	/// <summary>
	/// AttackAllScript
	/// </summary>
	enum MegatankMoveEnum
	{
		Stay = 0,
		StayOnScreen = 1,
		Right = 2,
		Left = 3
	}

	/// <summary>
	/// BossMegatank
	/// </summary>
	public enum MegatankPhaseEnum
	{
		/// <summary>
		/// The phases run in increasing value order from Intro to Skull.
		/// </summary>
		Intro = 0,
		Basic = 1,
		FlyingHeads = 2,
		Skull = 3
	}
}
