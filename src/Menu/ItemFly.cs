using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using SyreVel.JnG;

namespace SyreVel.Menu
{
	/// <summary>
	/// Movable Transformation.
	/// Handle Item movements between slots
	/// </summary>
	public class ItemFly: Transformation
	{
		#region Variables
		public HeroItem MyItem;
		public Vector2 TargetPosition;

		ShopMenu _shopMenu;
		int _targetCargoSlotIndex;
		float _moveSpeed;
		#endregion Variables

		#region Init
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="shopMenu"></param>
		public ItemFly(ShopMenu shopMenu)
		{
			_shopMenu = shopMenu;
		}
		#endregion Init

		#region Methods
		/// <summary>
		/// Returns the on-screen slot centre the item currently sits in, chosen by its Place. Falls
		/// back to Vector2.Zero when the item or its place is null, or the place matches no case,
		/// so the fly then starts at the top-left corner.
		/// </summary>
		private Vector2 GetStartPositionByItem(HeroItem item)
		{
			if (item != null && item?.Place != null)
			{
				switch (item.Place)
				{
					case ItemPlaceEnum.InHeroSlot:
						return _shopMenu.BigShipSlotSet.SlotArray[(int)item.MySlot.SlotType].WorldPosition;
					case ItemPlaceEnum.InCargo:
						return _shopMenu.PanelCargo.GetSlotPosition(item.CargoIndex);
					case ItemPlaceEnum.InShop:
						return _shopMenu.PanelShop.GetSlotPosition(item);
				}
			}
			
			return Vector2.Zero;
		}
		/// <summary>
		/// Start item fly animation To Cargo.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="targetCargoSlotIndex"></param>
		public void StartToCargo(HeroItem item, int targetCargoSlotIndex)
		{
			MyItem = item;
			_targetCargoSlotIndex = targetCargoSlotIndex;
			Position = GetStartPositionByItem(item);
			
			TargetPosition = _shopMenu.PanelCargo.GetSlotPosition(_targetCargoSlotIndex);
			
			// Speed scales with distance so long and short flights take similar time: 100 px gives
			// 500, raised to 700; 400 px gives 2000; anything past 700 px is capped at 3500.
			_moveSpeed = Utils.Clamp((TargetPosition - Position).Length() * 5, 700, 3500);
			GameCore.PlaySound("menu_item_move", 100);
		}
		// <summary>
		/// Start item fly animation to Hero slot.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="slotType"></param>
		public void StartToHeroSlot(HeroItem item, HeroSlotEnum slotType)
		{
			MyItem = item;
			// -1 marks "not heading to cargo", so Update leaves TargetPosition as set here instead
			// of recomputing it from a cargo slot.
			_targetCargoSlotIndex = -1;
			Position = GetStartPositionByItem(item);
			TargetPosition = _shopMenu.BigShipSlotSet.SlotArray[(int)slotType].WorldPosition;
			
			_moveSpeed = Utils.Clamp((TargetPosition - Position).Length() * 5, 700, 3500);
			GameCore.PlaySound("menu_item_move", 100);
		}
		// <summary>
		/// Start item fly animation to Shop.
		/// </summary>
		/// <param name="item"></param>
		public void StartToShop(HeroItem item)
		{
			MyItem = item;
			_targetCargoSlotIndex = -1;
			Position = GetStartPositionByItem(item);

			// TargetPosition is not set here; Update recomputes it every frame from the shop slot
			// because the item's Place is InShop.
			_moveSpeed = Utils.Clamp((TargetPosition - Position).Length() * 5, 700, 3500);
		}
		/// <summary>
		/// Update
		/// </summary>
		/// <param name="elapsedTime"></param>
		public void Update(float elapsedTime)
		{
			if (MyItem != null)
			{
				//calculate TargetPosition
				if (MyItem.Place == ItemPlaceEnum.InShop)
				{
					if (_shopMenu.CurrentScreen == ShopScreenEnum.Shop)
					{
						TargetPosition = _shopMenu.PanelShop.GetSlotPosition(_shopMenu.PanelShop.GetSlotIndex(MyItem));
					}
					else
					{
						TargetPosition = new Vector2(1970, Position.Y);
					}
				}
				else if (_targetCargoSlotIndex >= 0)
				{
					if (_shopMenu.CurrentScreen == ShopScreenEnum.Shop)
					{
						TargetPosition = _shopMenu.PanelCargo.GetSlotPosition(_targetCargoSlotIndex);
						// Keeps cargo targets no lower than y 950.
						TargetPosition.Y = Math.Min(950, TargetPosition.Y);
					}
					else
					{
						TargetPosition = new Vector2(-50, Position.Y);
					}
				}
				// Bounds the target to x -50..1920 and y 0..1080, so the off-screen 1970 target
				// becomes 1920.
				TargetPosition = Utils.Clamp(TargetPosition, new Vector2(-50, 0), new Vector2(1920, 1080));
				//calculate speed
				_moveSpeed = Utils.Clamp((TargetPosition - Position).Length() * 5, 2000, 3500);
				//change position
				bool arrived = Utils.ChangeValueToTarget(ref Position, TargetPosition, _moveSpeed * elapsedTime);
				if (arrived)
				{
					// Clearing MyItem ends the fly; ItemFlySet.Update removes it from the list on
					// its next pass.
					MyItem = null;
					_shopMenu.ItemFlySet.PlayPlaceSound();
				}
			}
		}
		/// <summary>
		/// Draw
		/// </summary>
		public void Draw()
		{
			var color = new Color(255, 255, 255, 255);
			if (MyItem != null && MyItem.Data.IconAtlas != null)
			{
				_shopMenu.SpriteBatchBegin(true);
				MyItem.Data.IconAtlas.DrawFrame(_shopMenu.SpriteBatchLight, MyItem.GetIconFrame(), color, this, BlendModeEnum.Default);
				_shopMenu.SpriteBatchEnd(true);
			}
		}
		#endregion Methods
	}



	/// <summary>
	/// Set of Item Flies
	/// </summary>
	public class ItemFlySet
	{
		#region Variables
		public float PlaceSoundTimer;

		List<ItemFly> _flyList;
		ShopMenu _shopMenu;
		#endregion Variables

		#region Init
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="shopMenu"></param>
		public ItemFlySet(ShopMenu shopMenu)
		{
			_shopMenu = shopMenu;
			_flyList = new List<ItemFly>();
		}
		#endregion Init

		#region Methods
		public bool Contains(HeroItem item)
		{
			//search for item used in Fly set
			foreach (var itemFly in _flyList)
			{
				if (itemFly.MyItem == item)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Returns the existing fly for this item, or adds a new one to the list.
		/// </summary>
		private ItemFly GetItemFlyForItem(HeroItem item)
		{
			//search for item used in Fly set
			foreach (var itemFly in _flyList)
			{
				if (itemFly.MyItem == item)
				{
					return itemFly;
				}
			}

			//item not used in ItemFly already, create new ItemFly in List
			var newItemFly = new ItemFly(_shopMenu);
			_flyList.Add(newItemFly);
			return newItemFly;
		}
		/// <summary>
		/// PlaceSoundTimer limits the place sound to once per 0.1 s, so several items landing in
		/// one frame play it only once.
		/// </summary>
		public void PlayPlaceSound()
		{
			if (PlaceSoundTimer <= 0)
			{
				GameCore.PlaySound("menu_item_place", 100);
				PlaceSoundTimer = 0.1f;
			}
		}
		/// <summary>
		/// Start item fly animation To Cargo.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="targetCargoSlotIndex"></param>
		public void StartToCargo(HeroItem item, int targetCargoSlotIndex)
		{
			ItemFly itemFly = GetItemFlyForItem(item);
			itemFly.StartToCargo(item, targetCargoSlotIndex);
		}
		// <summary>
		/// Start item fly animation to Hero slot.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="slotType"></param>
		public void StartToHeroSlot(HeroItem item, HeroSlotEnum slotType)
		{
			ItemFly itemFly = GetItemFlyForItem(item);
			itemFly.StartToHeroSlot(item, slotType);
		}
		public void StartToShop(HeroItem item)
		{
			ItemFly itemFly = GetItemFlyForItem(item);
			itemFly.StartToShop(item);
		}
		/// <summary>
		/// Update
		/// </summary>
		/// <param name="elapsedTime"></param>
		public void Update(float elapsedTime)
		{
			// The timer keeps going down below zero while idle, and any negative value allows the
			// next sound.
			PlaceSoundTimer -= elapsedTime;

			// Goes backwards so RemoveAt does not skip the next entry. A fly that lands this frame
			// is removed on the next Update.
			for (int i = _flyList.Count - 1; i >= 0; i--)
			{
				ItemFly itemFly = _flyList[i];
				if (itemFly.MyItem == null)
				{
					_flyList.RemoveAt(i);
				}
				else
				{
					itemFly.Update(elapsedTime);
				}
			}
		}
		/// <summary>
		/// Draw
		/// </summary>
		public void Draw()
		{
			foreach (var itemFly in _flyList)
			{
				if (itemFly.MyItem != null)
				{
					itemFly.Draw();
				}
			}
		}
		#endregion Methods
	}
}
