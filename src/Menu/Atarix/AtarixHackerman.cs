/*
 * Runs a three-digit matching minigame on the Atarix screen. A two-entry menu picks manual or
 * automatic mode, and then random digits are rerolled on a shrinking interval while a 30-second
 * bar drains. The button handlers registered by RegisterEvents change state and score, Update
 * advances the wait, hack and digit timers, and Draw renders the header, the menu or hacking view,
 * and the digits. In manual mode the action button freezes the digits for half a second, marks
 * equal ones by adding 10, and either raises the score or takes 5 seconds off the bar. Show puts
 * the game back in the menu with zeroed digits.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;
using System;
using System.Collections.Generic;

namespace SyreVel.Menu.Atarix
{
	public class AtarixHackerman : AtarixContent
	{
		protected enum HackermanStateEnum
		{
			Menu,
			ManualHacking,
			AutoHacking
		}

		private Font.BMFont.BMFont _fontDigital;
		private SpriteAtlas _atlas;
		/// <summary>
		/// Starts as Menu because that is the enum's first value, and Show also resets it to Menu.
		/// </summary>
		private HackermanStateEnum _hackermanState;
		/// <summary>
		/// Holds the three displayed digits. An entry of 10 or more is a digit marked as matched
		/// and is shown as the value minus 10. Any reroll clears the mark.
		/// </summary>
		private int[] _digitArray;
		private float _digitTimer;
		/// <summary>
		/// Half-second freeze after a manual check. While it is above zero, the bar and the digit
		/// timer stop and the action button does nothing.
		/// </summary>
		private float _waitTimer;
		/// <summary>
		/// Seconds left on the bar, counted down from _maxHackTimer and clamped at 0 in Update.
		/// </summary>
		private float _hackTimer;
		private const float _maxHackTimer = 30.0f;
		/// <summary>
		/// Action-button presses since the game started. This count sets the reroll speed.
		/// </summary>
		private int _attemptCount;
		/// <summary>
		/// Score from manual checks. Draw lights up that many of its three markers.
		/// </summary>
		private int _guessedCount;

		public AtarixHackerman(Atarix atarix, ShopMenu shopMenu) : base(atarix, shopMenu)
		{
			_atlas = GameCore.GetSpriteAtlas("atarix_hackerman", false);
			_fontDigital = GameCore.GetBMFont("digital_fixed_font", true);

			// Two placeholder entries that SetTexts overwrites. The code treats entry 1 as
			// automatic mode, so the list must keep exactly two entries.
			_menuItemList = new List<string>();
			for (int i = 0; i < 2; i++)
			{
				_menuItemList.Add("---");
			}

			_digitArray = new int[3];
		}

		public override void RegisterEvents()
		{
			_atarix.OnUpButtonClick += OnUpButtonClick;
			_atarix.OnDownButtonClick += OnDownButtonClick;
			_atarix.OnActionButtonClick += OnActionButtonClick;
		}

		private void OnUpButtonClick()
		{
			if (_hackermanState == HackermanStateEnum.Menu)
			{
				// Wraps from the top entry to the last one.
				if (_selectedMenuItemIndex > 0)
				{
					_selectedMenuItemIndex--;
				}
				else
				{
					_selectedMenuItemIndex = _menuItemList.Count - 1;
				}

				GameCore.PlaySound("atarix_menu", 100.0f, 0.0f);
			}
		}

		private void OnDownButtonClick()
		{
			if (_hackermanState == HackermanStateEnum.Menu)
			{
				// Wraps from the last entry back to the top.
				if (_selectedMenuItemIndex < _menuItemList.Count - 1)
				{
					_selectedMenuItemIndex++;
				}
				else
				{
					_selectedMenuItemIndex = 0;
				}

				GameCore.PlaySound("atarix_menu", 100.0f, 0.0f);
			}
		}

		private void SetDigitTimer()
		{
			// Shortens the interval by 0.08 s per press, with a floor of 0.1 s. For example, 0
			// presses give 0.75 s, 5 give 0.35 s, and 9 would give 0.03 s, which is raised to 0.1
			// s.
			_digitTimer = Math.Max(0.1f, 0.75f - _attemptCount * 0.08f);
		}

		/// <summary>
		/// In the menu, starts a game in the selected mode. In manual hacking, scores the current
		/// digits unless a previous check is still frozen.
		/// </summary>
		private void OnActionButtonClick()
		{
			if (_hackermanState == HackermanStateEnum.Menu)
			{
				//Random digits
				for (int i = 0; i < _digitArray.Length; i++)
				{
					_digitArray[i] = Utils.GetRandom(0, 9);
				}

				SetDigitTimer();
				_waitTimer = 0.0f;
				_hackTimer = _maxHackTimer;
				_guessedCount = 0;
				_attemptCount = 0;

				//Hacking game
				if (_selectedMenuItemIndex == 1)
				{
					//Automatic
					_hackermanState = HackermanStateEnum.AutoHacking;
				}
				else
				{
					//Manual
					_hackermanState = HackermanStateEnum.ManualHacking;
				}
			}
			else if (_hackermanState == HackermanStateEnum.ManualHacking && _waitTimer <= 0)
			{
				//Check
				_waitTimer = 0.5f;

				// Counts matches and adds 10 to every matching digit so DrawDigits highlights it.
				// For 3,3,5, entry 0 matches entry 1, both become 13, and the count is 1. For
				// 3,5,7 the count is 0. With three equal digits, entry 1 matches again among the
				// marked ones, so the count is 2.
				int guessedCount = 0;
				for (int i = 0; i < _digitArray.Length; i++)
				{
					int find = 0;
					for (int j = i+1; j < _digitArray.Length; j++)
					{
						if (_digitArray[i] == _digitArray[j])
						{
							_digitArray[j] += 10;
							find++;
						}
					}

					if (find > 0)
					{
						_digitArray[i] += 10;
						guessedCount++;
					}
				}

				// A miss costs 5 seconds of the bar. A count above one adds two points instead of
				// one.
				if (guessedCount <= 0)
				{
					_hackTimer -= 5.0f;
				}
				else
				{
					if (guessedCount > 1)
					{
						_guessedCount += 2;
					}
					else
					{
						_guessedCount += 1;
					}
				}
			}

			// Reached on every press, including ignored ones, so each press shortens later reroll
			// intervals.
			_attemptCount++;
		}

		public override void SetTexts()
		{
			for (int i = 0; i < _menuItemList.Count; i++)
			{
				// Fills the entries in list order from the keys atarix_hack_menu_item_0 and _1.
				_menuItemList[i] = TextBundle.GetText(string.Format("atarix_hack_menu_item_{0}", i));
			}
		}

		public override void Show()
		{
			State = AtarixContentStateEnum.Visible;
			_hackermanState = HackermanStateEnum.Menu;

			for (int i = 0; i < _digitArray.Length; i++)
			{
				_digitArray[i] = 0;
			}
		}

		public override void Update(float elapsedTime)
		{
			base.Update(elapsedTime);

			// Automatic and manual modes share the same timing; only the action button's scoring
			// differs between them.
			if (_hackermanState != HackermanStateEnum.Menu)
			{
				if (_waitTimer > 0)
				{
					// When the freeze ends, the digits are replaced with fresh ones, which clears
					// the +10 marks, and the reroll interval restarts.
					if (Utils.ChangeValueToTarget(ref _waitTimer, 0, elapsedTime))
					{
						for (int i = 0; i < _digitArray.Length; i++)
						{
							_digitArray[i] = Utils.GetRandom(0, 9);
						}

						SetDigitTimer();
					}
				}
				else
				{
					// The bar drains only outside the freeze.
					_hackTimer -= elapsedTime;
					if (_hackTimer <= 0)
					{
						_hackTimer = 0;
					}

					// Each time the digit timer runs out, the interval is recomputed from
					// _attemptCount and all three digits are rerolled.
					if (Utils.ChangeValueToTarget(ref _digitTimer, 0, elapsedTime))
					{
						SetDigitTimer();
						for (int i = 0; i < _digitArray.Length; i++)
						{
							_digitArray[i] = Utils.GetRandom(0, 9);
						}
					}
				}
			}
		}

		private void DrawMenu()
		{
			Color color;

			for (int i = 0; i < _menuItemList.Count; i++)
			{
				Transformation transformation = new Transformation(_atarix);
				transformation.Position.Y = _atarix.Position.Y + 50.0f + i * 30;
				transformation.Scale = new Vector2(1.5f, 1.6f);

				string textToRender;
				// Entry 1 has its |hack_chance| placeholder replaced with the current
				// GameJnG.AtarixAutoHackChance value.
				if (i == 1)
				{
					textToRender = _menuItemList[i].Replace("|hack_chance|", string.Format("{0}", GameJnG.AtarixAutoHackChance));
				}
				else
				{
					textToRender = _menuItemList[i];
				}

				// The selected entry gets a green highlight bar from frame 1 of the Atarix atlas,
				// keeping the screen's alpha, with black text over it. Other entries are plain
				// green text.
				if (i == _selectedMenuItemIndex)
				{
					color = new Color(0, 200, 0, (int)_atarix.Color.A);
					_atarix.Atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 1, color, transformation, BlendModeEnum.Normal);

					color = new Color(0, 0, 0);
					_font.Write(_shopMenu.SpriteBatchNoLight, textToRender, transformation.Position.X, transformation.Position.Y - 9.0f,
								Atarix.FONT_SCALE_DEFAULT, color, TextAlign.Center, 700,
								_shopMenu.ShowHidePercentage);
				}
				else
				{
					color = new Color(0, 180, 0);
					_font.Write(_shopMenu.SpriteBatchNoLight, textToRender, transformation.Position.X, transformation.Position.Y - 9.0f,
						Atarix.FONT_SCALE_DEFAULT, color,
						TextAlign.Center, 700, _shopMenu.ShowHidePercentage);
				}
			}
		}

		private float GetHackTimePercentage()
		{
			// Fraction of the bar left; for example, 9 s of 30 gives 0.3.
			return _hackTimer / _maxHackTimer;
		}

		private void DrawDigits()
		{
			for (int i = 0; i < _digitArray.Length; i++)
			{
				// Digits sit 40 px apart, starting 50 px left of the screen centre.
				float x = _atarix.Position.X - 50 + (i * 40);
				float y = _atarix.Position.Y - 50;
				Color color;
				string digit;
				Vector2 scale;

				// Marked digits are shown lifted 2 px, bright green and enlarged. During the
				// freeze, unmarked digits drop 3 px and are drawn red and smaller.
				if (_digitArray[i] >= 10)
				{
					digit = string.Format("{0}", _digitArray[i] - 10);
					y -= 2;
					color = new Color(10, 255, 0);
					scale = new Vector2(1.1f);
				}
				else
				{
					digit = string.Format("{0}", _digitArray[i]);
					if (_waitTimer > 0)
					{
						y += 3;
						color = new Color(255, 20, 0);
						scale = new Vector2(0.9f);
					}
					else
					{
						color = new Color(255, 200, 0);
						scale = new Vector2(1.0f);
					}
				}

				// A dark-red 8 is drawn under each digit first, so the unlit segments of the
				// digital font show behind it.
				_fontDigital.Write(_shopMenu.SpriteBatchNoLight, "8", x, y, scale, new Color(70, 0, 0),
					TextAlign.Center, 700, _shopMenu.ShowHidePercentage);

				_fontDigital.Write(_shopMenu.SpriteBatchNoLight, digit, x, y, scale, color,
					TextAlign.Center, 700, _shopMenu.ShowHidePercentage);
			}
		}

		public override void Draw()
		{
			base.Draw();

			Color color = new Color(200, 20, 0);
			Transformation transformation = new Transformation(_atarix);
			// Header art, frame 0 of the game's own atlas, 160 px above the screen centre.
			transformation.Position.Y -= 160;
			_atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 0, _atarix.Color, transformation);

			if (_hackermanState == HackermanStateEnum.Menu)
			{
				_font.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText("atarix_hackerman_connected"),
					_atarix.Position.X, _atarix.Position.Y - 100.0f,
					Atarix.FONT_SCALE_DEFAULT, color,
					TextAlign.Center, 700, _shopMenu.ShowHidePercentage);

				DrawMenu();
			}
			else
			{
				_font.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText("atarix_hackerman_hacking"),
					_atarix.Position.X, _atarix.Position.Y - 100.0f,
					Atarix.FONT_SCALE_DEFAULT, color,
					TextAlign.Center, 700, _shopMenu.ShowHidePercentage);


				_font.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText("atarix_hackerman_timer"),
					_atarix.Position.X, _atarix.Position.Y + 50.0f,
					Atarix.FONT_SCALE_DEFAULT, new Color(0, 220, 0),
					TextAlign.Center, 700, _shopMenu.ShowHidePercentage);

				transformation.Position.Y = _atarix.Position.Y + 90;
				// The bar's width follows the remaining fraction, and below 0.3 (under 9 s) it
				// turns red.
				transformation.Scale = new Vector2(GetHackTimePercentage(), 1.0f);
				if (GetHackTimePercentage() < 0.3f)
				{
					color = new Color(255, 0, 0, (int)_atarix.Color.A);
				}
				else
				{
					color = new Color(0, 255, 0, (int)_atarix.Color.A);
				}

				_atarix.Atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 1, color, transformation);

				transformation = Transformation.CreateByPosition(_atarix.Position);
				transformation.Position.X -= 25;
				transformation.Position.Y += 25;
				// Three markers 25 px apart. Only the first _guessedCount are green, so a score
				// above three shows all three green.
				for (int i = 0; i < 3; i++)
				{
					if (i < _guessedCount)
					{
						color = new Color(0, 255, 0);
					}
					else
					{
						color = new Color(255, 0, 0);
					}

					_atlas.DrawFrame(_shopMenu.SpriteBatchNoLight, 1, color, transformation);
					transformation.Position.X += 25;
				}
			}

			// Digits are drawn in every state. In the menu they are the zeros set by Show or the
			// constructor.
			DrawDigits();

			color = new Color(200, 20, 0);
			_font.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText("atarix_hackerman_bottom_text"),
				_atarix.Position.X, _atarix.Position.Y + 125.0f,
				Atarix.FONT_SCALE_DEFAULT, color,
				TextAlign.Center, 700, _shopMenu.ShowHidePercentage);
		}
	}
}
