/*
 * Builds and runs the sliding strip of five top-menu buttons in the shop menu: three tabs that
 * switch between the Mission, Shop and HeroProfile screens, plus Options and End buttons that open
 * popups. Each Update slides the strip toward its target height, finds the selected button, runs
 * keyboard and gamepad navigation, then marks the tab of the current screen as pressed. Navigation
 * moves the selection along the strip and, at its ends or on down and with-control keys, hands the
 * cursor to other panels of the shop menu. Selection is read from the buttons themselves, so
 * SelectedButtonIndex is only refreshed once per Update.
 */
using Microsoft.Xna.Framework;

using SyreVel.JnG;

using System.Collections.Generic;


namespace SyreVel.Menu
{


 public class PanelTopButtons : ShopMenuPanel
 {
  private const int BUTTON_OFFSET_X = 0;
  private const int BUTTON_OFFSET_Y = 21;
  /// <summary>
  /// Horizontal spacing between buttons; NewButton places the n-th button at x = n * 190, so the
  /// five buttons sit at 0, 190, 380, 570 and 760 relative to the panel.
  /// </summary>
  private const int BUTTON_WIDTH = 190;




  /// <summary>
  /// Index into _buttonList of the selected button, or -1. Recomputed in Update from each button's
  /// IsSelected, so it keeps its old value after SelectButton until the next Update.
  /// </summary>
  public int SelectedButtonIndex { get; private set; }
  /// <summary>
  /// Height the strip slides toward: 0 when shown, -60 when hidden.
  /// </summary>
  private float _targetY;
  /// <summary>
  /// Current animated height, copied into Position.Y each frame; starting at -50 makes the first
  /// show slide in from above.
  /// </summary>
  private float _positionY;



  private Button _buttonMission;
  private Button _buttonShop;
  private Button _buttonProfile;

  private Button _buttonOptions;
  private Button _buttonEnd;

  /// <summary>
  /// Buttons in creation order, which fixes their indices: 0 Mission, 1 Shop, 2 Profile, 3 Options,
  /// 4 End. The literal 4 used in navigation refers to this last index.
  /// </summary>
  private List<Button> _buttonList;




  // --------------------------------------------

  public PanelTopButtons(ShopMenu shopMenu) : base(shopMenu)
  {

                _buttonList = new List<Button>();


   _buttonMission = NewButton(ShopButtonType.Tab);
                _buttonMission.CaptionScale = ShopMenu.FONT_SCALE_BUTTON_BIG;
                _buttonMission.OnClick += OnButtonMissionClick;

   _buttonShop = NewButton(ShopButtonType.Tab);
                _buttonShop.CaptionScale = ShopMenu.FONT_SCALE_BUTTON_BIG;
                _buttonShop.OnClick += OnButtonShopClick;

   _buttonProfile = NewButton(ShopButtonType.Tab);
                _buttonProfile.CaptionScale = ShopMenu.FONT_SCALE_BUTTON_BIG;
                _buttonProfile.OnClick += OnButtonProfileClick;


   // Options and End are normal buttons with a press effect rather than tabs; Show cancels that
   // effect on both.
   _buttonOptions = NewButton(ShopButtonType.Normal);
   _buttonOptions.HasPressEffectEnabled = true;
   _buttonOptions.CaptionScale = ShopMenu.FONT_SCALE_BUTTON_BIG;
   _buttonOptions.OnClick += OnButtonOptionsClick;


   _buttonEnd = NewButton(ShopButtonType.Normal);
   _buttonEnd.HasPressEffectEnabled = true;
   _buttonEnd.CaptionScale = ShopMenu.FONT_SCALE_BUTTON_BIG;
   _buttonEnd.OnClick += OnButtonEndClick;

   _targetY = 0;
   _positionY = -50;

  }


  // --------------------------------------------

  public void SetTexts()
  {
   _buttonEnd.Caption = TextBundle.GetText("button_end_campaign");
   _buttonOptions.Caption = TextBundle.GetText("button_options");

   _buttonProfile.Caption = TextBundle.GetText("button_profile");
   _buttonShop.Caption = TextBundle.GetText("button_shop");
   _buttonMission.Caption = TextBundle.GetText("button_mission");
  }
  /// <summary>
  /// Position comes from the current list count, so buttons must be created in display order.
  /// </summary>
  private Button NewButton(ShopButtonType type)
  {
   var button = new Button(_shopMenu, type);
   button.ParentTransformation = this;
   button.Position = new Vector2(BUTTON_WIDTH * _buttonList.Count, BUTTON_OFFSET_Y);
   _buttonList.Add(button);
   return button;
  }

  #region ButtonClick

  public void OnButtonMissionClick(Button button)
  {
   _shopMenu.SwitchScreen(ShopScreenEnum.Mission);
  }
  public void OnButtonShopClick(Button button)
  {
   _shopMenu.SwitchScreen(ShopScreenEnum.Shop);
  }
  public void OnButtonProfileClick(Button button)
  {
   _shopMenu.SwitchScreen(ShopScreenEnum.HeroProfile);
  }

  /// <summary>
  /// Popup buttons drop the strip's selection so it does not stay highlighted behind the opened
  /// popup.
  /// </summary>
  public void OnButtonOptionsClick(Button button)
  {
   GameJnG.PopupMenuOptions.Show();
   SelectButton(-1);
  }
  public void OnButtonEndClick(Button button)
  {
   _shopMenu.YesNoEndCampaign.Show();
   SelectButton(-1);

  }

  #endregion
  // --------------------------------------------

  public void CancelSelection()
  {
  }
  /// <summary>
  /// Selects the button at index and unselects all others; -1, or any index outside the list,
  /// unselects every button.
  /// </summary>
  public void SelectButton(int index, bool bPlaySound = true)
  {

   for(int i=0;i< _buttonList.Count; i++)
   {
    var button = _buttonList[i];
    if(index==i)
    {
     button.Select(bPlaySound);
    }
    else
    {
     button.Unselect();
    }
   }
  }
  /// <summary>
  /// Selects the first button whose world X is at least posX and unselects the rest; if none
  /// qualifies, the last button is selected. Example: with buttons at world X 0, 190, 380, 570,
  /// 760, posX 200 selects index 2 and posX 800 selects index 4.
  /// </summary>
  public void SelectButtonByX(float posX)
  {
   bool bSelected = false;
   for(int i = 0;i< _buttonList.Count; i++)
   {
    Button button = _buttonList[i];
    if(!bSelected && button.WorldPosition.X >= posX)
    {
     button.Select(true);
     bSelected = true;
    }
    else
    {
     button.Unselect();
    }
   }
   if(!bSelected)
   {
    // This is reached after the loop has already unselected every button.
    _buttonList[_buttonList.Count - 1].Select(true);
   }
  }

  public override void Show(float showDelay)
  {
   base.Show(showDelay);
   // Returns the strip to its shown height and clears the cached selection.
   _targetY = 0;
   SelectedButtonIndex = -1;
   _buttonOptions.CancelPressEffect();
   _buttonEnd.CancelPressEffect();
  }

  public override void Hide()
  {
   base.Hide();
   // Slides the strip up; Update sets Hidden once the animation reaches -60.
   _targetY = -60;
  }


  // ----------------------------------------

  private void ParseInput()
  {

   if(_shopMenu.IsAnyPopupMenuVisible)
    return;


   // With nothing selected, only the tab keys bring focus into the strip: other panels' selections
   // are cleared and the tab of the current screen is selected (Mission 0, Shop 1, otherwise 2).
   if(SelectedButtonIndex < 0)
   {
    if(_shopMenu.KeyPressed(ShopMenuKeys.PreviousTab, true)
     || _shopMenu.KeyPressed(ShopMenuKeys.NextTab, true))
    {
     _shopMenu.CancelCursorSelection();
     _shopMenu.PanelCargo.UnselectSortButton();
     _shopMenu.ButtonTestRange.Unselect();
     _shopMenu.ShopBackground.CancelSelection();
     _shopMenu.ScreenMission.SetMouseSelectedLevelData(null);

     if(_shopMenu.CurrentScreen == ShopScreenEnum.Mission)
       SelectButton(0);
     else if(_shopMenu.CurrentScreen == ShopScreenEnum.Shop)
       SelectButton(1);
     else
       SelectButton(2);

    }
    return;
   }


   // Start jumps to the Mission tab and Back to End. These are not part of the chain below, so a
   // direction key in the same frame still acts on the index from before the jump.
   if(GameInput.SystemGPButtonPressed(Microsoft.Xna.Framework.Input.Buttons.Start))
   {
    SelectButton(0);
   }
   else if(GameInput.SystemGPButtonPressed(Microsoft.Xna.Framework.Input.Buttons.Back))
   {
    SelectButton(4);
   }


   // With-control moves leave the strip for a fixed target of the current screen; on the Mission
   // screen down does nothing, left selects Mission and right selects End.
   if(_shopMenu.KeyPressed(ShopMenuKeys.MoveDownWithControl, true))
   {
    if(_shopMenu.CurrentScreen != ShopScreenEnum.Mission)
    {
     SelectButton(-1);
     _shopMenu.BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.front_gun);
    }


   }
   else if(_shopMenu.KeyPressed(ShopMenuKeys.MoveLeftWithControl, true))
   {
    if(_shopMenu.CurrentScreen == ShopScreenEnum.Shop)
    {
     SelectButton(-1);
     _shopMenu.PanelCargo.SetVisibleCursorSlot(0, 2);
    }
    else if(_shopMenu.CurrentScreen == ShopScreenEnum.HeroProfile)
    {
     SelectButton(-1);
     _shopMenu.PanelHeroStats.SelectFaceTV(true);
    }
    else
    {
     SelectButton(0);
    }
   }
   else if(_shopMenu.KeyPressed(ShopMenuKeys.MoveRightWithControl, true))
   {
    if(_shopMenu.CurrentScreen == ShopScreenEnum.Shop)
    {
     SelectButton(-1);
     _shopMenu.PanelShop.SetCursorSlotByY(0);
    }
    else if(_shopMenu.CurrentScreen == ShopScreenEnum.HeroProfile)
    {
     SelectButton(-1);
     _shopMenu.PanelShipParams.SelectSlider(0);
    }
    else
    {
     SelectButton(4);
    }
   }

   else if(_shopMenu.KeyPressed(ShopMenuKeys.MoveRight, true))
   {
    // At the last button, right leaves to the shop list near Y 100 or the first ship slider, or
    // wraps to Mission on the Mission screen.
    if(SelectedButtonIndex >= _buttonList.Count - 1)
    {
     if(_shopMenu.CurrentScreen == ShopScreenEnum.Shop)
     {
      SelectButton(-1);
      _shopMenu.PanelShop.SetCursorSlotByY(100);
     }
     else if(_shopMenu.CurrentScreen == ShopScreenEnum.HeroProfile)
     {
      SelectButton(-1);
      _shopMenu.PanelShipParams.SelectSlider(0);
     }
     else
     {
      SelectButton(0);
     }
    }
    else if(SelectedButtonIndex >= 0)
    {
     SelectButton(SelectedButtonIndex + 1);
    }
   }
   else if(_shopMenu.KeyPressed(ShopMenuKeys.MoveLeft, true))
   {
    // At the first button, left leaves to the cargo sort button or the hero face TV, or wraps to
    // End on the Mission screen.
    if(SelectedButtonIndex == 0)
    {
     if(_shopMenu.CurrentScreen == ShopScreenEnum.Shop)
     {
      SelectButton(-1);
      _shopMenu.PanelCargo.SelectSortButton();
     }
     else if(_shopMenu.CurrentScreen == ShopScreenEnum.HeroProfile)
     {
      SelectButton(-1);
      _shopMenu.PanelHeroStats.SelectFaceTV(true);
     }
     else
     {
      SelectButton(4);
     }
    }
    else if(SelectedButtonIndex >= 0)
    {
     SelectButton(SelectedButtonIndex - 1);
    }
   }

   else if(_shopMenu.KeyPressed(ShopMenuKeys.NextTab, true))
   {
    // Tab keys cycle through all five buttons, wrapping 4 to 0 and 0 to 4.
    if(SelectedButtonIndex >= _buttonList.Count - 1)
    {
     SelectButton(0);
    }
    else
    {
     SelectButton(SelectedButtonIndex + 1);
    }
   }
   else if(_shopMenu.KeyPressed(ShopMenuKeys.PreviousTab, true))
   {
    if(SelectedButtonIndex == 0)
    {
     SelectButton(4);
    }
    else
    {
     SelectButton(SelectedButtonIndex - 1);
    }
   }

   else if(_shopMenu.KeyPressed(ShopMenuKeys.MoveDown, true))
   {
    // SelectButton does not change SelectedButtonIndex, so the checks below still see the button
    // that was selected before moving down and pick a target under it: Shop screen index 0 the
    // sort button, otherwise 0 rear gun, 1 missile, 2 top gun, 3 test range, 4 gate TV.
    SelectButton(-1);
    if(_shopMenu.CurrentScreen == ShopScreenEnum.Shop && SelectedButtonIndex == 0)
    {
     _shopMenu.PanelCargo.SelectSortButton();
    }
    else if(_shopMenu.CurrentScreen != ShopScreenEnum.Mission)
    {

     if(SelectedButtonIndex == 0)
     {
      _shopMenu.BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.rear_gun);
     }
     else if(SelectedButtonIndex == 1)
     {
      _shopMenu.BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.missile);
     }
     else if(SelectedButtonIndex == 2)
     {
      _shopMenu.BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.top_gun);
     }
     else if(SelectedButtonIndex == 4)
     {
      _shopMenu.ShopBackground.SelectGateTV();
     }
     else if(SelectedButtonIndex > 2)
     {
      _shopMenu.SelectTestRangeButton();
     }
    }
    else
    {
     _shopMenu.ScreenMission.SetMouseSelectedLevelData(_shopMenu.ScreenMission.CurrentLevelData);
    }


   }
   else if(_shopMenu.KeyPressed(ShopMenuKeys.MoveUp, true))
   {
    // Focus moves up into the info panel only if it reports a default button was selected; the
    // strip is then cleared silently.
    if(_shopMenu.PanelInfo.SelectDefaultButton())
    {
     SelectButton(-1, false);
    }
   }
  }

  public override void Update(float elapsedTime)
  {
   base.Update(elapsedTime);
   // Moves _positionY toward _targetY by 400 units per second; when the call reports the target
   // reached, a showing panel becomes Visible and a hiding panel becomes Hidden and skips the rest
   // of the frame.
   if(Utils.ChangeValueToTarget(ref _positionY, _targetY, 400f * elapsedTime))
   {
    if(State == ShopMenuState.Showing)
    {
     State = ShopMenuState.Visible;
    }
    else if(State == ShopMenuState.Hiding)
    {
     State = ShopMenuState.Hidden;
     return;
    }
   }

   Position = new Vector2(580, _positionY);

   SelectedButtonIndex = -1;
   for(int i = 0;i < _buttonList.Count; i++)
   {
    Button button = _buttonList[i];
    // Buttons ignore input while a popup is open or mission planets are being dragged.
    button.IsInputEnabled = !_shopMenu.IsAnyPopupMenuVisible && !_shopMenu.ScreenMission.IsDraggingPlanets;
    button.Update(elapsedTime);
    if(button.IsSelected)
    {
     // If several buttons report selection, the highest index wins; any selection also gives this
     // panel the menu focus.
     SelectedButtonIndex = i;
     _shopMenu.ChangeFocus(this);
    }
   }


   ParseInput();


   // Only the tab matching the current screen is drawn pressed; other screens leave all three as
   // they were.
   if(_shopMenu.CurrentScreen == ShopScreenEnum.Mission)
   {
    _buttonMission.IsPressed = true;
    _buttonShop.IsPressed = false;
    _buttonProfile.IsPressed = false;
   }
   else if(_shopMenu.CurrentScreen == ShopScreenEnum.Shop)
   {
    _buttonMission.IsPressed = false;
    _buttonShop.IsPressed = true;
    _buttonProfile.IsPressed = false;
   }
   else if(_shopMenu.CurrentScreen == ShopScreenEnum.HeroProfile)
   {
    _buttonMission.IsPressed = false;
    _buttonShop.IsPressed = false;
    _buttonProfile.IsPressed = true;
   }

   // Messages:

   if(SelectedButtonIndex >= 0)
   {
    // Hint keys are numbered from 1, so index 2 (Profile) shows hint_top_button_3.
    _shopMenu.SetHintText(string.Format("hint_top_button_{0}", (SelectedButtonIndex + 1)));
    _shopMenu.CursorType = CursorTypeEnum.Select;
   }

  }
  public override void Draw()
  {
   _shopMenu.SpriteBatchBegin(true);

   foreach(var button in _buttonList)
    button.Draw();

   _shopMenu.SpriteBatchEnd(true);
  }

 }
}
