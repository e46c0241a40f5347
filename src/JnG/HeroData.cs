namespace SyreVel.JnG
{
	/// <summary>
	/// Медаль может быть следующих типов:
	/// TYPE_CAMPAIGN_WIN - выиграть все уровни какой-либо из 3х кампаний
	/// TYPE_SCORE - набрать счет
	/// TYPE_KILL_ENEMY - уничтожить врагов
	/// TYPE_KILL_MAN - уничтожить людей-маленьких существ.
	/// TYPE_LEVEL_LEECORD_SET - (я думаю это будет только один раз) если мы проходим какой-либо уровень впервые и при этом установили лучший рекорд (вплоть до 1 очка за уровень), то выдается эта медаль.
	/// TYPE_KILL_BOSS - уничтожить босса
	/// TYPE_DAMAGE_CAUSED - причинить повреждения
	/// TYPE_LEVEL_COMPLETED - завершить уровень
	/// TYPE_NO_DEATH_WIN - выиграть уровень (любой) без потери жизней.
	/// </summary>
	public enum HeroMedalEnum
	{
		/// <summary>
		/// Values count up from zero in declaration order, so reordering or inserting medals shifts
		/// every later medal's number.
		/// </summary>
		MEDAL_WIN_CAMPAIGN_1,		// выиграть все уровни 1й кампании
		MEDAL_WIN_CAMPAIGN_1_PLUS,	// 1я кампания на сложном (заранее задается какой где)
		MEDAL_WIN_CAMPAIGN_ULTIMATE,	// 1я кампания на ультракошмар(заранее задается какой где)

		MEDAL_NO_DEATH_WIN,		// выиграть любой уровень не потеряв ни одной жизни.

		MEDAL_WIN_NO_DAMAGE_ABSORBED,	// выиграть любой уровень не получив ни единого повреждения.

		MEDAL_DAMAGE_ABSORBED_LEVEL,	// пройти уровень, приняв определенное количество урона. для какого уровня свой лимит. (лимит определяется в структуре уровня.)

		MEDAL_BONUS_LEVEL_1,		// пройти первую "бонусную" кампанию (на байкерские деньги)

		MEDAL_LEVEL_WIN_1,		// Выиграть уровень 1 (выдается динамически - например "пройти 5 уровней" - 5й уровень помечен как уровень с медалью1)

		MEDAL_KILL_BOSS_ANY,		// выдается, когда в игре убиты все боссы.
		MEDAL_KILL_BOSS_1,		//  босса на 1м уровне

		MEDAL_DAMAGE_CAUSED_1,		// нанести определенное количество урона врагу за весь уровень
		MEDAL_DAMAGE_CAUSED_2,		// цена выше 1м типом

		MEDAL_LEVEL_RECORD,		//получить рекорд на любом уровне (не только на первом)

		MEDAL_SCORE_1,			// набрать более чем N очков  (для нашего движка - более 1м)
		MEDAL_SCORE_2,			// набрать более чем N очков  (для нашего движка - более 10м)

		MEDAL_KILL_ENEMY_1,		// убить заданное количество врагов для первой медали (более 1м(=1000)) (для 1го уровня)
		MEDAL_KILL_ENEMY_2,		// убить заданное количество врагов для второй медали (более 51200т(=51200)) (для 2го уровня)
		MEDAL_KILL_ENEMY_3,		// убить заданное количество врагов для второй медали (более 2500т(=2500)) (для 3го уровня)


		MEDAL_KILL_AIR_ENEMY_LEVEL_1,	// убить заданное количество воздушных врагов для уровня (4016т)(для 2го уровня)
		MEDAL_KILL_AIR_ENEMY_LEVEL_2,	// убить заданное количество воздушных врагов для уровня (3056т)(для 3го уровня)
		MEDAL_KILL_AIR_ENEMY_LEVEL_3,	// убить заданное количество воздушных врагов для уровня (2900т)(для 41го уровня)

		MEDAL_KILL_GROUND_ENEMY_LEVEL_1,	// убить заданное количество наземных врагов для уровня (910т)(для 2го уровня)
		MEDAL_KILL_GROUND_ENEMY_LEVEL_2,	// убить заданное количество наземных врагов для уровня (427т)(для 3го уровня)
		MEDAL_KILL_GROUND_ENEMY_LEVEL_3,	// убить заданное количество наземных врагов для уровня (420т)(для 41го уровня)

		MEDAL_KILL_MAN_LEVEL,		// убить всех людей на уровне (определенного типа) 400-555т(для 15, 12, 23 уровней)

		MEDAL_KILL_MAN_1,		// убить людей (все 3 вида) - 400т - для 2го уровня
		MEDAL_KILL_MAN_2,		// убить людей (все 3 вида) - 2250т - для 3го уровня

		MEDAL_SECRET_ANY,		// найти секрет (любой)

		MEDAL_SECRET_ALL_LEVEL,		// собрать все секреты на любом уровне

		MEDAL_SECRET_ALL,		// собрать все секреты во всех уровнях 
		/// <summary>
		/// Count of medals, not a medal; it only holds while every real medal sits above it, so new
		/// medals go before this line.
		/// </summary>
		MaxMedalCount
	}


	/// <summary>
	/// Playership.java
	/// </summary>
	public enum HeroSlotEnum
	{
		front_gun,
		top_gun, 
		bottom_gun, 
		rear_gun, 
		missile, 
		primary_device, 
		secondary_device, 
		bomb,
		equipment_1, 
		equipment_2, 
		equipment_3, 
		equipment_4, 
		equipment_5, 
		equipment_6,
		gem_front, 
		gem_top, 
		gem_bottom, 
		gem_rear, 
		/// <summary>
		/// Count of real slots: front_gun (0) through gem_rear (17) gives 18, so an array sized by
		/// it has no room for drone.
		/// </summary>
		MaxSlotCount,

		/// <summary>
		/// Lies past MaxSlotCount (drone is 19, Undefined 20), so loops up to the count never reach
		/// it.
		/// </summary>
		drone,

		Undefined,
		ship
	}

	/// <summary>
	///  Inventory.java
	/// </summary>
	public enum ItemPlaceEnum
	{
		Nowhere,				// "item isnt storaged, i.e. removed."
		InCargo,				// "Item available in Cargo"
		InShop,				// "Item is in Shop and available for buying"
		InHeroSlot			// "Item is in Hero slot ( is installed)
	}

	/// <summary>
	/// Shop.java
	/// </summary>
	public enum ItemShopActionEnum
	{
		/// <summary>
		/// The trailing numbers repeat the implicit values; inserting an action shifts every later
		/// one.
		/// </summary>
		None,				// 0	_("")
		ViewObject,			//1	_("{category:cannon|item:124}, VIEW")
		GetItem,			//2	_("Get {category:device|item:141}, for FREE")
		ShowAtarix,			//3	_("Call Atarix Auto-Operator, {category:device|item:141}, PRICE for 1 hour.")
		Hack,				//4		_("Hack Atarix Auto-Operator, to enable Sophia Hacking Drone, PRICE")
		ApplyLoadout,		//5		_("Change [Loadout Name], FREE")
		DrinkBeer			//6		_("Drink some beer, PRICE")
	}

	/// <summary>
	/// Shop.java
	/// </summary>
	public enum ItemTypeEnum
	{
		/// <summary>
		/// Set to -1 so Loadout still starts at zero and the "unknown" value matches no real type.
		/// </summary>
		Unknown = -1, // for search item (Shop.java)

		Loadout,	// игровой слоадаут корабля
		Cannon,
		Blaster,
		Beam,
		Rammer,
		Missile,
		Bomb,
		Gunbot,
		Device,
		Mana_device,
		Equipment,
		Armor,
		Shield,
		Satelite,
		Gem,
		Common,
		Medal,
		Other,
	};

	/// <summary>
	///  HeroData.java
	///  LastCompletedLevelStats.java
	/// </summary>
	public enum LevelCompletedStatEnum
	{
		TopScore,				//0
		Score,					// 1
		Cash,					// 2
		EnemyAirKill,				// 3
		EnemyGroundKill,			// 4
		SecretCount,			//5
		BonusCount,				// 6
		/// <summary>
		/// Inserted in the middle, so ManKill and later stats moved up by one.
		/// </summary>
		BuildingKill,	 		// 7 added
		ManKill,				// 8
		DamageCaused,			// 9

		DamageAbsorbed,			// 10
		FiredShots,				// 11
		/// <summary>
		/// Count of stats (12), usable as an array size; TopScore through FiredShots fill indices 0
		/// to 11.
		/// </summary>
		MaxStat					// 12
	}

	/// <summary>
	///  DebriefingMissionScreen.java
	/// </summary>
	public enum MissionStateEnum
	{
		Normal = 0,
		CompletedToDebriefing = 1,
		/// <summary>
		/// Implicit value 2, between the explicit 1 and 3; an entry added here would run into
		/// Failed.
		/// </summary>
		CompletedToShop,
		Failed = 3
	}

	/// <summary>
	///  Remcon.java
	/// </summary>
	public enum RemconStateEnum
	{
		Hacking = 0,
		HackDone = 1
	}

	/// <summary>
	///  HeroShipProp.java
	/// </summary>
	public struct ShipParams
	{
		public string IdCamouflage;
		public string PartTreeString;
	}

	/// <summary>
	/// Inventory.java
	/// </summary>
	public enum SlotTypeEnum
	{
		/// <summary>
		/// Loadout is 0 and Undefined 1, so a default SlotTypeEnum reads as Loadout, not Undefined.
		/// </summary>
		Loadout,		// 0
		Undefined,		// 1
		Weapon,		// 2
		Gem,			// 3
		Missile,		// 4
		Bomb,			// 5
		Device,		// 6
		Equipment,	// 7
		/// <summary>
		/// None (8) is distinct from Undefined (1); code checking for "no slot" has to pick the
		/// right one.
		/// </summary>
		None,			// 8
	}

	/// <summary>
	/// Shop.java
	/// </summary>
	public enum WarningTextStateEnum
	{
		/// <summary>
		/// Values 0 to 2 follow the show-visible-hide cycle.
		/// </summary>
		Showing = 0,
		Visible = 1,
		Hiding = 2
	}
}
