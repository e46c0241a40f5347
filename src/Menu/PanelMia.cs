/*
 * Shop side panel that shows the game mode, the mission_stat_title_mia title and a description
 * naming each hero by rank and name. Its Restart and Exit buttons open confirmation popups. Show
 * and Hide slide it by setting TargetPosition to an x of 1920 or 2320. Focus enters through
 * SelectDefaultButton and leaves to the ship slot set on Left. Button input and navigation are
 * turned off while any popup is visible.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SyreVel;
using SyreVel.JnG;
using System;
using System.Linq;
namespace SyreVel.Menu
{
	public class PanelMia : ShopMenuPanel
	{
		private SpriteAtlas _atlasTopTV;

		private Button _buttonRestart;

		private Button _buttonExit;

		public PanelMia(ShopMenu shopMenu)
			: base(shopMenu)
		{
			_atlasTopTV = GameCore.GetSpriteAtlas("shop_price_tv");
			Init();
		}

		public void SetTexts()
		{
			_buttonRestart.Caption = TextBundle.GetText("button_restart");
			_buttonExit.Caption = TextBundle.GetText("button_exit");
		}

		public void CancelSelection()
		{
		}

		/// <summary>
		/// Clears both buttons in addition to the base selection.
		/// </summary>
		public override void CancelCursorSelection()
		{
			base.CancelCursorSelection();
			_buttonRestart.Unselect();
			_buttonExit.Unselect();
		}

		public override void Init()
		{
			base.Init();
			Position = new Vector2(2320f, 0.0f);
			_atlasFrame = GameCore.GetSpriteAtlas("shop_panel");
			_atlasBackground = GameCore.GetSpriteAtlas("shop_panel_bgr");
			_buttonRestart = new Button(_shopMenu, ShopButtonType.Normal);
			_buttonRestart.ParentTransformation = this;
			_buttonRestart.HasPressEffectEnabled = true;
			_buttonRestart.OnClick += new Button.OnEventHandler(DoOnButtonRestartClick);
			_buttonRestart.Position = new Vector2(50f, 460f);
			_buttonExit = new Button(_shopMenu, ShopButtonType.Normal);
			_buttonExit.ParentTransformation = this;
			_buttonExit.HasPressEffectEnabled = true;
			_buttonExit.OnClick += new Button.OnEventHandler(DoOnButtonExitClick);
			_buttonExit.Position = new Vector2(50f, 500f);
		}

		public void DoOnButtonRestartClick(Button button)
		{
			_shopMenu.YesNoResetHeroProfiles.Show();
		}

		public void DoOnButtonExitClick(Button button)
		{
			_shopMenu.YesNoEndCampaign.Show();
		}

		public override void Show(float showDelay)
		{
			base.Show(showDelay);
			TargetPosition = new Vector2(1920f, 0.0f);
		}

		public override void Hide()
		{
			base.Hide();
			TargetPosition = new Vector2(2320f, 0.0f);
		}

		/// <summary>
		/// True when either button is selected.
		/// </summary>
		public bool IsAnyItemHighlited
		{
			get
			{
				if (!_buttonExit.IsSelected)
				{
					return _buttonRestart.IsSelected;
				}
				return true;
			}
		}

		/// <summary>
		/// Clears cursor selection in the ship slot set and the shop before selecting Restart, so
		/// only one item shows focus.
		/// </summary>
		public void SelectDefaultButton()
		{
			_shopMenu.ChangeFocus(this);
			_shopMenu.BigShipSlotSet.CancelCursorSelection();
			_shopMenu.CancelCursorSelection();
			_buttonRestart.Select(true);
			_buttonExit.Unselect();
		}

		/// <summary>
		/// With only two buttons, Up and Down both swap between them. Left hands focus to the
		/// equipment_6 slot of the ship slot set. Nothing happens when neither button is selected.
		/// </summary>
		private void ParseInput()
		{
			if (_buttonRestart.IsSelected)
			{
				if (_shopMenu.KeyPressed(ShopMenuKeys.MoveUp, true) || _shopMenu.KeyPressed(ShopMenuKeys.MoveDown, true))
				{
					_buttonRestart.Unselect();
					_buttonExit.Select(true);
				}
				else
				{
					if (!_shopMenu.KeyPressed(ShopMenuKeys.MoveLeft, true))
						return;
					_buttonRestart.Unselect();
					_shopMenu.BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.equipment_6);
				}
			}
			else
			{
				if (!_buttonExit.IsSelected)
					return;
				if (_shopMenu.KeyPressed(ShopMenuKeys.MoveUp, true) || _shopMenu.KeyPressed(ShopMenuKeys.MoveDown, true))
				{
					_buttonExit.Unselect();
					_buttonRestart.Select(true);
				}
				else
				{
					if (!_shopMenu.KeyPressed(ShopMenuKeys.MoveLeft, true))
						return;
					_buttonExit.Unselect();
					_shopMenu.BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.equipment_6);
				}
			}
		}

		public override void Update(float elapsedTime)
		{
			if (State == ShopMenuState.Hidden)
				return;
			base.Update(elapsedTime);
			if (_shopMenu.IsAnyPopupMenuVisible)
			{
				_buttonRestart.IsInputEnabled = false;
				_buttonExit.IsInputEnabled = false;
			}
			else
			{
				_buttonRestart.IsInputEnabled = true;
				_buttonExit.IsInputEnabled = true;
			}
			if (!_shopMenu.IsAnyPopupMenuVisible)
				ParseInput();
			// These overwrite the Init positions each frame so the buttons follow font scale. With
			// FontScale 1 they land at y 590 and 640, always 50 apart.
			_buttonRestart.Position = new Vector2(-165f, 370f + 220f * Options.FontScale);
			_buttonExit.Position = new Vector2(-165f, 420f + 220f * Options.FontScale);
			_buttonRestart.Update(elapsedTime);
			_buttonExit.Update(elapsedTime);
		}

		public override void Draw()
		{
			if (State == ShopMenuState.Hidden)
				return;
			_shopMenu.SpriteBatchBegin(true);
			_atlasBackground.DrawFrame(_shopMenu.SpriteBatchLight, 0, Color.White, this, BlendModeEnum.Default);
			_spriteRenderer.SetAtlas(_atlasFrame);
			// Frames 0 through 4 of the frame atlas are layered over the background.
			for (int index = 0; index <= 4; ++index)
			{
				_spriteRenderer.Frame = index;
				_spriteRenderer.Draw(this, _shopMenu.SpriteBatchLight, BlendModeEnum.Normal);
			}
			// Text is anchored at 160 left and 45 below the panel position. The mode name is
			// lifted by 11 times FontScale, and the title sits 100 lower.
			Transformation transformation = Transformation.CreateByPosition(Position + new Vector2(-160f, 45f));
			_shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, TextBundle.GetGameModeName(GameJnG.GameMode).ToUpper(), transformation.Position.X, transformation.Position.Y - 11f * Options.FontScale, ShopMenu.FONT_SCALE_PRICE_TV, null, TextAlign.Center, 0, 1f, -1f);
			_shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, TextBundle.GetText("mission_stat_title_mia"), transformation.Position.X, transformation.Position.Y + 100f, ShopMenu.FONT_SCALE_PRICE_TV, null, TextAlign.Center, 0, 1f, -1f);
			string description;
			// In the two-player text, |player_name_2| is first replaced by the second hero's
			// lower-cased rank and name. Both variants then get |player_name_1| from hero 0, in
			// the form "rank name".
			if (GameJnG.PlayerCount > 1)
			{
				description = TextBundle.GetText("mia_panel_desc_P2");
				string rank2 = Utils.ToLowerLazy(TextBundle.GetText(string.Format("hero_rank_{0}", GameJnG.HeroList[1].GetRank())));
				description = description.Replace("|player_name_2|", string.Format("{0} {1}", rank2, GameJnG.HeroList[1].PlayerName));
			}
			else
				description = TextBundle.GetText("mia_panel_desc_P1");
			string rank1 = Utils.ToLowerLazy(TextBundle.GetText(string.Format("hero_rank_{0}", GameJnG.HeroList[0].GetRank())));
			description = description.Replace("|player_name_1|", string.Format("{0} {1}", rank1, GameJnG.HeroList[0].PlayerName));
			// Wrapped to width 235, starting 120 left of the anchor, with line spacing of 20 times
			// FontScale.
			_shopMenu.FontDefault.WrapWrite(_shopMenu.SpriteBatchLight, description, transformation.Position.X - 120f, transformation.Position.Y + 150f, 235, ShopMenu.FONT_SCALE_LABEL, null, 1f, (int)(20f * Options.FontScale));
			_buttonRestart.Draw(_shopMenu.SpriteBatchLight);
			_buttonExit.Draw(_shopMenu.SpriteBatchLight);
			_shopMenu.SpriteBatchEnd(true);
		}
	}
}
