/*
 * A clickable shop button whose size and sprite atlas are fixed by its type. It is selected by
 * mouse hover or by other code, and fired by the select key. Update handles hover, selection
 * events, clicks and the timers that animate the highlight, the press and the price glow. Draw
 * uses those timers to cross-fade the normal and highlighted frames, shift the button while
 * pressed, and write the price, caption and label. Events let the owning menu react to the button.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel;

namespace SyreVel.Menu
{
	public class Button : Transformation
	{
		public delegate void OnEventHandler(Button button);

		public int Width, Height;
		public string Caption;
		public string CaptionSymbol;
		public Vector2 CaptionScale = ShopMenu.FONT_SCALE_BUTTON;
		public long PriceValue;
		public ShopButtonType Type;
		public bool IsDisabled;
		public bool IsDenied;
		public bool HasPressEffectEnabled;
		public bool IsPressed;
		public bool IsInputEnabled = true;
		public bool IsVisible;
		public bool IsSelected { get; private set; }

		public event OnEventHandler OnClick;
		public event OnEventHandler OnSelected;
		public event OnEventHandler OnCursorOver;

		/// <summary>
		/// Raises OnSelected and plays the sound only on the change from unselected to selected, so
		/// hovering every frame fires them just once.
		/// </summary>
		public void Select(bool bPlaySound = true)
		{
			if (!IsSelected)
			{
				IsSelected = true;
				if (OnSelected != null) OnSelected(this);
				if (bPlaySound) GameCore.PlaySound("menu_button_select");
			}
		}

		public void Unselect()
		{
			if (IsSelected)
			{
				IsSelected = false;
			}
		}

		/// <summary>
		/// Snaps the highlight fully on with no event or sound, unlike Select, which lets it fade
		/// in.
		/// </summary>
		public void SetSelected()
		{
			IsSelected = true;
			_highliteFactor = 1;
		}

		public void SetUnselected()
		{
			IsSelected = false;
			_highliteFactor = 0;
		}

		public string Label;
		public Color LabelColor;
		public Vector2 LabelScale;
		public Vector2 LabelOffset;

		public Button(ShopMenu shopMenu, ShopButtonType type)
		{
			_shopMenu = shopMenu;
			Type = type;
			IsVisible = true;
			Label = null;
			LabelScale = ShopMenu.FONT_SCALE_LABEL;
			LabelColor = ShopMenu.FONT_COLOR_LABEL;
			_priceGlowScale = Vector2.One;

			// A type without a case leaves Width, Height and the atlas unset.
			switch (type)
			{
				case ShopButtonType.Normal:
				case ShopButtonType.Price:
					Width = 190;
					Height = 40;
					_atlas = _shopMenu.AtlasButton;
					break;
				case ShopButtonType.Big:
					Width = 230;
					Height = 55;
					_atlas = _shopMenu.AtlasBigButton;
					break;
				case ShopButtonType.Tab:
					Width = 190;
					Height = 50;
					_atlas = _shopMenu.AtlasTabButton;
					break;
				case ShopButtonType.TabSmall:
					Width = 158;
					Height = 50;
					_atlas = _shopMenu.AtlasTabButtonSmall;
					break;
				default:
					break;
			}
		}

		public void Update(float elapsedTime)
		{
			if (ParentTransformation != null)
			{
				// Takes the parent's color, and so its fade alpha, before anything else.
				Color = ParentTransformation.Color;
			}

			ResetPrecalculations();
			if (!IsVisible) return;
			Utils.ChangeValueToTarget(ref _pressTimer, 0, 20 * elapsedTime);
			ResetPrecalculations();

			if (IsInputEnabled)
			{
				if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse)
				{
					// The hit box is centered horizontally on the button and starts 5 below the
					// top of frame 0, as given by that frame's pivot.
					if (_shopMenu.Cursor.IsInRect(WorldPosition.X - Width / 2, WorldPosition.Y - _atlas.GetFramePivot(0).Y + 5, Width, Height))
					{
						if (!IsDenied && !IsDisabled) _shopMenu.CursorType = CursorTypeEnum.Select;
						else _shopMenu.CursorType = CursorTypeEnum.Denied;
						if (OnCursorOver != null) OnCursorOver(this);
						Select();
					}
					else
					{
						// Leaving the box drops the selection directly, without going through
						// Unselect.
						IsSelected = false;
					}
				}

				if (IsSelected && _shopMenu.KeyPressed(ShopMenuKeys.Select))
				{
					Click();
				}
			}

			if (IsSelected)
			{
				// The highlight moves 5 per second, so a full fade takes 0.2 seconds.
				Utils.ChangeValueToTarget(ref _highliteFactor, 1, 5 * elapsedTime);
			}
			else
			{
				Utils.ChangeValueToTarget(ref _highliteFactor, 0f, 5 * elapsedTime);
			}

			_priceGlowScale.X += elapsedTime * 5f;
			_priceGlowScale.Y += elapsedTime * 2f;
		}

		protected ShopMenu _shopMenu;
		protected SpriteAtlas _atlas;
		private float _highliteFactor;
		private float _pressTimer;
		private Vector2 _priceGlowScale;

		public void CancelPressEffect()
		{
			_pressTimer = 0;
		}

		public void Click()
		{
			if (OnClick != null) OnClick(this);

			if (HasPressEffectEnabled)
			{
				// The press timer runs from pi down to 0 at 20 per second, about 0.16 seconds,
				// giving one half sine wave for the press bump in Draw.
				_pressTimer = MathHelper.Pi;
			}
		}

		public virtual void Draw(SpriteBatch spriteBatch = null)
		{
			if (!IsVisible) return;
			// Frames 0 and 1 are the normal and highlighted pictures; frames 2 and 3 are their
			// pressed versions.
			int baseA = 0, baseB = 1;
			if (spriteBatch == null) spriteBatch = _shopMenu.SpriteBatchLight;

			if (IsPressed)
			{
				baseA = 2;
				baseB = 3;
			}

			Color textColor;
			var opacity = Color.A / 255f;
			// Text color priority is denied, then pressed, then disabled, then normal, and each
			// scales its alpha by the button's opacity.
			if (IsDenied) textColor = new Color(255, 0, 0, (int)(200 * opacity));
			else if (IsPressed) textColor = new Color(255, 220, 20, (int)(255 * opacity));
			else if (IsDisabled) textColor = new Color(150, 150, 150, (int)(150 * opacity));
			else textColor = new Color(255, 186, 1, (int)(255 * opacity));

			if (Type == ShopButtonType.Price)
			{
				var fluctuate = Utils.Sin(_priceGlowScale.X * 0.7f) * 20;
				Color priceTextColor;
				if (IsDenied)
				{
					priceTextColor = new Color((int)(235 * opacity + fluctuate), 0, 0, 255 * opacity);
				}
				else
				{
					priceTextColor = new Color(0, (int)(200 * opacity + fluctuate), (int)(235 * opacity + fluctuate), 255 * opacity);
				}

				// A negative price hides both the glow and the price text.
				if (PriceValue >= 0)
				{
					var priceGlowTransformation = new Transformation(WorldTransformation);
					priceGlowTransformation.Position.Y += 35;
					priceGlowTransformation.Scale = new Vector2(
						0.9f + Utils.Sin(_priceGlowScale.X) * 0.1f,
						0.99f + Utils.Sin(_priceGlowScale.X) * 0.01f
					);
					_shopMenu.AtlasButtonPriceGlow.DrawFrame(spriteBatch, IsDenied ? 1 : 0, new Color(255, 255, 255, (int)(200 * opacity + Utils.Sin(_priceGlowScale.X * 0.8f) * 20)), priceGlowTransformation, BlendModeEnum.Additive);

					_shopMenu.FontDefault.Write(
						spriteBatch,
						$"✐ {Utils.FormatMoney(PriceValue)}",
						priceGlowTransformation.Position.X,
						priceGlowTransformation.Position.Y - 16,
						ShopMenu.FONT_SCALE_LABEL_SMALL,
						priceTextColor,
						TextAlign.Center,
						0,
						1f,
						-1,
						BlendModeEnum.Additive
					);
				}
			}

			float scale;
			Color color;
			if (_pressTimer > 0)
			{
				// At mid press, where the sine is 1, the button shifts 2 units right and down and
				// darkens by 25%. The alpha is then restored, so only the RGB dims.
				scale = Utils.Sin(_pressTimer) * 2;
				color = Color * (1 - 0.25f * Utils.Sin(_pressTimer));
				color.A = Color.A;
			}
			else
			{
				scale = 0;
				color = Color;
			}

			var transformation = new Transformation(WorldTransformation);
			transformation.Position += new Vector2(scale);

			// Cross-fade: the base frame is drawn until the button is fully highlighted, and the
			// highlighted frame is drawn with its alpha times the factor.
			if (_highliteFactor < 1f)
			{
				_atlas.DrawFrame(spriteBatch, baseA, color, transformation);
			}
			if (_highliteFactor > 0)
			{
				_atlas.DrawFrame(spriteBatch, baseB, new Color(color, (int)(color.A * _highliteFactor)), transformation);
			}

			if (Caption != null)
			{
				_shopMenu.FontDefault.Write(
					spriteBatch,
					(CaptionSymbol != null ? CaptionSymbol + " " : "") + Caption,
					transformation.Position.X,
					transformation.Position.Y - (IsPressed ? 18.5f : 20.5f) * CaptionScale.Y * Options.FontScale,
					CaptionScale * Options.FontScale,
					textColor,
					TextAlign.Center
				);
			}

			if (Label != null)
			{
				var p = new Vector2(WorldPosition.X, WorldPosition.Y) + LabelOffset;
				var text = Label + ":";
				_shopMenu.FontDefault.Write(spriteBatch, text, p.X, p.Y, LabelScale, new Color(LabelColor, Color.A / 255f));
			}
			
		}
	}
}
