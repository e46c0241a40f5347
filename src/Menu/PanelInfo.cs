/*
 * Drives the shop's information panel. The panel slides between two Y positions and holds a TV
 * screen showing the selected item, a medal or a level preview, a floating parameter box with
 * comparison arrows, and the buy, sell, upgrade, downgrade, action and start-level buttons.
 * Callers stage new TV content through SetTVItem, SetPreviewMedal or SetPreviewLevel, which store
 * the target in the _switchTo fields, record a switching mode and start the noise overlay. Update
 * commits the staged content only once the noise reports that it is hiding, so the picture changes
 * behind the static. Each frame Update parses input, refreshes button prices and flags, and
 * animates the diodes, while Draw paints the frame, texts, buttons and finally the TV. Buy and
 * sell visibility is set while drawing, so input handling and SelectDefaultButton see the state
 * left by the previous Draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel.JnG;
using SyreVel.Script;

namespace SyreVel.Menu
{
    /// <summary>
    /// Slide behaviour, State and the frame and background atlas fields come from ShopMenuPanel.
    /// Init sets Position here, and Show and Hide move TargetPosition.Y between 740 and 1210.
    /// </summary>
    public class PanelInfo : ShopMenuPanel
    {
        /// <summary>
        /// Vertical step in pixels for wrapped text. DrawItemParamValue returns wrapped lines times
        /// this, so a value that wraps to two lines advances the parameter list by 50.
        /// </summary>
        private const int LINE_HEIGHT = 25;
        /// <summary>
        /// Horizontal spacing between the price buttons: Init places downgrade 190 left of buy (X
        /// 882) and upgrade another 190 further left (X 692).
        /// </summary>
        private const int BUTTON_WIDTH = 190;

        /// <summary>
        /// Point relative to TvTransformation where TV content objects and the level preview frame
        /// are centred.
        /// </summary>
        public static Vector2 TV_CENTER = new Vector2(133, 97);

        /// <summary>
        /// Parent of everything drawn on the TV. Init offsets it (-34, 20) from the panel, so the
        /// TV follows the panel while it slides.
        /// </summary>
        public Transformation TvTransformation;

        /// <summary>
        /// SetTVItem changes this at once, before the noise finishes, and a committed medal switch
        /// sets it to null. Button logic, the level badge and the green and blue diodes all key off
        /// it.
        /// </summary>
        public HeroItem TVItem;

        #region Fields

        private SpriteAtlas _atlasPriceTV;
        private SpriteAtlas _atlasParamBox;
        private SpriteAtlas _atlasParamArrow;
        private SpriteAtlas _atlasItemLevel;
        private SpriteAtlas _atlasLevelPreview;

        private Texture2D _textureLevelPreview1;
        private Texture2D _textureLevelPreview2;

        private SpriteAtlas _atlasTVDiode;
        private SpriteAtlas _atlasTVDiodeFlare;


        /// <summary>
        /// Animated renderer updated in UpdateTVDiode and drawn under the screen only while an item
        /// is shown.
        /// </summary>
        private SpriteRenderer _spriteRendererTVRedDiode;

        /// <summary>
        /// Current alpha of each flickering diode. Each one chases its matching target field below.
        /// </summary>
        private float _tvDiodeAlphaRed;
        private float _tvDiodeAlphaGreen;
        private float _tvDiodeAlphaBlue;

        private float _tvTargetDiodeAlphaRed;
        private float _tvTargetDiodeAlphaGreen;
        private float _tvTargetDiodeAlphaBlue;

        /// <summary>
        /// Cooldown in seconds for mouse-wheel upgrades. It is set to 0.1 after each wheel step and
        /// decremented by Update, and wheel input is accepted only once it is negative.
        /// </summary>
        private float _wheelTimer;

        /// <summary>
        /// Medal on screen, with -1 meaning none. _switchToMedalIndex holds a medal waiting for the
        /// noise transition and is also -1 when none is pending.
        /// </summary>
        private int _medalIndex;
        private int _switchToMedalIndex;

        /// <summary>
        /// Level whose preview the TV draws. _switchToLevelData is the level waiting for the noise
        /// transition. Text and the start button prefer the pending level, while the picture uses
        /// the committed one.
        /// </summary>
        private LevelData _levelData;
        private LevelData _switchToLevelData;

        /// <summary>
        /// Tells Update which pending switch to commit when the noise hides. It is reset to None
        /// after committing.
        /// </summary>
        private PanelInfoSwitchingModeEnum _switchingMode;

        /// <summary>
        /// Static overlay that covers content changes. Its IsHiding state is the moment Update
        /// swaps the staged content in.
        /// </summary>
        private TVNoise _tvNoise;

        /// <summary>
        /// Object built for the pending item or medal and installed by SetTVObject on commit. A
        /// null value clears the TV.
        /// </summary>
        private GameObject _switchToTVObject;

        /// <summary>
        /// Templates for the plain TV picture frame and for the advert rig that wraps items still
        /// in the shop.
        /// </summary>
        private PartData _tvItemPartData;
        private PartData _tvAdvertPartData;

        /// <summary>
        /// Buy, sell and start-level share one position, and downgrade and action share another, so
        /// visibility decides which button of each pair is drawn and navigated.
        /// </summary>
        private Button _buttonBuy;
        private Button _buttonSell;
        private Button _buttonUpgrade;
        private Button _buttonDowngrade;
        private Button _buttonStartLevel;
        private Button _buttonAction;

        #endregion

        /// <summary>
        /// Reports the medal the TV is heading to: the pending index while a medal switch is
        /// staged, otherwise the committed one. For example, showing medal 2 with medal 5 pending
        /// returns 5, and with -1 pending it returns 2.
        /// </summary>
        public int GetMedalIndex()
        {
            if (_switchToMedalIndex == _medalIndex || _switchToMedalIndex < 0)
                return _medalIndex;
            return _switchToMedalIndex;
        }

        public PanelInfo(ShopMenu shopMenu)
            : base(shopMenu)
        {
            // Init runs from the constructor, so all atlases, buttons and the noise exist as soon
            // as the panel is built.
            Init();
        }

        public override void Init()
        {
            base.Init();

            // Atlases and textures are fetched once here. _atlasLevelPreview gets one of the two
            // preview textures swapped in on each draw by DrawTV.
            _atlasFrame = GameCore.GetSpriteAtlas("shop_panel_info", true);
            _atlasPriceTV = GameCore.GetSpriteAtlas("shop_price_tv", true);
            _atlasParamBox = GameCore.GetSpriteAtlas("shop_param_box", true);
            _atlasBackground = GameCore.GetSpriteAtlas("shop_panel_info_bgr", true);
            _atlasParamArrow = GameCore.GetSpriteAtlas("shop_param_arrow", true);
            _atlasItemLevel = GameCore.GetSpriteAtlas("shop_item_level", true);
            _atlasTVDiode = GameCore.GetSpriteAtlas("shop_tv_diode", true);
            _atlasTVDiodeFlare = GameCore.GetSpriteAtlas("flare", true);
            _textureLevelPreview1 = GameCore.GetTexture2D("level_preview_1", true);
            _textureLevelPreview2 = GameCore.GetTexture2D("level_preview_2", true);

            _atlasLevelPreview = GameCore.GetSpriteAtlas("level_preview", true);

            // The diode renderer comes from the allocator and loops the red_light animation.
            _spriteRendererTVRedDiode = GameCore.Allocator.GetSpriteRenderer(_atlasTVDiode);
            _spriteRendererTVRedDiode.ChangeAnim("red_light", 0.5f);

            _tvItemPartData = GameCore.GetPartData("tv_item", true);
            _tvAdvertPartData = GameCore.GetPartData("tv_item_ad", true);

            // Starts at the Y that Hide targets, with TargetPosition equal to Position, so the
            // panel stays put until Show changes the target.
            Position = new Vector2(375f, 1210);
            TargetPosition = Position;

            TvTransformation = new Transformation();
            TvTransformation.ParentTransformation = this;
            TvTransformation.Position.X = -34;
            TvTransformation.Position.Y = 20;

            // The noise sits at (100, 116) in panel space and hides itself automatically.
            // FadeSpeed sets its fade rate.
            _tvNoise = new TVNoise(_shopMenu, TVNoiseTypeEnum.Normal);
            _tvNoise.ParentTransformation = this;
            _tvNoise.Init();
            _tvNoise.Position = new Vector2(100, 116);
            _tvNoise.IsAutoHiding = true;
            _tvNoise.FadeSpeed = 1500;


            // Every button is parented to the panel, so its Position is panel-relative. Click
            // handlers are wired only once, here.
            _buttonBuy = new Button(_shopMenu, ShopButtonType.Normal);
            _buttonBuy.ParentTransformation = this;
            _buttonBuy.HasPressEffectEnabled = true;
            _buttonBuy.OnClick += DoOnButtonBuyClick;

            _buttonSell = new Button(_shopMenu, ShopButtonType.Normal);
            _buttonSell.ParentTransformation = this;
            _buttonSell.OnClick += DoOnButtonSellClick;

            _buttonUpgrade = new Button(_shopMenu, ShopButtonType.Price);
            _buttonUpgrade.ParentTransformation = this;
            _buttonUpgrade.HasPressEffectEnabled = true;
            _buttonUpgrade.OnClick += DoOnButtonUpgradeClick;

            _buttonDowngrade = new Button(_shopMenu, ShopButtonType.Price);
            _buttonDowngrade.ParentTransformation = this;
            _buttonDowngrade.HasPressEffectEnabled = true;
            _buttonDowngrade.OnClick += DoOnButtonDowngradeClick;

            _buttonStartLevel = new Button(_shopMenu, ShopButtonType.Normal);
            _buttonStartLevel.ParentTransformation = this;
            _buttonStartLevel.OnClick += DoOnButtonStartLevelClick;

            _buttonAction = new Button(_shopMenu, ShopButtonType.Normal);
            _buttonAction.ParentTransformation = this;
            _buttonAction.HasPressEffectEnabled = true;
            _buttonAction.OnClick += DoOnButtonActionClick;

            // Vector2 is a struct, so each copied Position can be adjusted without moving the
            // button it was copied from. Result: buy, sell and start-level at (1072, 268),
            // downgrade and action at X 882, upgrade at X 692.
            _buttonBuy.Position = new Vector2(1072, 268);
            _buttonSell.Position = _buttonBuy.Position;
            _buttonDowngrade.Position = _buttonBuy.Position;
            _buttonDowngrade.Position.X -= BUTTON_WIDTH;

            _buttonUpgrade.Position = _buttonDowngrade.Position;
            _buttonUpgrade.Position.X -= BUTTON_WIDTH;

            _buttonStartLevel.Position = _buttonBuy.Position;

            _buttonAction.Position = _buttonDowngrade.Position;
        }


        /// <summary>
        /// Loads the fixed captions. The action button's caption depends on the item and is set
        /// each frame in UpdateButtons instead.
        /// </summary>
        public void SetTexts()
        {
            _buttonBuy.Caption = TextBundle.GetText("button_buy");
            _buttonSell.Caption = TextBundle.GetText("button_sell");
            _buttonUpgrade.Caption = TextBundle.GetText("button_upgrade");
            _buttonDowngrade.Caption = TextBundle.GetText("button_downgrade");
            _buttonStartLevel.Caption = TextBundle.GetText("button_start_level");
        }

        /// <summary>
        /// Selects the first visible button in the order buy, sell, start-level and, if one was
        /// found, moves shop focus to this panel. Returns false and leaves focus alone when none of
        /// the three is visible.
        /// </summary>
        public bool SelectDefaultButton()
        {
            bool isButtonSelected = false;

            if (_buttonBuy.IsVisible)
            {
                _buttonBuy.Select(true);
                isButtonSelected = true;
            }
            else if (_buttonSell.IsVisible)
            {
                _buttonSell.Select(true);
                isButtonSelected = true;
            }
            else if (_buttonStartLevel.IsVisible)
            {
                _buttonStartLevel.Select(true);
                isButtonSelected = true;
            }

            if (isButtonSelected)
                _shopMenu.ChangeFocus(this);

            return isButtonSelected;
        }

        /// <summary>
        /// True when any of the six buttons is selected. Update uses it to claim focus, and
        /// ParseInput uses it to enable the directional keys.
        /// </summary>
        public bool IsAnyButtonSelected
        {
            get
            {
                return IsStartButtonSelected || _buttonBuy.IsSelected || _buttonSell.IsSelected ||
                        _buttonUpgrade.IsSelected || _buttonDowngrade.IsSelected || _buttonAction.IsSelected;
            }
        }

        /// <summary>
        /// Clears selection on all six buttons. CancelCursorSelection, CancelSelection and
        /// directional moves out of the panel rely on this.
        /// </summary>
        public void UnselectAllButtons()
        {
            _buttonStartLevel.Unselect();
            _buttonUpgrade.Unselect();
            _buttonDowngrade.Unselect();
            _buttonSell.Unselect();
            _buttonBuy.Unselect();
            _buttonAction.Unselect();
        }

        /// <summary>
        /// Setting true makes start-level the only selected button. Setting false unselects only
        /// start-level and leaves the others as they are.
        /// </summary>
        public bool IsStartButtonSelected
        {
            get
            {
                return _buttonStartLevel.IsSelected;
            }
            set
            {
                if (value)
                {
                    _buttonStartLevel.Select(true);
                    _buttonUpgrade.Unselect();
                    _buttonDowngrade.Unselect();
                    _buttonSell.Unselect();
                    _buttonBuy.Unselect();
                    _buttonAction.Unselect();
                }
                else
                {
                    _buttonStartLevel.Unselect();
                }
            }
        }

        /// <summary>
        /// Frame index within one preview texture, cycling every 15. DrawTV picks the first texture
        /// below 15 and the second from 15, so preview 17 is frame 2 of level_preview_2.
        /// </summary>
        public int GetPlanetPreviewFrame(int planetNumber)
        {         
            return planetNumber % 15; 
        }

        /// <summary>
        /// Buys only when the button is neither disabled nor denied and the selected item is still
        /// in the shop, placing it at the cargo's first empty index. A denied button also shows a
        /// red too-expensive message at the button, and every refusal plays the denied sound.
        /// </summary>
        public void DoOnButtonBuyClick(Button button)
        {
            if (!button.IsDisabled && !button.IsDenied)
            {
                if (_shopMenu.SelectedItem != null && _shopMenu.SelectedItem.Place == ItemPlaceEnum.InShop)
                    _shopMenu.PanelCargo.BuyItem(GameJnG.Cargo.GetFirstEmptyIndex(), _shopMenu.SelectedItem, false);
            }
            else
            {
                if (button.IsDenied)
                    _shopMenu.AddCursorMessage(TextBundle.GetText("cursor_text_too_expensive"), button.WorldPosition, Color.Red);

                GameCore.PlaySound("menu_denied");
            }
        }

        /// <summary>
        /// Sells the selected item without checking the button's state here.
        /// </summary>
        public void DoOnButtonSellClick(Button button)
        {
            _shopMenu.SellItem(_shopMenu.SelectedItem);
        }

        /// <summary>
        /// Denied means the next level costs more than the cash, and disabled means max level (see
        /// UpdateButtons). Each case gets its own cursor message before the denied sound.
        /// </summary>
        public void DoOnButtonUpgradeClick(Button button)
        {
            if (!button.IsDisabled && !button.IsDenied)
            {
                _shopMenu.UpgradeItem(_shopMenu.SelectedItem);
            }
            else
            {
                if (button.IsDenied)
                    _shopMenu.AddCursorMessage(TextBundle.GetText("cursor_text_too_expensive"), button.WorldPosition, Color.Red);
                else if (button.IsDisabled)
                    _shopMenu.AddCursorMessage(TextBundle.GetText("cursor_text_max_upgrade"), button.WorldPosition, Color.LightGray);

                GameCore.PlaySound("menu_denied");
            }
        }

        /// <summary>
        /// Only the disabled case, level 0, shows a message. This class never marks downgrade as
        /// denied.
        /// </summary>
        public void DoOnButtonDowngradeClick(Button button)
        {
            if (!button.IsDisabled && !button.IsDenied)
            {
                _shopMenu.DowngradeItem(_shopMenu.SelectedItem);
            }
            else
            {
                if (button.IsDisabled)
                    _shopMenu.AddCursorMessage(TextBundle.GetText("cursor_text_min_downgrade"), button.WorldPosition, Color.LightGray);

                GameCore.PlaySound("menu_denied");
            }
        }

        /// <summary>
        /// Starts the pending level if one is staged, else the committed one, so a click during the
        /// noise transition launches the level just chosen. With neither, only the denied sound
        /// plays.
        /// </summary>
        public void DoOnButtonStartLevelClick(Button button)
        {
            if (_switchToLevelData != null || _levelData != null)
            {
                _shopMenu.Hide(false, _switchToLevelData ?? _levelData);
            }
            else
            {
                GameCore.PlaySound("menu_denied");
            }
        }

        /// <summary>
        /// Do some action with given item (show, apply, get)
        /// </summary>
        /// <param name="item"></param>
        public void DoItemAction(HeroItem item)
        {
            // Items whose shop action is disabled are ignored outright.
            if (item.IsShopActionDisabled)
                return;

            switch (item.Data.ShopAction)
            {
                case ItemShopActionEnum.ViewObject:
                    _shopMenu.ItemView.Show(item);
                    break;

                // Applies only to loadout items that actually carry a loadout; otherwise nothing
                // happens.
                case ItemShopActionEnum.ApplyLoadout:
                    if (item.Data.ItemType == ItemTypeEnum.Loadout && item.Loadout != null)
                        _shopMenu.ApplyLoadoutItem(item);
                    break;

                case ItemShopActionEnum.ShowAtarix:
                    _shopMenu.Atarix.ShowToMainMenu();
                    break;

                case ItemShopActionEnum.Hack:
                    _shopMenu.Atarix.ShowToHackMenu();
                    break;

                // Drinking consumes the item. It sets the global drunken flag, starts the effect
                // on the hero preview, removes the item from cargo and cancels the shop selection.
                case ItemShopActionEnum.DrinkBeer:
                    GameJnG.IsDrunkenEffectEnabled = true;
                    GameCore.PlaySound("hero_drunken_0");
                    FxEffect.StartDrunkenEffect(_shopMenu.HeroPreviewLevel);
                    GameJnG.Cargo.RemoveItem(item);
                    _shopMenu.CancelSelection();
                    break;

                // The selection is cancelled only when DoGetItem returns an object. A null result
                // leaves the TV as it was.
                case ItemShopActionEnum.GetItem:
                    if (item.DoGetItem() != null)
                    {
                        _shopMenu.CancelSelection();
                        GameCore.PlaySound("menu_item_tv_hide");
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs the TV item's shop action. Does nothing when the TV is empty.
        /// </summary>
        private void DoOnButtonActionClick(Button button)
        {
            if (TVItem != null)
            {
                DoItemAction(TVItem);
            }
        }

        private void DoOnButtonSaveLoadoutClick(Button button)
        {
        }

        /// <summary>
        /// Slides up to Y 740 and forgets any pending TV object and both medal indices. Zeroing
        /// _wheelTimer means wheel input waits until Update has decremented it below zero. Level
        /// data is left as it was.
        /// </summary>
        public override void Show(float showDelay)
        {
            base.Show(showDelay);
            TargetPosition.Y = 740;
            _switchToTVObject = null;
            _medalIndex = -1;
            _switchToMedalIndex = -1;
            _wheelTimer = 0;
        }

        /// <summary>
        /// Slides back to 1210 and drops the pending level, so DrawLevelInfo and the start button
        /// fall back to the committed level.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            TargetPosition.Y = 1210;
            _switchToLevelData = null;
        }

        /// <summary>
        /// Recomputes price, denied and disabled flags for the current TVItem, then the hint text
        /// and cursor for the selected button, then the controller symbols. Upgrade and downgrade
        /// are hidden up front and re-shown only for an upgradable owned item, so they vanish as
        /// soon as TVItem changes.
        /// </summary>
        private void UpdateButtons(float elapsedTime)
        {
            _buttonUpgrade.IsVisible = false;
            _buttonDowngrade.IsVisible = false;

            // Do not update buttons if bunny is in a popup menu
            if (_shopMenu.IsAnyPopupMenuVisible)
            {
                _buttonBuy.IsInputEnabled = false;
                _buttonDowngrade.IsInputEnabled = false;
                _buttonUpgrade.IsInputEnabled = false;
                _buttonSell.IsInputEnabled = false;
                _buttonStartLevel.IsInputEnabled = false;
                _buttonAction.IsInputEnabled = false;
            }
            else
            {
                // Input is toggled every frame, so the buttons respond again in the first frame
                // after the popup closes.
                _buttonBuy.IsInputEnabled = true;
                _buttonDowngrade.IsInputEnabled = true;
                _buttonUpgrade.IsInputEnabled = true;
                _buttonSell.IsInputEnabled = true;
                _buttonStartLevel.IsInputEnabled = true;
                _buttonAction.IsInputEnabled = true;
            }

            if (TVItem != null)
            {
                if (TVItem.Place == ItemPlaceEnum.InShop)
                {
                    // Buying is denied only when the price is strictly above the cash: price 500
                    // with cash 500 is allowed, while cash 499 denies.
                    if (TVItem.Price > GameJnG.Cash)
                        _buttonBuy.IsDenied = true;
                    else
                        _buttonBuy.IsDenied = false;

                    // Only the buy button gets a price and an update for shop items. Sell, upgrade
                    // and downgrade are handled in the owned-item branch.
                    _buttonBuy.PriceValue = TVItem.Price;
                    _buttonBuy.Update(elapsedTime);
                }
                else
                {
                    // ACTION BUTTON
                    if (TVItem.Data.ShopAction != ItemShopActionEnum.None && !TVItem.IsShopActionDisabled)
                    {
                        // The caption key comes from the item data, so one action button serves
                        // every shop action.
                        _buttonAction.Caption = TextBundle.GetText(TVItem.Data.ShopActionButtonLabel);
                        _buttonAction.Update(elapsedTime);

                        // TVItem is read again after the button update, so the upgrade and sell
                        // code below does not run on a null item.
                        if (TVItem == null)
                            return;
                    }

                    // UPGRADE OR DOWNGRADE BUTTON
                    if (TVItem.IsUpgradable)
                    {
                        _buttonDowngrade.IsVisible = true;
                        _buttonUpgrade.IsVisible = true;

                        // At max level, upgrade is disabled rather than denied and its PriceValue
                        // is -1. The click handler and hints use this to tell max level apart from
                        // too expensive.
                        if (TVItem.Level >= TVItem.Data.MaxLevel)
                        {
                            _buttonUpgrade.IsDisabled = true;
                            _buttonUpgrade.PriceValue = -1;
                            _buttonUpgrade.IsDenied = false;
                        }
                        else
                        {
                            // The shown price is for the next level: at level 2 the button shows
                            // GetUpgradePrice(3). Denial comes separately from
                            // IsUpgradeTooExpensive.
                            _buttonUpgrade.PriceValue = TVItem.GetUpgradePrice(TVItem.Level + 1);
                            _buttonUpgrade.IsDisabled = false;

                            if (TVItem.IsUpgradeTooExpensive)
                                _buttonUpgrade.IsDenied = true;
                            else
                                _buttonUpgrade.IsDenied = false;
                        }

                        _buttonUpgrade.Update(elapsedTime);

                        // Level 0 disables downgrade. Otherwise the button shows
                        // GetUpgradePrice(Level - 1), so level 3 shows the level-2 price.
                        if (TVItem.Level <= 0)
                        {
                            _buttonDowngrade.IsDisabled = true;
                            _buttonDowngrade.PriceValue = -1;
                        }
                        else
                        {
                            _buttonDowngrade.IsDisabled = false;
                            _buttonDowngrade.PriceValue = TVItem.GetUpgradePrice(TVItem.Level - 1);
                        }

                        _buttonDowngrade.Update(elapsedTime);
                    }

                    if (TVItem == null) 
                        return;

                    // ACTION BUTTON
                    if (TVItem.Data.ShopAction != ItemShopActionEnum.None && !TVItem.IsShopActionDisabled)
                        _buttonAction.IsVisible = true;
                    else
                        _buttonAction.IsVisible = false;

                    // SELL BUTTON
                    _buttonSell.PriceValue = TVItem.Price;
                    _buttonSell.Update(elapsedTime);
                }
            }

            // The start-level button exists only on the mission screen.
            if (_shopMenu.CurrentScreen == ShopScreenEnum.Mission)
            {
                _buttonStartLevel.IsVisible = true;
                _buttonStartLevel.Update(elapsedTime);
            }
            else
            {
                _buttonStartLevel.IsVisible = false;
            }

            // The chain checks buy, sell, action, upgrade, downgrade and start-level in turn, and
            // only the first selected button sets the hint and cursor.
            if (_buttonBuy.IsSelected)
            {
                if (_buttonBuy.IsDenied)
                {
                    _shopMenu.CursorType = CursorTypeEnum.TooExpensive;
                    _shopMenu.SetHintText("hint_too_expensive", TVItem);
                }
                else
                {
                    _shopMenu.CursorType = CursorTypeEnum.Buy;
                    _shopMenu.SetHintText("hint_buy", TVItem);
                }
            }
            else if (_buttonSell.IsSelected)
            {
                _shopMenu.CursorType = CursorTypeEnum.Buy;
                _shopMenu.SetHintText("hint_sell", TVItem);
            }
            else if (_buttonAction.IsSelected)
            {
                if (TVItem != null && TVItem.Data.ShopActionButtonHint != null)
                    _shopMenu.SetHintText(TVItem.Data.ShopActionButtonHint, TVItem);
            }
            else if (_buttonUpgrade.IsSelected)
            {
                if (_buttonUpgrade.IsDenied)
                {
                    _shopMenu.CursorType = CursorTypeEnum.TooExpensive;
                    _shopMenu.SetHintText("hint_too_expensive_upgrade", TVItem);
                }
                else if (_buttonUpgrade.IsDisabled)
                {
                    // The max-level and level-0 hints take no item argument.
                    _shopMenu.SetHintText("hint_no_upgrade");
                }
                else
                {
                    _shopMenu.SetHintText("hint_upgrade", TVItem);
                }
            }
            else if (_buttonDowngrade.IsSelected)
            {
                if (_buttonDowngrade.IsDisabled)
                {
                    _shopMenu.SetHintText("hint_no_downgrade");
                }
                else
                {
                    _shopMenu.SetHintText("hint_downgrade", TVItem);
                }
            }
            else if (_buttonStartLevel.IsSelected)
            {
                _shopMenu.SetHintText("hint_play_level");
            }

            // On a gamepad, face-button symbols are shown on the three buttons that ParseInput
            // drives with ButtonY and ButtonX. Other controllers clear all the symbols.
            if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.GamePad)
            {
                _buttonUpgrade.CaptionSymbol = TextBundle.GetText("button_upgrade_symbol");
                _buttonDowngrade.CaptionSymbol = TextBundle.GetText("button_downgrade_symbol");
                _buttonAction.CaptionSymbol = TextBundle.GetText("button_action_symbol");
            }
            else
            {
                _buttonBuy.CaptionSymbol = null;
                _buttonSell.CaptionSymbol = null;
                _buttonUpgrade.CaptionSymbol = null;
                _buttonDowngrade.CaptionSymbol = null;
                _buttonAction.CaptionSymbol = null;
            }
        }

        /// <summary>
        /// Each diode alpha moves toward its target at its own speed per second (red 1, green 2,
        /// blue 1.5). When ChangeValueToTarget returns true, a new random target between 0.1 and 1
        /// is drawn, so the lights flicker independently. At 60 fps the green alpha moves about
        /// 0.033 per frame.
        /// </summary>
        private void UpdateTVDiode(float elapsedTime)
        {
            if (Utils.ChangeValueToTarget(ref _tvDiodeAlphaRed, _tvTargetDiodeAlphaRed, 1f * elapsedTime))
                _tvTargetDiodeAlphaRed = Utils.GetRandom(0.1f, 1f);
            if (Utils.ChangeValueToTarget(ref _tvDiodeAlphaGreen, _tvTargetDiodeAlphaGreen, 2f * elapsedTime))
                _tvTargetDiodeAlphaGreen = Utils.GetRandom(0.1f, 1f);
            if (Utils.ChangeValueToTarget(ref _tvDiodeAlphaBlue, _tvTargetDiodeAlphaBlue, 1.5f * elapsedTime))
                _tvTargetDiodeAlphaBlue = Utils.GetRandom(0.1f, 1f);

            _spriteRendererTVRedDiode.Update(elapsedTime);
        }

        /// <summary>
        /// Adds button unselection to the base cancel.
        /// </summary>
        public override void CancelCursorSelection()
        {
            base.CancelCursorSelection();
            UnselectAllButtons();
        }

        /// <summary>
        /// Handles face buttons, mouse-wheel upgrades of hero-slot items, and directional moves
        /// between buttons or out of the panel. The face-button and wheel parts do nothing while
        /// GameJnG.Mia is set.
        /// </summary>
        void ParseInput()
        {
            if (_buttonUpgrade.IsVisible && _shopMenu.KeyPressed(ShopMenuKeys.ButtonY) && !GameJnG.Mia)
            {
                _buttonUpgrade.Click();
            }
            else if (_buttonDowngrade.IsVisible && _shopMenu.KeyPressed(ShopMenuKeys.ButtonX) && !GameJnG.Mia)
            {
                _buttonDowngrade.Click();
            }
            else if (_buttonAction.IsVisible && _shopMenu.KeyPressed(ShopMenuKeys.ButtonX) && !GameJnG.Mia)
            {
                _buttonAction.Click();
            }


            HeroItem cursorItem = _shopMenu.CursorItem;

            // Wheel steps apply to the cursor item in a hero slot and are throttled by
            // _wheelTimer. After a step sets 0.1, with 0.016 s frames the timer reaches -0.012 on
            // the seventh frame, and the next step is accepted then.
            if (cursorItem != null && _shopMenu.CursorItem.Place == ItemPlaceEnum.InHeroSlot &&
                _wheelTimer < 0 && !GameJnG.Mia)
            {
                if (GameInput.GetMouseWheelDelta() > 0)
                {
                    _wheelTimer = 0.1f;

                    // Wheel up upgrades only below max level and when the next level's price is at
                    // most the cash. Otherwise a message appears at the hero's slot centre rather
                    // than at a button.
                    if (cursorItem.IsUpgradable && cursorItem.Level < cursorItem.Data.MaxLevel)
                    {
                        if (cursorItem.GetUpgradePrice(cursorItem.Level + 1) <= GameJnG.Cash)
                        {
                            _shopMenu.UpgradeItem(cursorItem);
                        }
                        else
                        {
                            _shopMenu.AddCursorMessage(TextBundle.GetText("cursor_text_too_expensive"), _shopMenu.BigShipSlotSet.GetSlotCenterPosition(cursorItem.MySlot.SlotType), Color.Red);
                            GameCore.PlaySound("menu_denied");
                        }
                    }
                    else
                    {
                        _shopMenu.AddCursorMessage(TextBundle.GetText("cursor_text_max_upgrade"), _shopMenu.BigShipSlotSet.GetSlotCenterPosition(cursorItem.MySlot.SlotType), Color.LightGray);
                        GameCore.PlaySound("menu_denied");
                    }
                }
                else if (GameInput.GetMouseWheelDelta() < 0)
                {
                    _wheelTimer = 0.1f;

                    // Wheel down downgrades any upgradable item above level 0. At level 0, or for
                    // a non-upgradable item, it shows the min-downgrade message at the slot.
                    if (cursorItem.IsUpgradable && cursorItem.Level > 0)
                    {
                        _shopMenu.DowngradeItem(cursorItem);
                    }
                    else
                    {
                        _shopMenu.AddCursorMessage(TextBundle.GetText("cursor_text_min_downgrade"), _shopMenu.BigShipSlotSet.GetSlotCenterPosition(cursorItem.MySlot.SlotType), Color.LightGray);
                        GameCore.PlaySound("menu_denied");
                    }
                }
            }


            // Directional keys act only while one of this panel's buttons is selected.
            if (IsAnyButtonSelected)
            {
                // SELECT ANY CURSOR ITEM
                if (_shopMenu.KeyPressed(ShopMenuKeys.MoveLeftWithControl)) 
                {
                    switch (_shopMenu.CurrentScreen)
                    {
                        case ShopScreenEnum.Shop:
                            _shopMenu.PanelCargo.SetCursorSlotByY(_buttonBuy.WorldPosition.Y - 36, 2);
                            _shopMenu.PanelCargo.ScrollToSlot(_shopMenu.PanelCargo.CursorSlotIndex);
                            break;

                        default:
                            _shopMenu.PanelHeroStats.SelectFaceTV();
                            break;
                    }
                }
                // SELECT ANY SHIP PART
                else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveRightWithControl)) 
                {
                    switch (_shopMenu.CurrentScreen)
                    {
                        case ShopScreenEnum.Shop:
                            _shopMenu.PanelShop.SetCursorSlotByY(_buttonBuy.WorldPosition.Y - 20);
                            break;

                        default:
                            _shopMenu.PanelShipParams.SelectSliderByY(_buttonBuy.WorldPosition.Y - 20);
                            break;
                    }
                }
                else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveLeft))
                {
                    if (_shopMenu.CurrentScreen != ShopScreenEnum.Mission)
                    {
                        if (_buttonSell.IsSelected && _buttonDowngrade.IsVisible)
                        {
                            _buttonSell.Unselect();
                            _buttonDowngrade.Select(true);
                        }
                        else if (_buttonSell.IsSelected && _buttonAction.IsVisible)
                        {
                            _buttonSell.Unselect();
                            _buttonAction.Select(true);
                        }
                        else if (_buttonDowngrade.IsSelected && _buttonUpgrade.IsVisible)
                        {
                            _buttonDowngrade.Unselect();
                            _buttonUpgrade.Select(true);
                        }
                        else
                        {
                            UnselectAllButtons();
                            _shopMenu.BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.bottom_gun);
                        }
                    }
                }
                else if (IsAnyButtonSelected && _shopMenu.KeyPressed(ShopMenuKeys.MoveRight)) 
                {
                    if (_buttonSell.IsSelected || _buttonBuy.IsSelected)
                    {
                        UnselectAllButtons();

                        switch (_shopMenu.CurrentScreen)
                        {
                            case ShopScreenEnum.Shop:
                                _shopMenu.PanelShop.SetCursorSlotByY(_buttonSell.WorldPosition.Y - 60);
                                break;
                            case ShopScreenEnum.HeroProfile:
                                _shopMenu.PanelShipParams.SelectSlider(7);
                                break;
                        }
                    }
                    else if (_buttonAction.IsSelected && _buttonSell.IsVisible)
                    {
                        _buttonAction.Unselect();
                        _buttonSell.Select(true);
                    }
                    else if (_buttonDowngrade.IsSelected && _buttonSell.IsVisible)
                    {
                        _buttonDowngrade.Unselect();
                        _buttonSell.Select(true);
                    }
                    else if (_buttonUpgrade.IsSelected && _buttonDowngrade.IsVisible)
                    {
                        _buttonUpgrade.Unselect();
                        _buttonDowngrade.Select(true);
                    }
                }
                else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveUp))
                {
                    // Up leaves for the first equipment slot, except on the mission screen, where
                    // it re-selects the mission's current level.
                    if (_shopMenu.CurrentScreen != ShopScreenEnum.Mission)
                    {
                        CancelCursorSelection();
                        _shopMenu.BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.equipment_1);
                    }
                    else
                    {
                        _shopMenu.ScreenMission.SetMouseSelectedLevelData(_shopMenu.ScreenMission.CurrentLevelData);
                    }
                }
                else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveDown))
                {
                    // Down passes the selected button's X, less 150, to choose the top-panel
                    // button beneath it.
                    Button buttonSelected = GetSelectedButton();

                    if (buttonSelected != null)
                    {
                        CancelCursorSelection();


                        _shopMenu.PanelTopButtons.SelectButtonByX(buttonSelected.WorldPosition.X - 150);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first selected button in the order action, buy, sell, upgrade, downgrade,
        /// start-level, or null when none is selected.
        /// </summary>
        public Button GetSelectedButton()
        {
            if (_buttonAction.IsSelected) return _buttonAction;
            if (_buttonBuy.IsSelected) return _buttonBuy;
            if (_buttonSell.IsSelected) return _buttonSell;
            if (_buttonUpgrade.IsSelected) return _buttonUpgrade;
            if (_buttonDowngrade.IsSelected) return _buttonDowngrade;
            if (_buttonStartLevel.IsSelected) return _buttonStartLevel;
            return null;
        }

        /// <summary>
        /// Per-frame order: base update, focus, transform refresh, wheel timer, input, buttons,
        /// noise, switch commit, diodes. The switch is committed after the noise update so that it
        /// sees the current IsHiding state.
        /// </summary>
        public override void Update(float elapsedTime)
        {
            if (State == ShopMenuState.Hidden)
                return;

            base.Update(elapsedTime);

            if (IsAnyButtonSelected)
            {
                // A selected button claims shop focus every frame.
                _shopMenu.ChangeFocus(this);
            }

            // Refreshed each frame so objects parented to TvTransformation follow the panel's
            // current, possibly sliding, position.
            TvTransformation.ResetPrecalculations();

            _wheelTimer -= elapsedTime;

            if (!_shopMenu.IsAnyPopupMenuVisible)
            {
                ParseInput();
            }



            // Do not update buttons on MIA screen as bunny is fully stunned.
            if (_shopMenu.CurrentScreen != ShopScreenEnum.Mia)
            {
                UpdateButtons(elapsedTime);
            }

            _tvNoise.Update(elapsedTime);

            // The staged switch is committed while the static covers the TV. Item mode installs
            // the object and clears the medals. Medal mode installs the medal object and clears
            // TVItem. LevelData mode only commits the level, because DrawTV draws the preview
            // instead of the layer while _levelData is set.
            if (_tvNoise.IsHiding)
            {
                switch (_switchingMode)
                {
                    case PanelInfoSwitchingModeEnum.Item:
                        SetTVObject(_switchToTVObject);
                        _medalIndex = -1;
                        _switchToMedalIndex = -1;
                        break;

                    case PanelInfoSwitchingModeEnum.Medal:
                        _medalIndex = _switchToMedalIndex;
                        SetTVObject(_switchToTVObject);
                        TVItem = null;
                        break;

                    case PanelInfoSwitchingModeEnum.LevelData:
                        _levelData = _switchToLevelData;
                        _medalIndex = -1;
                        _switchToMedalIndex = -1;
                        break;
                }

                // Reset so a later IsHiding does not repeat the commit.
                _switchingMode = PanelInfoSwitchingModeEnum.None;
            }

            UpdateTVDiode(elapsedTime);
        }

        /// <summary>
        /// Builds the TV object for an item. It uses a dedicated part if the item names one,
        /// otherwise the generic frame textured with the item picture. The result is wrapped in the
        /// advert rig when the item is in the shop, and null is returned for a null item.
        /// </summary>
        private GameObject GetItemTVObject(HeroItem item)
        {
            GameObject obj = null;

            if (item != null)
            {
                string tvObjectId = item.GetTVObjectId();

                if (tvObjectId != null)
                {
                    PartData data = GameCore.GetPartData(tvObjectId, true);
                    obj = GameObject.CreateByPartDataSimple(data);
                }
                else
                {
                    // LOAD FROM TEXTURE
                    Texture2D texture = null;

                    obj = GameObject.CreateByPartDataSimple(_tvItemPartData);

                    // OBRAZEK S POPISEM
                    string tvTextureFileName;

                    // Shop items that flag an extra advert picture load the _ad variant of their
                    // picture file.
                    if (item.Place == ItemPlaceEnum.InShop && item.Data.TvAdvertExtraPicture)
                        tvTextureFileName = String.Format("ui/item/{0}_ad.png", item.Data.Id);
                    else
                        tvTextureFileName = String.Format("ui/item/{0}.png", item.Data.Id);

                    texture = GameCore.TextureCache.Load(tvTextureFileName);
                    obj.SpriteRenderer.CachedTextureFileName = tvTextureFileName;

                    // A missing picture is logged and replaced by the frame atlas's own texture,
                    // so the object still has a texture.
                    if (texture == null)
                    {
                        GameCore.LogErr("Unable to load tv advert texture for item '{0}'", item.Data.Id);
                        texture = obj.SpriteRenderer.Atlas.Texture;
                    }

                    obj.SetTexture(texture);

                    // Z TOHO VYPOCITAT, JAKE FRAME BUDE NASTAVENY NA TEXTURE
                    if (texture != null)
                    {
                        // The picture is treated as a grid of frames the size of atlas frame 0,
                        // one per level, with the level clamped to the last frame. A 512×256
                        // picture with 128×128 frames has 4×2−1 = 7 as its last index, so level 9
                        // shows frame 7 and level 3 shows frame 3.
                        int endFrameIndex;
                        Rectangle r = obj.SpriteRenderer.Atlas.GetFrameRectangle(0);
                        endFrameIndex = (texture.Width / r.Width) * (texture.Height / r.Height) - 1;

                        obj.Frame = MathHelper.Min(endFrameIndex, item.Level);
                    }
                }


                // Shop items are attached to the advert's item bone and rotated by the negative of
                // the bone's world rotation, which cancels its tilt. The advert becomes the
                // returned object even when the bone is missing, in which case the item is left
                // unattached.
                if (item.Place == ItemPlaceEnum.InShop)
                {
                    GameObject tvAdvert = GameObject.CreateByPartDataSimple(_tvAdvertPartData);

                    GameObject boneItem = tvAdvert.GetChildByIdDeep("item");
                    if (obj != null)
                    {
                        if (boneItem != null)
                        {
                            boneItem.AddChildRelative(obj);
                            obj.Rotation = -boneItem.WorldRotation;
                        }
                        else
                        {
                            GameCore.LogErr("Unable to find bone 'item' in object '{0}'", item.Data.Id);
                        }

                        obj = tvAdvert;

                        // PROHODIT ANIMACI
                        obj.SetSpineAnimation(0, item.Data.TvAdvertAnimId, true);

                        // The foreground child, if present, plays its own animation id from the
                        // item data.
                        GameObject tvAdvertForeground = obj.GetChildByIdDeep("foreground");

                        if (tvAdvertForeground != null)
                            tvAdvertForeground.SetSpineAnimation(0, item.Data.TvAdvertAnimIdForeground, true);
                    }
                }
            }

            return obj;
        }

        /// <summary>
        /// Always returns the generic frame. A non-negative index loads medal_N.png, falling back
        /// to the atlas texture on failure, while a negative index passes null to SetTexture.
        /// </summary>
        private GameObject GetMedalTVObject(int medaIndex)
        {
            GameObject obj = null;

            Texture2D texture = null;

            obj = GameObject.CreateByPartDataSimple(_tvItemPartData);

            if (medaIndex >= 0)
            {
                string tvTextureFileName = String.Format("ui/item/medal/medal_{0}.png", medaIndex);

                texture = GameCore.TextureCache.Load(tvTextureFileName);
                obj.SpriteRenderer.CachedTextureFileName = tvTextureFileName;

                if (texture == null)
                {
                    GameCore.LogErr("Unable to load tv texture for medal '{0}'", medaIndex);
                    texture = obj.SpriteRenderer.Atlas.Texture;
                }
            }


            obj.SetTexture(texture);

            return obj;
        }

        /// <summary>
        /// TVItem changes immediately, but the picture waits for the noise. Calling again with the
        /// same item starts no switch. In both cases the level preview is dropped and the action
        /// button's press effect is cancelled.
        /// </summary>
        public void SetTVItem(HeroItem item)
        {
            if (item != TVItem)
            {
                TVItem = item;

                _switchToTVObject = GetItemTVObject(item);
                _switchingMode = PanelInfoSwitchingModeEnum.Item;
                _tvNoise.Show();

                if (item != null)
                    GameCore.PlaySound("menu_item_tv_show");
            }

            _levelData = null;
            _buttonAction.CancelPressEffect();
        }

        /// <summary>
        /// Destroys and clears everything on the TV layer and leaves GUILevel's current layer set
        /// to LayerTV. DrawTV switches it back to LayerShop after drawing. A non-null object is
        /// centred at TV_CENTER under TvTransformation.
        /// </summary>
        public void SetTVObject(GameObject go)
        {
            _shopMenu.LayerTV.DestroyAll();
            _shopMenu.LayerTV.Clear();
            _shopMenu.GUILevel.SetCurrentLayer(_shopMenu.LayerTV);

            if (go != null)
            {
                _shopMenu.GUILevel.CurrentLayer.AddGameObject(go);
                go.SetPosition(TV_CENTER);
                go.ParentTransformation = TvTransformation;
            }
        }


        /// <summary>
        /// Stages a level only if it differs from both the committed and the pending level, so
        /// repeated calls do not restart the noise. Null is accepted and stages an empty preview.
        /// The sound plays only for a real level while the mission screen is visible.
        /// </summary>
        public void SetPreviewLevel(LevelData levelData)
        {
            if (levelData != _levelData && levelData != _switchToLevelData)
            {
                _switchingMode = PanelInfoSwitchingModeEnum.LevelData;
                _switchToLevelData = levelData;

                if (levelData != null && _shopMenu.ScreenMission.State == ShopMenuState.Visible)
                    GameCore.PlaySound("menu_item_tv_show");

                _tvNoise.Show();
            }
        }

        /// <summary>
        /// Stages a medal only if it differs from both the committed and the pending index. The
        /// medal object is built immediately and installed on commit, and -1 stages a blank frame
        /// without sound.
        /// </summary>
        public void SetPreviewMedal(int medalIndex)
        {
            if (medalIndex != _medalIndex && medalIndex != _switchToMedalIndex)
            {
                _switchingMode = PanelInfoSwitchingModeEnum.Medal;
                _switchToMedalIndex = medalIndex;

                _switchToTVObject = GetMedalTVObject(medalIndex);
                if (medalIndex >= 0)
                    GameCore.PlaySound("menu_item_tv_show");

                _tvNoise.Show();
            }

            // A real medal clears both the committed and the pending level even when no new switch
            // starts, so the TV stops drawing a level preview at once.
            if (medalIndex >= 0)
            {
                _levelData = null;
                _switchToLevelData = null;
            }
        }

        /// <summary>
        /// Cancel item selection
        /// </summary>
        public void CancelSelection()
        {
            // Clearing the TV item also clears the level preview via SetTVItem, and all buttons
            // are unselected.
            SetTVItem(null);
            UnselectAllButtons();
        }

        /// <summary>
        /// Ends the light sprite batch, clips to the screen with a scissor rectangle and fills it
        /// black. It then draws the level preview, the TV layer or a no-data text, then the level
        /// badge, noise, frame and diodes. It leaves a sprite batch open for Draw to end.
        /// </summary>
        public void DrawTV()
        {
            Transformation transStencilMask;
            // The rectangle starts at the virtual 1920×1080 screen centred in the viewport, is
            // shifted by the TV's world position scaled to pixels, and is sized to 265×200 virtual
            // units. With a 1280×720 viewport and a ratio of 0.5, the origin is (160, 90), so a TV
            // at (341, 760) gives a rectangle at (330, 470) sized 132×100.
            Vector2 virt = new Vector2(1920, 1080) * GameCore.VirtualAspectRatio;
            Rectangle rectStencilMask = new Rectangle((int)(GameCore.GraphicsDeviceStatic.Viewport.Width / 2 - virt.X / 2),
                                                      (int)(GameCore.GraphicsDeviceStatic.Viewport.Height / 2 - virt.Y / 2),
                                                      (int)virt.X + 2, (int)virt.Y + 2);
            rectStencilMask.X += (int)(TvTransformation.WorldPosition.X * GameCore.VirtualAspectRatio.X);
            rectStencilMask.Y += (int)(TvTransformation.WorldPosition.Y * GameCore.VirtualAspectRatio.Y);
            rectStencilMask.Width = (int)(265 * GameCore.VirtualAspectRatio.X);
            rectStencilMask.Height = (int)(200 * GameCore.VirtualAspectRatio.Y);

            //scissor blok ktory robi problem
            if (rectStencilMask.Bottom > GameCore.ScissorRectangle.Bottom)
            {
                // Trims the rectangle so its bottom stays within GameCore.ScissorRectangle. A top
                // of 470 with a scissor bottom of 500 gives height 30, and a top past the bottom
                // gives 0.
                rectStencilMask.Height = GameCore.ScissorRectangle.Bottom - rectStencilMask.Y;
                if (rectStencilMask.Height <= 0)
                    rectStencilMask.Height = 0;
            }

            // The sprite batch is ended so the black fill from the triangle batch is drawn before
            // any sprites resume.
            _shopMenu.SpriteBatchEnd(true);

            GameCore.GraphicsDeviceStatic.ScissorRectangle = rectStencilMask;

            GameCore.TriangleBatch.Begin(BlendState.AlphaBlend, Matrix.Identity);
            GameCore.TriangleBatch.DrawRect(rectStencilMask, Color.Black);
            GameCore.TriangleBatch.End();


            // NEJDRIV PREVIEW UROVNE
            if (_levelData != null)
            {
                _shopMenu.SpriteBatchBegin(true);

                // Previews 0 to 14 live in the first texture and 15 onwards in the second, and
                // GetPlanetPreviewFrame picks the frame within it.
                if (_levelData.PreviewNumber < 15)
                    _atlasLevelPreview.Texture = _textureLevelPreview1;
                else
                    _atlasLevelPreview.Texture = _textureLevelPreview2;

                transStencilMask = Transformation.CreateByPosition(TV_CENTER);
                transStencilMask.ParentTransformation = TvTransformation;
                _atlasLevelPreview.DrawFrame(_shopMenu.SpriteBatchLight, GetPlanetPreviewFrame(_levelData.PreviewNumber), Color.White, transStencilMask.WorldTransformation);
            }
            // POTOM PREVIEW ITEMU A MEDAILI
            else
            {
                // The TV layer is drawn only when an item or a medal is committed. The layer is
                // made current for drawing, then the shop layer is restored.
                if (TVItem != null || _medalIndex >= 0)
                {
                    _shopMenu.GUILevel.SetCurrentLayer(_shopMenu.LayerTV);
                    _shopMenu.LayerTV.Draw();
                    GameCore.CurrentLevel.CurrentLayer = null;
                    _shopMenu.GUILevel.SetCurrentLayer(_shopMenu.LayerShop);

                    _shopMenu.SpriteBatchBegin(true);

                }
                else
                {
                    _shopMenu.SpriteBatchBegin(true);

                    _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, TextBundle.GetText("shop_tv_no_data"), TvTransformation.WorldPosition.X + 140, TvTransformation.WorldPosition.Y + 85, ShopMenu.FONT_SCALE_TV_SMALL, new Color(110, 110, 90, 200), TextAlign.Center);

                }

                // Owned upgradable items show their level as a level-atlas frame (frame index
                // equals level) at (240, 180) on the TV, with the label right-aligned to its left.
                if (TVItem != null && TVItem.IsUpgradable && TVItem.Place != ItemPlaceEnum.InShop)
                {
                    transStencilMask = new Transformation(TvTransformation.WorldTransformation);
                    transStencilMask.Position.X += 240;
                    transStencilMask.Position.Y += 180;
                    _atlasItemLevel.DrawFrame(_shopMenu.SpriteBatchLight, TVItem.Level, Color.White, transStencilMask);

                    _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight,
                        String.Format("{0}:", TextBundle.GetText("shop_item_level")),
                        transStencilMask.WorldPosition.X - 12, transStencilMask.WorldPosition.Y - 19, new Vector2(0.5f), Color.White, TextAlign.Right);
                }
            }

            // TV NOISE
            _tvNoise.Draw();



            // RAM + DIODES
            _shopMenu.AtlasTV.DrawFrame(_shopMenu.SpriteBatchLight, 0, Color.White, TvTransformation.WorldTransformation);

            // The red diode and its flare always draw at (281, 81). Green and blue sit 14 and 28
            // px below it and draw only with an item, with flare alphas at 0.3 and 0.5 of the
            // diode alpha.
            transStencilMask = new Transformation(TvTransformation.WorldTransformation);
            transStencilMask.Position.X += 281;
            transStencilMask.Position.Y += 81;

            _atlasTVDiode.DrawFrame(_shopMenu.SpriteBatchLight, 0, new Color(1f, 1f, 1f, _tvDiodeAlphaRed), transStencilMask);
            _atlasTVDiodeFlare.DrawFrame(_shopMenu.SpriteBatchLight, 0, new Color(1f, 0.2f, 0.2f, _tvDiodeAlphaRed * 0.5f), transStencilMask, BlendModeEnum.Additive);

            // ZELENA DIODKA JE AKTIVNA LEN AK JE ITEM, INAK JE TMAVA

            if (TVItem != null)
            {
                transStencilMask.Position.Y += 14;
                _atlasTVDiode.DrawFrame(_shopMenu.SpriteBatchLight, 1, new Color(1f, 1f, 1f, _tvDiodeAlphaGreen), transStencilMask);
                _atlasTVDiodeFlare.DrawFrame(_shopMenu.SpriteBatchLight, 1, new Color(0.2f, 1f, 0.2f, _tvDiodeAlphaGreen * 0.3f), transStencilMask, BlendModeEnum.Additive);


                transStencilMask.Position.Y += 14;
                _atlasTVDiode.DrawFrame(_shopMenu.SpriteBatchLight, 2, new Color(1f, 1f, 1f, _tvDiodeAlphaBlue), transStencilMask);
                _atlasTVDiodeFlare.DrawFrame(_shopMenu.SpriteBatchLight, 2, new Color(0.2f, 0.2f, 1f, _tvDiodeAlphaBlue * 0.5f), transStencilMask, BlendModeEnum.Additive);


                // The animated red diode sits under the screen at (132, 205).
                transStencilMask = new Transformation(TvTransformation.WorldTransformation);
                transStencilMask.Position.X += 132;
                transStencilMask.Position.Y += 205;
                _spriteRendererTVRedDiode.Draw(transStencilMask, _shopMenu.SpriteBatchLight);
            }
        }

        public void DrawLevelInfo()
        {
            // The pending level comes first, so the briefing text switches at once while the
            // picture waits for the noise. The text key is level_desc_ followed by TextId, or by
            // Id when TextId is null.
            LevelData levelData = _switchToLevelData ?? _levelData;

            if (levelData != null)
            {
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight,
                    TextBundle.GetText("shop_mission_briefing_caption") + ":", Position.X + 272, Position.Y + 32,
                    ShopMenu.FONT_SCALE_ITEM_TYPE,
                    new Color(255, 255, 255), TextAlign.Left, 1000);


                _shopMenu.FontDefault.WrapWrite(_shopMenu.SpriteBatchLight,
                    TextBundle.GetText(String.Format("level_desc_{0}", levelData.TextId ?? levelData.Id)),
                     Position.X + 292, Position.Y + 68,
                     870, ShopMenu.FONT_SCALE_PARAMS, null, 1, LINE_HEIGHT);
            }
        }

        /// <summary>
        /// Draws the floating parameter box beside the item's slot: next to the cargo cursor, next
        /// to the shop cursor, or up and left of a hero slot. Y is then clamped to 50–410, so a
        /// cargo cursor at Y 80 gives 20, clamped to 50, and one at 520 gives 460, clamped to 410.
        /// With no hero cursor slot, it closes its batch and draws nothing.
        /// </summary>
        public void DrawParamBox(HeroItem item)
        {
            Transformation transStencilMask = new Transformation();
            _shopMenu.SpriteBatchBegin(true);

            switch (item.Place)
            {
                case ItemPlaceEnum.InCargo:
                    transStencilMask.Position = new Vector2(345, _shopMenu.PanelCargo.GetCursorSlotPosition().Y - 60);
                    break;
                case ItemPlaceEnum.InShop:
                    transStencilMask.Position = new Vector2(1260, _shopMenu.PanelShop.GetCursorSlotPosition().Y - 60);
                    break;
                case ItemPlaceEnum.InHeroSlot:
                    if (_shopMenu.BigShipSlotSet.CursorSlot != null)
                    {
                        transStencilMask.Position = _shopMenu.BigShipSlotSet.GetCursorSlotPosition() + new Vector2(-100, -350);

                    }
                    else
                    {
                        _shopMenu.SpriteBatchEnd(true);
                        return;
                    }
                    break;

                default:
                    transStencilMask.Position = new Vector2(1260, 50);
                    break;
            }

            if (transStencilMask.Position.Y < 50)
                transStencilMask.Position.Y = 50;
            else if (transStencilMask.Position.Y > 410)
                transStencilMask.Position.Y = 410;

            _atlasParamBox.DrawFrame(_shopMenu.SpriteBatchLight, 0, Color.White, transStencilMask);

            if (item != null)
            {
                DrawItemParams(item, transStencilMask.Position + new Vector2(0, 0));
            }

            // The small price TV sits at (147, 280) inside the box.
            Transformation trans = Transformation.CreateByPosition(147, 280);
            trans.ParentTransformation = transStencilMask;

            DrawSmallTV(item, trans);

            _shopMenu.SpriteBatchEnd(true);
        }


        /// <summary>
        /// Shows the item's price or, without an item, the committed level's name, and nothing when
        /// both are absent. The markup placed before the amount changes when a shop item costs more
        /// than the cash.
        /// </summary>
        private void DrawSmallTV(HeroItem item, Transformation trans)
        {
            _atlasPriceTV.DrawFrame(_shopMenu.SpriteBatchLight, 0, Color.White, trans.WorldTransformation);

            if (item != null)
            {
                string colorSymbol;

                if (item.Price > GameJnG.Cash && item.Place == ItemPlaceEnum.InShop)
                    colorSymbol = "\\9";
                else
                    colorSymbol = "\\1";

                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight,
                    String.Format("\0{0}: {1}✐ {2}", TextBundle.GetText("shop_label_price"), colorSymbol, Utils.FormatMoney(item.Price)),
                    trans.WorldPosition.X, trans.WorldPosition.Y - 13, ShopMenu.FONT_SCALE_PRICE_TV,
                    null,
                    TextAlign.Center);
            }
            else if (_levelData != null)
            {
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight,
                    String.Format("\\1{0}", TextBundle.GetText(String.Format("level_name_{0}", _levelData.TextId ?? _levelData.Id))),
                    trans.WorldPosition.X, trans.WorldPosition.Y - 13, ShopMenu.FONT_SCALE_PRICE_TV,
                    null,
                    TextAlign.Center);
            }
        }

        public void DrawHintBackground()
        {
            // Draws the background in its own batch at (-12, +280) from the panel.
            _shopMenu.SpriteBatchBegin(true);

            Transformation trans = new Transformation(this);
            trans.Position.X -= 12;
            trans.Position.Y += 280;

            _atlasBackground.DrawFrame(_shopMenu.SpriteBatchLight, 0, Color.White, trans.WorldTransformation);

            _shopMenu.SpriteBatchEnd(true);
        }

        /// <summary>
        /// Draw param value + up/down arrows
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="item"></param>
        /// <param name="paramName"></param>
        private float DrawItemParamValue(Vector2 pos, HeroItem item, string paramName)
        {
            string paramValue = _shopMenu.GetParamText(item, paramName);
            float value, min;

            // An item without this base parameter draws nothing and takes no height.
            if (!item.TryGetBaseParamSummary(paramName, out value, out min))
                return 0;

            int wrapCount = _shopMenu.FontDefault.WrapWrite(_shopMenu.SpriteBatchLight, paramValue, pos.X, pos.Y,
                       280, ShopMenu.FONT_SCALE_PARAMS, null, 1,
                       LINE_HEIGHT);


            // The comparison partner is the cursor item when this is the selected item, and the
            // selected item otherwise. Comparing an item with itself draws no arrow.
            int arrowIndex = -1;
            HeroItem compareItem = null;

            // Selected item
            if (item == _shopMenu.SelectedItem)
            {
                compareItem = _shopMenu.CursorItem;
            }
            // Cursor item
            else
            {
                compareItem = _shopMenu.SelectedItem;
            }

            float compareValue;

            if (compareItem != null && compareItem != item && compareItem.TryGetBaseParamSummary(paramName, out compareValue, out min))
            {
                // Arrow frame 0 marks this item as better: fire_rate 5 against 4 gives 0, unless
                // IsParamLessBetter reverses the sense. Equal values draw no arrow.
                if (value > compareValue)
                    arrowIndex = HeroItem.IsParamLessBetter(paramName) ? 1 : 0;
                else if (value < compareValue)
                    arrowIndex = HeroItem.IsParamLessBetter(paramName) ? 0 : 1;

                if (arrowIndex >= 0)
                {
                    Transformation trans = Transformation.CreateByPosition(pos + new Vector2(-16, 9));
                    _atlasParamArrow.DrawFrame(_shopMenu.SpriteBatchLight, arrowIndex, new Color(1, 1, 1, _shopMenu.ShowHidePercentage), trans);
                }
            }

            // Returns the height used, so two wrapped lines return 50, which callers add to their
            // Y.
            return wrapCount * LINE_HEIGHT;
        }

        #region DrawItemParams
        /// <summary>
        /// Writes the name, type and slot icon, then the optional quick info, type-specific stats,
        /// every data parameter and the duplicate warning, advancing pos.Y by each block's height.
        /// </summary>
        private void DrawItemParams(HeroItem item, Vector2 pos)
        {
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight,
                item.GetShopName(),
                pos.X - 2, pos.Y + 1, ShopMenu.FONT_SCALE_ITEM_NAME, null, TextAlign.Left);

            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight,
                "\\3" + TextBundle.GetText("item_type_" + item.Data.ItemType),
                pos.X - 2, pos.Y + 33,
                ShopMenu.FONT_SCALE_ITEM_TYPE,
                null,
                TextAlign.Left);


            // Picks the slot icon frame from the item type. It stays -1 when no type check
            // matches.
            int slotIndex = -1;
            if (item.IsTypeWeapon) slotIndex = 0;
            else if (item.IsTypeMissile) slotIndex = 2;
            else if (item.IsTypeBomb) slotIndex = 3;
            else if (item.IsTypeDevice) slotIndex = 4;
            else if (item.IsTypeEquipment) slotIndex = 5;
            else if (item.IsTypeGem) slotIndex = 6;

            _shopMenu.AtlasSlotTypeIcon.DrawFrame(_shopMenu.SpriteBatchLight, slotIndex, Color.White, Transformation.CreateByPosition(pos.X + 270, pos.Y + 23), BlendModeEnum.Default);

            pos.X += 20;
            pos.Y += 68;

            string desc = String.Format("quickinfo_{0}", item.Data.TextId);
            // The quick-info paragraph appears only if its text key exists, followed by one blank
            // line.
            if (TextBundle.KeyExists(desc))
            {
                pos.Y += LINE_HEIGHT * _shopMenu.FontDefault.WrapWrite(_shopMenu.SpriteBatchLight,
                    TextBundle.GetText(desc),
                    pos.X, pos.Y,
                    283,
                    ShopMenu.FONT_SCALE_PARAMS,
                    null,
                    1, LINE_HEIGHT);


                pos.Y += LINE_HEIGHT;
            }

            // WEAPON
            if (item.IsTypeWeapon)
            {

                // VYKRESLENIE POCTU PARALEL
                float streamCount, byValue;

                // Multi-stream weapons show the summary's second value beside the name area, 35 px
                // above the current line.
                if (item.TryGetBaseParamSummary("stream_count", out streamCount, out byValue))
                {
                    if (streamCount > 1)
                    {
                        _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, String.Format("\\0✦ \\1{0}", byValue), pos.X + 252, pos.Y - 35,
                                    ShopMenu.FONT_SCALE_PARAMS, null, TextAlign.Left);
                    }
                }


                // DPS je dolezitejsi, tak ukazuji, jinak je zbytocne
                if (item.Data.ItemType != ItemTypeEnum.Rammer)
                {
                    pos.Y += DrawItemParamValue(pos, item, "dps");

                    pos.Y += DrawItemParamValue(pos, item, "fire_rate");

                    pos.Y += DrawItemParamValue(pos, item, "heat_per_sec");
                }


                // GEM
                GemableItemBehavior behavior = item.GetBehaviorByType(typeof(GemableItemBehavior)) as GemableItemBehavior;
                // Burn and acid chances are listed only when the gem behaviour's final chance is
                // above zero.
                if (behavior != null)
                {
                    if (behavior.GetFinalChanceToBurn() > 0)
                    {
                        pos.Y += DrawItemParamValue(pos, item, "chance_to_burn");
                    }

                    if (behavior.GetFinalChanceToAcid() > 0)
                    {
                        pos.Y += DrawItemParamValue(pos, item, "chance_to_acid");
                    }
                }

            }

            // MISSILE
            else if (item.IsTypeMissile)
            {
                pos.Y += DrawItemParamValue(pos, item, "dps");

                pos.Y += DrawItemParamValue(pos, item, "fire_rate");
            }
            else if (item.Data.ItemType == ItemTypeEnum.Bomb)
            {
                pos.Y += DrawItemParamValue(pos, item, "bomb_damage");

                pos.Y += DrawItemParamValue(pos, item, "dps");

                pos.Y += DrawItemParamValue(pos, item, "batch_size");

                pos.Y += DrawItemParamValue(pos, item, "reload_delay");
            }

            #region DrawParams

            // Every parameter in the item data is listed after the type-specific ones, each taking
            // its wrapped height.
            foreach (KeyValuePair<string, HeroItemDataParam> p in item.Data.Params)
            {
                pos.Y += DrawItemParamValue(pos, item, p.Key);
            }

            #endregion

            // Warns when the item is blocked by an identical item.
            if (item.IsBlockedBySameItem)
            {

                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight,
                        String.Format("{0}", TextBundle.GetText("item_duplicity")), pos.X, pos.Y,
                        ShopMenu.FONT_SCALE_PARAMS,
                         null,
                        TextAlign.Left);
            }
        }
        #endregion

        #region DrawTVButtons
        /// <summary>
        /// Sets buy and sell visibility while drawing, and UpdateButtons, ParseInput and
        /// SelectDefaultButton read it in later frames. Upgradable owned items draw upgrade and
        /// downgrade, and other owned items draw the action button if it is visible.
        /// </summary>
        private void DrawItemButtons()
        {
            _buttonSell.IsVisible = false;
            _buttonBuy.IsVisible = false;

            if (TVItem != null)
            {
                if (TVItem.Place == ItemPlaceEnum.InShop)
                {
                    _buttonBuy.IsVisible = true;
                    _buttonBuy.Draw(null);
                }
                else
                {
                    _buttonSell.IsVisible = true;
                    _buttonSell.Draw(null);

                    if (TVItem.IsUpgradable)
                    {
                        _buttonUpgrade.Draw(null);
                        _buttonDowngrade.Draw(null);
                    }
                    else
                    {
                        if (_buttonAction.IsVisible)
                            _buttonAction.Draw(null);
                    }
                }
            }
        #endregion 
        }

        /// <summary>
        /// Skips everything when hidden. The mission screen hides the item buttons and draws the
        /// briefing and start button. Other screens draw the committed medal's name and description
        /// or the selected item's parameters and description, plus the item buttons outside the MIA
        /// screen.
        /// </summary>
        public override void Draw()
        {
            if (State == ShopMenuState.Hidden)
                return;

            _shopMenu.SpriteBatchBegin(true);

            _atlasFrame.DrawFrame(_shopMenu.SpriteBatchLight, 0, Color.White, this);

            Transformation trans;
            // On the mission screen the item is null, so DrawSmallTV falls back to the level name.
            HeroItem item = _shopMenu.CurrentScreen == ShopScreenEnum.Mission ? null : _shopMenu.SelectedItem;

            // PARAMETRE TOHO CO JE V TV
            if (_shopMenu.CurrentScreen != ShopScreenEnum.Mission)
            {
                if (_medalIndex >= 0)
                {
                    _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight,
                                TextBundle.GetText(String.Format("name_medal/medal_{0}", _medalIndex)),
                                Position.X + 272, Position.Y + 10,
                                ShopMenu.FONT_SCALE_ITEM_NAME,
                                new Color(255, 240, 20), TextAlign.Left, 1000);

                    _shopMenu.FontDefault.WrapWrite(_shopMenu.SpriteBatchLight,
                        TextBundle.GetText(String.Format("desc_medal/medal_{0}", _medalIndex)),
                         Position.X + 292, Position.Y + 68,
                         870, ShopMenu.FONT_SCALE_PARAMS, ShopMenu.FONT_COLOR_LABEL, 1, LINE_HEIGHT);
                }
                else
                {
                    if (item != null)
                    {
                        DrawItemParams(item, WorldPosition + new Vector2(272, 0));

                        // Medal items put their description in the wide left column. Other items
                        // get a captioned description column at X 606.
                        if (item.Data.ItemType == ItemTypeEnum.Medal)
                        {
                            _shopMenu.FontDefault.WrapWrite(_shopMenu.SpriteBatchLight,
                                "\\2" + item.GetShopDescription(),
                                 Position.X + 292, Position.Y + 68,
                                 545, ShopMenu.FONT_SCALE_TEXT_NORMAL, null, _shopMenu.ShowHidePercentage, LINE_HEIGHT);
                        }
                        else
                        {
                            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight,
                                TextBundle.GetText("shop_label_item_descripion") + ":", Position.X + 606, Position.Y + 33, ShopMenu.FONT_SCALE_ITEM_TYPE,
                                null,
                                TextAlign.Left, 0, _shopMenu.ShowHidePercentage);


                            _shopMenu.FontDefault.WrapWrite(_shopMenu.SpriteBatchLight,
                                "\\2" + item.GetShopDescription(),
                                 Position.X + 615, Position.Y + 68,
                                 545, ShopMenu.FONT_SCALE_TEXT_NORMAL, null, _shopMenu.ShowHidePercentage, LINE_HEIGHT);
                        }
                    }

                    if (_shopMenu.CurrentScreen != ShopScreenEnum.Mia)
                    {
                        DrawItemButtons();
                    }
                }

                // Frame 1 of the panel atlas is drawn only when no medal is shown or being
                // switched to and the item is not a medal.
                if (_medalIndex < 0 && (item == null || item.Data.ItemType != ItemTypeEnum.Medal) && _switchingMode != PanelInfoSwitchingModeEnum.Medal)
                {
                    trans = Transformation.CreateByPosition(586, 133);
                    trans.ParentTransformation = this;
                    _atlasFrame.DrawFrame(_shopMenu.SpriteBatchLight, 1, Color.White, trans.WorldTransformation);
                }
            }
            else
            {
                _buttonSell.IsVisible = false;
                _buttonBuy.IsVisible = false;
                _buttonUpgrade.IsVisible = false;
                _buttonDowngrade.IsVisible = false;
                _buttonAction.IsVisible = false;

                DrawLevelInfo();
                _buttonStartLevel.Draw(null);
            }


            trans = Transformation.CreateByPosition(100, 272);
            trans.ParentTransformation = this;
            DrawSmallTV(item, trans);


            // DrawTV ends the current batch and opens a new one, which the final SpriteBatchEnd
            // closes.
            DrawTV();


            _shopMenu.SpriteBatchEnd(true);
        }
    }
}
