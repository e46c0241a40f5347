/*
 * Menu-side state and option enums: controller directions, control-binding groups, cursor actions
 * and symbols, slot frames, tabs, sliders, and the show, hide and fade states used by credits,
 * main menu, shop, profile selector, leaderboard and item views. Several of them give explicit
 * values or end in a count member, so their integer values stay fixed however the entries are
 * ordered.
 */
namespace SyreVel.Menu
{
	public enum ControllerDirectionEnum
	{
		None,
		Up,
		Down,
		Left,
		Right
	};

	public enum ControlsButtonTypeEnum
	{
		Small,
		Big
	}

	/// <summary>
	/// None sits at -1, outside the real range. MaxCount follows Keyboard_2 = 5 implicitly, so it
	/// equals 6, the number of groups from Mouse_1 through Keyboard_2.
	/// </summary>
	public enum ControlsGroupEnum
	{
		None = -1,
		Mouse_1 = 0,
		Mouse_2 = 1,
		Gamepad_1 = 2,
		Gamepad_2 = 3,
		Keyboard_1 = 4,
		Keyboard_2 = 5,
		MaxCount
	};

	public enum CreditsStateEnum
	{
		Hidden = 0,
		Visible = 1,
		FadeOut = 2
	};

	public enum CursorSymbolEnum
	{
		None,
		Place,
		Swap,
		Buy,
		TooExpensive,
		Denied,
		Install,
		NoRoom,
		Unselect
	}

	/// <summary>
	/// Every value from 0 to 12 is assigned explicitly, so the integers stay stable if the entries
	/// are reordered.
	/// </summary>
	public enum CursorTypeEnum
	{
		NoAction = 0,
		Select = 1,
		Selected = 2,
		Unselect = 3,
		Place = 4,
		Buy = 5,
		TooExpensive = 6,
		Swap = 7,
		Install = 8,
		NoRoom = 9,
		Denied = 10,

		DragHorizontalyHover = 11,
		DragHorizontalyPressed = 12
	}

	/// <summary>
	/// Cutscene.java
	/// </summary>
	public enum GateStateEnum
	{
		Closed, Opening, Opened, Closing
	}

	/// <summary>
	/// Cutscene.java
	/// </summary>
	enum HangarPodStateEnum
	{
		Hidden, FlyLeft1, FlyRight2
	}

	/// <summary>
	/// MissionStopView.java
	/// </summary>
	public enum ItemViewStateEnum
	{
		Hidden = 0,
		Visible = 1,
		FadeIn = 2,
		FadeOut = 3
	}

	public enum MainMenuStateEnum
	{
		Hidden, Showing, Visible, Hiding
	}

	/// <summary>
	/// MenuSlot.java
	/// </summary>
	public enum MenuSlotFrame
	{
		Normal,
		UnderCursor,
		Selected,
		Denied,
		Blocked,
		Darken,
		Closed
	}

	/// <summary>
	/// OptionScreen.java
	/// </summary>
	public enum OptionsTabEnum
	{
		AudioVideo = 0, 
		Game, 
		Controls
	}

	/// <summary>
	/// PanelInfo.java
	/// </summary>
	public enum PanelInfoSwitchingModeEnum
	{
		None = 0,
		LevelData,
		Item,
		Medal
	};

	/// <summary>
	/// ProfileSelector.java
	/// </summary>
	public enum ProfileSelectorStateEnum
	{
		Hidden = 0,
		FadeWait,
		FadeIn,
		Visible,
		FadeOut
	}

	/// <summary>
	/// Leaderboard.java
	/// </summary>
	public enum ScreenLeaderBoardStateEnum
	{
		Hidden = 0,
		WaitFade,
		FadeIn,
		Visible,
		FadeOut
	}

	/// <summary>
	/// Slider.java
	/// </summary>
	public enum SelectionModeEnum
	{
		Hover = 0,
		Selected = 1
	}

	/// <summary>
	/// ShipEditor.java
	/// </summary>
	public enum ShipSliderEnum
	{
		Body,
		Nose,
		Rudder,
		Wings,
		Side,
		SidePos,
		Engine,
		Camouflage,

		SliderCount
	}

	/// <summary>
	/// Shop.java
	/// </summary>
	public enum ShopButtonType
	{
		Normal = 0,
		Big = 1,
		Tab = 2,
		TabSmall = 3,
		Price = 4
	}

	/// <summary>
	///AbstractShopScreen.java
	/// </summary>
	public enum ShopMenuKeys
	{
		MoveUp,
		MoveDown,
		MoveRight,
		MoveLeft,
		MoveUpWithControl,
		MoveDownWithControl,
		MoveRightWithControl,
		MoveLeftWithControl,
		Select,
		Action,
		ActionWithControl,
		ActionWithShift,
		CancelSelection,
		CancelAll,
		PageUp,
		PageDown,
		Home,
		End,
		NextTab,
		PreviousTab,
		ButtonX,
		ButtonY
	};

	/// <summary>
	///ShopMenu.java
	/// </summary>
	public enum ShopMenuPanelEnum
	{
		Cargo = 0,
		Shop = 1,
		Bottom = 2
	};

	/// <summary>
	///ShopMenu.java
	/// </summary>
	public enum ShopMenuState
	{
		Hidden = 0,
		Visible = 1,
		Showing = 2,
		Hiding = 3,
		HidingToMainMenu = 4,
		HidingToLevelLoading = 5,
		ShowingFromLevel = 6
	};

	/// <summary>
	/// Leaderboard.java
	/// </summary>
	public enum ShopScreenEnum
	{
		Shop = 0,
		Mission = 1,
		HeroProfile = 2,
		Mia = 3
	}

	/// <summary>
	/// MenuSlider
	/// </summary>
	public enum SliderLabeValueModeEnum
	{
		Ratio = 0,
		Percentage = 1,
		StringArray = 2
	}

	/// <summary>
	/// PanelInfo.java
	/// </summary>
	public enum TVNoiseTypeEnum
	{
		Normal = 0,
		PlayerFace = 1
	};
}
