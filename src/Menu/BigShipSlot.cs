/*
 * Places one equipment slot over the big ship picture and draws it. Update sets the slot's
 * position each frame from one of the pad positions held by the shop menu's BigShipSlotSet, plus a
 * fixed offset chosen by the slot type. Draw then renders the slot at the resulting world
 * transformation. It shows either the loadout item of the entry currently selected in the info
 * panel, or the slot's own item with its warning overlays.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Menu
{
	public class BigShipSlot : Transformation
	{
		public HeroSlot HeroSlot;

		public BigShipSlot(ShopMenu shopMenu, HeroSlot heroSlot)
		{
			_shopMenu = shopMenu;
			HeroSlot = heroSlot;
			Init();
		}

		ShopMenu _shopMenu;

		public void Init()
		{
		}

		/// <summary>
		/// On the Mia screen no item fits any slot; on other screens the wrapped HeroSlot decides.
		/// </summary>
		public bool IsCompatible(HeroItem item)
		{
			if (_shopMenu.CurrentScreen == ShopScreenEnum.Mia) return false;
			return HeroSlot.IsCompatible(item);
		}

		public void Update(float elapsedTime)
		{
			ResetPrecalculations();

			switch (HeroSlot.SlotType)
			{
				// Slot types without a case keep their previous Position.
				default: break;
				case HeroSlotEnum.top_gun:
					Position = _shopMenu.BigShipSlotSet.FrontGunPadPosition + new Vector2(105, 36);
					break;
				case HeroSlotEnum.front_gun:
					Position = _shopMenu.BigShipSlotSet.FrontGunPadPosition + new Vector2(106 + 35, 71 + 35);
					break;
				case HeroSlotEnum.bottom_gun:
					Position = _shopMenu.BigShipSlotSet.FrontGunPadPosition + new Vector2(105, 71 + 35 + 35 * 2);
					break;
				case HeroSlotEnum.rear_gun:
					Position = _shopMenu.BigShipSlotSet.RearGunPadPosition + new Vector2(33, 45);
					break;
				case HeroSlotEnum.gem_top:
					Position = _shopMenu.BigShipSlotSet.FrontGunPadPosition + new Vector2(22, 37);
					break;
				case HeroSlotEnum.gem_front:
					Position = _shopMenu.BigShipSlotSet.FrontGunPadPosition + new Vector2(57, 71 + 36);
					break;
				case HeroSlotEnum.gem_bottom:
					Position = _shopMenu.BigShipSlotSet.FrontGunPadPosition + new Vector2(22, 71 + 36 + 35 * 2);
					break;
				case HeroSlotEnum.gem_rear:
					Position = _shopMenu.BigShipSlotSet.RearGunPadPosition + new Vector2(34 + 82, 47);
					break;
				case HeroSlotEnum.missile:
					Position = _shopMenu.BigShipSlotSet.HexPadPosition + new Vector2(34 + 48, 34);
					break;
				case HeroSlotEnum.bomb:
					Position = _shopMenu.BigShipSlotSet.HexPadPosition + new Vector2(82, 36 + 35 * 3 + 35);
					break;
				case HeroSlotEnum.primary_device:
					Position = _shopMenu.BigShipSlotSet.HexPadPosition + new Vector2(34, 35 * 2 + 36);
					break;
				case HeroSlotEnum.secondary_device:
					Position = _shopMenu.BigShipSlotSet.HexPadPosition + new Vector2(34 + 95, 35 * 2 + 36);
					break;
				case HeroSlotEnum.equipment_1:
				case HeroSlotEnum.equipment_2:
				case HeroSlotEnum.equipment_3:
				case HeroSlotEnum.equipment_4:
				case HeroSlotEnum.equipment_5:
				case HeroSlotEnum.equipment_6:
					// Equipment slots sit in a row 87 apart, counted from enum value 8; e.g. a
					// value of 10 gives an X offset of 29 + 2 * 87 = 203.
					Position = _shopMenu.BigShipSlotSet.EquipPadPosition + new Vector2(29 + ((int)HeroSlot.SlotType - 8) * 87, 52);
					break;
			}
		}

		public void Draw()
		{
			var atlas = HeroSlot.IsGemType ?
				_shopMenu.AtlasGemSlot :
				_shopMenu.AtlasSlot;

			var selectedItem = _shopMenu.PanelInfo.TVItem;

			// While the info panel shows an item with a loadout, each slot previews that loadout's
			// item for it, or an empty slot if the loadout has no entry, and skips the overlays
			// below.
			if (selectedItem != null && selectedItem.Loadout != null)
			{
				HeroItem itemToDraw = null;
				if (selectedItem.Loadout != null)
				{
					var entry = selectedItem.Loadout.GetEntryForSlot(HeroSlot);
					if (entry != null)
					{
						itemToDraw = new HeroItem(entry.ItemData);
						itemToDraw.Level = entry.ItemLevel;
					}
				}
				// Slot opacity follows the alpha of BigShipSlotSet.Color; e.g. an alpha of 128
				// gives about 0.5.
				_shopMenu.DrawSlot(atlas, WorldTransformation, itemToDraw, _shopMenu.BigShipSlotSet.Color.A / 255f, true);
				return;
			}

			_shopMenu.DrawSlot(atlas, WorldTransformation, HeroSlot.Item, _shopMenu.BigShipSlotSet.Color.A / 255f);

			// Overlay alpha follows the menu's show/hide progress, so the warnings fade with the
			// menu.
			var color = new Color(1f, 1f, 1f, _shopMenu.ShowHidePercentage);

			// Frame 4 marks an item blocked by the same item. Frame 3 below marks a slot that
			// cannot take the item the player has selected, except when that item's ItemType is 0.
			if (HeroSlot.Item != null && HeroSlot.Item.IsBlockedBySameItem)
				atlas.DrawFrame(_shopMenu.SpriteBatchLight, 4, color, WorldTransformation, BlendModeEnum.Default);

			if (_shopMenu.SelectedItem != null && !IsCompatible(_shopMenu.SelectedItem) && _shopMenu.SelectedItem.Data.ItemType != 0)
				atlas.DrawFrame(_shopMenu.SpriteBatchLight, 3, color, WorldTransformation);
		}
	}
}
