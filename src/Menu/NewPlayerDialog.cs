/*
 * Edits one player's name and portrait inside the new-game wizard, with OK and Back wired straight
 * to the wizard's handlers. The name is held twice. HeroName is pushed into the text field each
 * frame while the field is idle, and the field's text is copied back into HeroName after every
 * update. This lets the wizard preset a default and read the result through PlayerName. The
 * portrait is shown by a FaceTV and picked in a PanelFaceSelector, and a new face is applied only
 * once the TV shows noise.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SyreVel;
using System;
using System.Linq;

namespace SyreVel.Menu
{
	public class NewPlayerDialog : PopupDialog
	{
		public string HeroName;
		/// <summary>
		/// Kept in the face TV itself, so setting it changes the shown portrait directly.
		/// </summary>
		public int FaceNumber
		{
			get
			{
				return _faceTV.FaceNumber;
			}
			set
			{
				_faceTV.FaceNumber = value;
			}
		}
		public bool IsFaceTVSelected
		{
			get
			{
				return _faceTV.IsSelected;
			}
			set
			{
				_faceTV.IsSelected = value;
			}
		}

		public bool IsKeyInputFree
		{
			get
			{
				return !_playerNameTextField.IsEdited;
			}
		}

		private Button _buttonOK;
		private Button _buttonBack;
		private PanelFaceSelector _faceSelector;
		private TextField _playerNameTextField;
		private bool _swappingFace;
		private NewGameWizard _wizard;
		private MainMenu _mainMenu;
		private int _swapToFace;
		private FaceTV _faceTV;

		public string PlayerName
		{
			get
			{
				return _playerNameTextField.Text;
			}
		}

		public NewPlayerDialog(ShopMenu shopMenu, MainMenu mainMenu, NewGameWizard wizard)
			: base(shopMenu)
		{
			_wizard = wizard;
			_mainMenu = mainMenu;
			Init();
		}

		public override void Init()
		{
			base.Init();
			_atlasBgr = _shopMenu.AtlasYesNoDialog;

			_buttonOK = new Button(_shopMenu, ShopButtonType.Normal);
			// Both buttons sit 110 below the dialog origin and are shifted by half their own width
			// to either side: OK to the right, Back to the left.
			_buttonOK.Position = new Vector2(_buttonOK.Width / 2, 110);
			_buttonOK.ParentTransformation = this;
			_buttonOK.OnClick += _wizard.OnOKButtonPressed;

			_buttonBack = new Button(_shopMenu, ShopButtonType.Normal);
			_buttonBack.Position = new Vector2(-_buttonBack.Width / 2, 110);
			_buttonBack.ParentTransformation = this;
			_buttonBack.OnClick += _wizard.OnCancelButtonPressed;

			_playerNameTextField = new TextField(_shopMenu);
			_playerNameTextField.ParentTransformation = this;
			_playerNameTextField.ColorMode = ColorMode.ParentAlpha;
			_playerNameTextField.Position = new Vector2(70, -65);

			_faceSelector = new PanelFaceSelector(_shopMenu);
			_faceSelector.OnFaceChanged += OnFaceChanged;
			_faceSelector.OnHide += OnFaceSelectorHide;

			_faceTV = new FaceTV(_shopMenu);
			_faceTV.ParentTransformation = this;
			_faceTV.CheckCheater = false;
		}

		private void OnFaceChanged(int faceNumber)
		{
			SwapHeroFace(faceNumber);
		}

		private void OnFaceSelectorHide(PanelFaceSelector faceSelector)
		{
			SelectFaceTV(false);
		}

		public void SetTexts()
		{
			// The caption is the create text when no further page follows: either there is one
			// player, or the wizard is already on its second player page. The label gets a player
			// number only with two or more players. That number is 1 in state NewPlayerDialog_1
			// and 2 otherwise.
			if (_wizard.PlayerCount == 1 || _wizard.State == NewGameWizard.WizardStateEnum.NewPlayerDialog_2)
			{
				_buttonOK.Caption = TextBundle.GetText("button_new_profile_create");
			}
			else
			{
				_buttonOK.Caption = TextBundle.GetText("button_next");
			}

			_buttonBack.Caption = TextBundle.GetText("button_back");
			if (_wizard.PlayerCount > 1)
			{
				_playerNameTextField.Label = string.Format("{0} {1}:", TextBundle.GetText("hero_stat_player_name"), _wizard.State == NewGameWizard.WizardStateEnum.NewPlayerDialog_1 ? 1 : 2);
			}
			else
			{
				_playerNameTextField.Label = string.Format("{0}:", TextBundle.GetText("hero_stat_player_name"));
			}
		}

		public override void Show()
		{
			base.Show();
			SetTexts();

			_playerNameTextField.Unselect();
			_buttonBack.SetUnselected();
			// With a mouse nothing is preselected, since hovering drives selection. Other
			// controllers start with focus on OK.
			if (_shopMenu.CurrentController != GameInput.ControllerTypeEnum.Mouse)
			{
				_buttonOK.Select(true);
			}
			else
			{
				_buttonOK.SetUnselected();
			}

			Position.X = 960;
			Position.Y = 540;
			GameCore.PlaySound("menu_yesno_show", 100, 0, false);
		}

		private void ParseInput()
		{
			// Escape works like Back unless the console is active.
			if (!GameCore.Console.IsActive && GameInput.SystemKeyPressed(Keys.Escape))
			{
				_buttonBack.Click();
				return;
			}

			// Select on the face TV toggles the selector. When opening, it slides from 150 to 330
			// right of the dialog, starts on the current face and takes focus away from the TV.
			if (IsFaceTVSelected && _shopMenu.KeyPressed(ShopMenuKeys.Select, true))
			{
				if (_faceSelector.State == ShopMenuState.Visible || _faceSelector.State == ShopMenuState.Showing)
				{
					_faceSelector.Hide();
				}
				else
				{
					_faceSelector.StartPos = Position + new Vector2(150, -55);
					_faceSelector.EndPos = Position + new Vector2(330, -55);
					_faceSelector.Show(FaceNumber);
					IsFaceTVSelected = false;
				}
			}

			if (!_playerNameTextField.IsEdited)
			{
				// If nothing has focus, any direction key only puts focus on OK.
				if (!IsFaceTVSelected && !_buttonOK.IsSelected && 
					!_buttonBack.IsSelected && !_playerNameTextField.IsSelected && 
					(_shopMenu.KeyPressed(ShopMenuKeys.MoveUp, true) || _shopMenu.KeyPressed(ShopMenuKeys.MoveDown, true) || 
					_shopMenu.KeyPressed(ShopMenuKeys.MoveLeft, true) || _shopMenu.KeyPressed(ShopMenuKeys.MoveRight, true)))
				{
					_buttonOK.Select(true);
				}
				else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveUp, true))
				{
					if (_buttonOK.IsSelected || _buttonBack.IsSelected)
					{
						_buttonOK.Unselect();
						_buttonBack.Unselect();
						_playerNameTextField.Select();
					}
					else if (_playerNameTextField.IsSelected)
					{
						_playerNameTextField.Unselect();
						_buttonOK.Select(true);
					}
				}
				else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveDown, true))
				{
					if (IsFaceTVSelected)
					{
						IsFaceTVSelected = false;
						_buttonOK.Select(true);
					}
					else if (_buttonOK.IsSelected || _buttonBack.IsSelected)
					{
						_buttonOK.Unselect();
						_buttonBack.Unselect();
						_playerNameTextField.Select();
					}
					else if (_playerNameTextField.IsSelected)
					{
						_playerNameTextField.Unselect();
						_buttonOK.Select(true);
					}
				}
				else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveRight, true))
				{
					if (IsFaceTVSelected)
					{
						_playerNameTextField.Select();
						IsFaceTVSelected = false;
					}
					else if (_playerNameTextField.IsSelected)
					{
						_playerNameTextField.Unselect();
						IsFaceTVSelected = true;
					}
					else if (_buttonOK.IsSelected)
					{
						_buttonOK.Unselect();
						_buttonBack.Select(true);
					}
					else if (_buttonBack.IsSelected)
					{
						_buttonOK.Select(true);
						_buttonBack.Unselect();
					}
				}
				else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveLeft, true))
				{
					if (_playerNameTextField.IsSelected)
					{
						_playerNameTextField.Unselect();
						SelectFaceTV();
					}
					else if (IsFaceTVSelected)
					{
						_playerNameTextField.Select();
						IsFaceTVSelected = false;
					}
					else if (_buttonBack.IsSelected)
					{
						_buttonBack.Unselect();
						_buttonOK.Select(true);
					}
					else if (_buttonOK.IsSelected)
					{
						_buttonOK.Unselect();
						_buttonBack.Select(true);
					}
				}
			}
		}

		/// <summary>
		/// Only starts the noise and remembers the target face. UpdateFaceTV calls OnSwapHero once
		/// the noise is visible, so the portrait changes under the static.
		/// </summary>
		public void SwapHeroFace(int faceNumber)
		{
			_faceTV.ShowNoise();
			_swappingFace = true;
			_swapToFace = faceNumber;
		}

		public void OnSwapHero()
		{
			_faceTV.HideNoise();
			FaceNumber = _swapToFace;
			_swappingFace = false;
		}

		/// <summary>
		/// The sound plays only when selection actually changes, so repeated hover calls each frame
		/// stay silent.
		/// </summary>
		public void SelectFaceTV(bool bPlaySound = true)
		{
			if (!IsFaceTVSelected)
			{
				IsFaceTVSelected = true;
				if (bPlaySound)
				{
					GameCore.PlaySound("menu_button_select", 100, 0, false);
				}
			}
		}

		private void UpdateFaceTV(float elapsedTime)
		{
			_faceTV.Position = new Vector2(-161, -50);
			_faceTV.GameMode = _wizard.GameMode;

			// In mouse mode with no popup open, the TV is selected while the cursor is inside a
			// 130 by 180 box centred on its world position (X-65 to X+65, Y-90 to Y+90) and
			// deselected otherwise.
			if (!_shopMenu.IsAnyPopupMenuVisible && _shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse)
			{
				if (!_playerNameTextField.IsEdited && _shopMenu.Cursor.IsInRect(_faceTV.WorldPosition.X - 65, _faceTV.WorldPosition.Y - 90, 130, 180))
				{
					SelectFaceTV();
				}
				else
				{
					IsFaceTVSelected = false;
				}
			}

			_faceTV.Update(elapsedTime);

			if (_swappingFace && _faceTV.IsNoiseVisible)
			{
				OnSwapHero();
			}
		}

		public override void Update(float elapsedTime)
		{
			base.Update(elapsedTime);

			// While the name is typed, the buttons ignore input and only the field updates. With
			// the face selector hidden, navigation runs and HeroName is pushed into the field.
			// With the selector open, the buttons are disabled and the field is not updated.
			if (_playerNameTextField.IsEdited)
			{
				_buttonOK.IsInputEnabled = false;
				_buttonBack.IsInputEnabled = false;
				_playerNameTextField.Update(elapsedTime);
			}
			else if (_faceSelector.State == ShopMenuState.Hidden)
			{
				ParseInput();
				_buttonOK.IsInputEnabled = true;
				_buttonBack.IsInputEnabled = true;
				_playerNameTextField.Text = HeroName;
				_playerNameTextField.Update(elapsedTime);
			}
			else
			{
				_buttonOK.IsInputEnabled = false;
				_buttonBack.IsInputEnabled = false;
			}

			_buttonOK.Update(elapsedTime);
			_buttonBack.Update(elapsedTime);

			HeroName = _playerNameTextField.Text;
			_faceSelector.Update(elapsedTime);
			UpdateFaceTV(elapsedTime);
		}

		public override void Draw()
		{
			// The batch is closed around the face TV, which is drawn with the dialog's alpha, then
			// reopened for the field and buttons. The selector is drawn last so it lies on top.
			_shopMenu.SpriteBatchBegin(true);
			base.Draw();
			_shopMenu.SpriteBatchEnd(true);
			_faceTV.Color = new Color(255, 255, 255, (int)Color.A);
			_faceTV.Draw();
			_shopMenu.SpriteBatchBegin(true);
			_playerNameTextField.Draw();
			_buttonOK.Alpha = Color.A;
			_buttonBack.Alpha = _buttonOK.Alpha;
			_buttonOK.Draw(null);
			_buttonBack.Draw(null);
			_shopMenu.SpriteBatchEnd(true);
			_faceSelector.Draw();
		}
	}
}
