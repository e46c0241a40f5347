/*
 * Runs the new-game flow as a state machine over one NewGameDialog and two NewPlayerDialog pages,
 * which all send their OK and Back clicks back into this wizard. Show resets the choices and
 * starts fading in the first dialog. Update follows that fade through Alpha to move from Showing
 * to NewGameDialog, and from Hiding to Hidden. OK and Cancel step forward or back through the
 * player pages. The last OK replaces the current heroes, writes a default savegame for the profile
 * being edited and selects it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using SyreVel.JnG;
namespace SyreVel.Menu
{
	public class NewGameWizard
	{
		public enum WizardStateEnum
		{
			Hidden,
			Hiding,
			Showing,
			NewGameDialog,
			NewPlayerDialog_1,
			NewPlayerDialog_2
		}

		public WizardStateEnum State;

		public NewGameDialog NewGameDialog;

		public NewPlayerDialog NewPlayerDialog1;

		public NewPlayerDialog NewPlayerDialog2;

		public int PlayerCount;

		public GameModeEnum GameMode;

		public byte Alpha;

		private MainMenu _mainMenu;

		private ShopMenu _shopMenu;

		/// <summary>
		/// True only while neither player page's name field is being edited, so callers can tell
		/// whether key presses belong to text entry.
		/// </summary>
		public bool IsKeyInputFree
		{
			get
			{
				return (NewPlayerDialog1.IsKeyInputFree && NewPlayerDialog2.IsKeyInputFree);
			}
		}

		public NewGameWizard(ShopMenu shopMenu, MainMenu mainMenu)
		{
			_mainMenu = mainMenu;
			_shopMenu = shopMenu;

			NewGameDialog = new NewGameDialog(shopMenu, mainMenu, this);
			NewPlayerDialog1 = new NewPlayerDialog(shopMenu, mainMenu, this);
			NewPlayerDialog2 = new NewPlayerDialog(shopMenu, mainMenu, this);
		}

		public void SetTexts()
		{
			NewGameDialog.SetTexts();
			NewPlayerDialog1.SetTexts();
			NewPlayerDialog2.SetTexts();
		}

		/// <summary>
		/// Defaults are reapplied on each Show, so player count, mode, names and faces from an
		/// earlier run do not carry over.
		/// </summary>
		public void Show()
		{
			PlayerCount = 1;
			GameMode = GameModeEnum.Standard;
			State = WizardStateEnum.Showing;
			NewGameDialog.Show();
			NewPlayerDialog1.SetState(ShopMenuState.Hidden);
			NewPlayerDialog2.SetState(ShopMenuState.Hidden);
			NewPlayerDialog1.HeroName = TextBundle.GetText("default_player_name_1");
			NewPlayerDialog1.FaceNumber = 0;
			NewPlayerDialog2.HeroName = TextBundle.GetText("default_player_name_2");
			NewPlayerDialog2.FaceNumber = 1;
		}

		public void Hide()
		{
			NewGameDialog.Hide();
			NewPlayerDialog1.Hide();
			NewPlayerDialog2.Hide();
			State = WizardStateEnum.Hiding;
		}

		/// <summary>
		/// State is always set before a player page's Show, because that Show calls SetTexts, which
		/// reads State for the button caption and the player number. With PlayerCount 1, OK on the
		/// first player page creates the game at once. With 2, it opens the second page, and OK
		/// there creates the game.
		/// </summary>
		public void OnOKButtonPressed(Button btn)
		{
			switch (State)
			{
				case WizardStateEnum.NewGameDialog:
					State = WizardStateEnum.NewPlayerDialog_1;
					NewGameDialog.Hide();
					NewPlayerDialog1.Show();
					Alpha = 255;
					break;

				case WizardStateEnum.NewPlayerDialog_1:
					State = WizardStateEnum.NewPlayerDialog_2;
					NewPlayerDialog1.Hide();
					if (PlayerCount > 1)
					{
						NewPlayerDialog2.Show();
					}
					else
					{
						CreateNewGame();
					}
					break;

				case WizardStateEnum.NewPlayerDialog_2:
					CreateNewGame();
					break;
			}
		}

		/// <summary>
		/// Steps one page back, again setting State before the earlier page is shown so its texts
		/// match. Back on the first page closes the whole wizard.
		/// </summary>
		public void OnCancelButtonPressed(Button btn)
		{
			switch (State)
			{
				case WizardStateEnum.NewGameDialog:
					Hide();
					break;

				case WizardStateEnum.NewPlayerDialog_1:
					State = WizardStateEnum.NewGameDialog;
					NewPlayerDialog1.Hide();
					NewGameDialog.Show();
					break;

				case WizardStateEnum.NewPlayerDialog_2:
					State = WizardStateEnum.NewPlayerDialog_1;
					NewPlayerDialog2.Hide();
					NewPlayerDialog1.Show();
					break;
			}
		}

		/// <summary>
		/// Old heroes' LastPosition values are saved before they are marked OutOfGame, so the new
		/// heroes start where the old ones stood. A new hero with no old counterpart at its index
		/// takes the first old hero's position: with one old hero, both new heroes get
		/// lastPositions[0].
		/// </summary>
		private void CreateNewGame()
		{
			Vector2[] lastPositions = new Vector2[_mainMenu.MyHeroArray.Length];

			for (int i = 0; i < _mainMenu.MyHeroArray.Length; i++)
			{
				Hero hero = _mainMenu.MyHeroArray[i];
				hero.AutopilotStateX = HeroAutopilotStateXEnum.OutOfGame;
				lastPositions[i] = hero.LastPosition;
			}

			Hide();
			GameJnG.GameMode = GameMode;
			GameJnG.SetDifficulty(1);
			Campaign.HideAllSecretLevels();

			Hero[] heroList = new Hero[PlayerCount];
			for (int i = 0; i < PlayerCount; i++)
			{
				Hero hero = new Hero(i);
				heroList[i] = hero;
				hero.CreateDefaultShip();
				if (lastPositions.Length > i)
				{
					hero.LastPosition = lastPositions[i];
				}
				else
				{
					hero.LastPosition = lastPositions[0];
				}

				// Hero 0 takes its name and face from the first player page, and every later hero
				// takes them from the second.
				if (i == 0)
				{
					hero.PlayerName = NewPlayerDialog1.PlayerName;
					hero.FaceNumber = NewPlayerDialog1.FaceNumber;
				}
				else
				{
					hero.PlayerName = NewPlayerDialog2.PlayerName;
					hero.FaceNumber = NewPlayerDialog2.FaceNumber;
				}
			}

			TotalStats.Recalculate();

			GameJnG.SaveGameVersion = SaveGame.SAVE_GAME_VERSION;
			GameJnG.SetCheater(false);

			// The save is written with EditedProfile + 1, while the lookup afterwards uses
			// EditedProfile itself. Reloading the list in between lets that lookup see the new
			// file. A null result leaves SaveGameNumber unchanged.
			SaveGame.SaveDefaultSavegame(heroList, _mainMenu.ProfileSelector.EditedProfile + 1);
			_mainMenu.ProfileSelector.ReloadSavegameList();

			SaveGameInfo saveGameInfo = _mainMenu.ProfileSelector.GetSaveGameInfo(_mainMenu.ProfileSelector.EditedProfile);
			if (saveGameInfo != null)
			{
				saveGameInfo.MyObject.ChangePartState("change_to_full");
				GameJnG.SaveGameNumber = saveGameInfo.Number;
			}
		}

		/// <summary>
		/// Hidden dialogs are skipped. During Showing and Hiding, Alpha copies NewGameDialog's fade
		/// until it reaches 255 or 0. On any page, Alpha is held at 255.
		/// </summary>
		public void Update(float elapsedTime)
		{
			if (NewGameDialog.State != ShopMenuState.Hidden)
			{
				NewGameDialog.Update(elapsedTime);
			}
			if (NewPlayerDialog1.State != ShopMenuState.Hidden)
			{
				NewPlayerDialog1.Update(elapsedTime);
			}
			if (NewPlayerDialog2.State != ShopMenuState.Hidden)
			{
				NewPlayerDialog2.Update(elapsedTime);
			}

			switch (State)
			{
				case WizardStateEnum.Showing:
					Alpha = NewGameDialog.Alpha;
					if (Alpha >= 255)
					{
						State = WizardStateEnum.NewGameDialog;
					}
					break;

				case WizardStateEnum.Hiding:
					Alpha = NewGameDialog.Alpha;
					if (Alpha <= 0)
					{
						State = WizardStateEnum.Hidden;
					}
					break;

				case WizardStateEnum.NewGameDialog:
					Alpha = 255;
					break;

				case WizardStateEnum.NewPlayerDialog_1:
					Alpha = 255;
					break;

				case WizardStateEnum.NewPlayerDialog_2:
					Alpha = 255;
					break;
			}
		}

		public void Draw()
		{
			if (NewGameDialog.State != ShopMenuState.Hidden)
			{
				NewGameDialog.Draw();
			}
			if (NewPlayerDialog1.State != ShopMenuState.Hidden)
			{
				NewPlayerDialog1.Draw();
			}
			if (NewPlayerDialog2.State != ShopMenuState.Hidden)
			{
				NewPlayerDialog2.Draw();
			}
		}
	}
}
