/*
 * Base popup dialog whose background fades in and out. Show and Hide only switch the state to
 * Showing or Hiding. Update then moves _alpha toward 255 or 0 by 2000 per unit of elapsedTime and
 * settles on Visible or Hidden once the target is reached. Draw renders the popup atlas frame with
 * the resulting alpha.
 */
using System.Resources;
using System.Xml.Serialization;
using SyreVel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.Menu
{
	// PopupDialog
	public class PopupDialog : ShopMenuSection
	{
		public ShopMenuState State;
	
		protected ShopMenu _shopMenu;
		protected SpriteAtlas _atlasBgr;
		protected float _alpha;
	
		public PopupDialog(ShopMenu shopMenu)
		{
			_shopMenu = shopMenu;
		}
	
		public virtual void Init()
		{
			_atlasBgr = _shopMenu.AtlasPopupDialog;
			_alpha = 0;
	
			SetState(ShopMenuState.Hidden);
		}
	
		/// <summary>
		/// Jumps straight to a state. Only Hidden and Visible set _alpha; Showing and Hiding keep
		/// the current value.
		/// </summary>
		public virtual void SetState(ShopMenuState state)
		{
			switch (state)
			{
				case ShopMenuState.Hidden:
					_alpha = 0;
					break;
	
				case ShopMenuState.Visible:
					_alpha = 255;
					break;
			}
	
			Color = new Color(Color, _alpha);
			State = state;
		}
	
		public virtual void Show()
		{
			// Ignored while already showing or visible, so a repeated Show does not restart the
			// fade.
			if (State != ShopMenuState.Showing && State != ShopMenuState.Visible)
			{
				State = ShopMenuState.Showing;
			}
		}
	
		public virtual void Hide()
		{
			if (State == ShopMenuState.Showing || State == ShopMenuState.Visible)
			{
				// The hide sound plays only when a fade-out actually starts.
				State = ShopMenuState.Hiding;
				GameCore.PlaySound("menu_yesno_hide", 100, 0);
			}
		}
	
		public virtual void Update(float elapsedTime)
		{
			GameCore.UseShopLightMaps = true;
	
			switch (State)
			{
				case ShopMenuState.Showing:
					// With elapsedTime 0.05 the step is 100, so a fade from 0 takes about three
					// updates to reach 255.
					if (Utils.ChangeValueToTarget(ref _alpha, 255, elapsedTime * 2000))
					{
						State = ShopMenuState.Visible;
					}
					break;
	
				case ShopMenuState.Hiding:
					if (Utils.ChangeValueToTarget(ref _alpha, 0, elapsedTime * 2000))
					{
						State = ShopMenuState.Hidden;
					}
					break;
	
				case ShopMenuState.Visible:
					_alpha = 255;
					break;
	
				case ShopMenuState.Hidden:
					_alpha = 0;
					break;
			}
	
			// The alpha computed above becomes the dialog color that Draw passes to the atlas.
			Color = new Color(255, 255, 255, (int)_alpha);
		}
	
		public virtual void Draw()
		{
			GameCore.EffectLight.SetLightFactor(0, 1, 0);
			GameCore.EffectLight.SetLightMaps(true);
			GameCore.EffectLight.SetShadowFactor(0);
	
			_atlasBgr.DrawFrame(_shopMenu.SpriteBatchLight, 0, Color, this, BlendModeEnum.Normal);
		}
	}
	
}
