/*
 * Drives the shop's ship customization panel, which holds eight horizontal sliders. Each slider is
 * tied to a hero part choice, to the camouflage list or to the side parts' horizontal offset.
 * Values flow both ways. SetValuesByHeroPartChoices copies the hero's current state into the
 * sliders. The OnSetValue handler writes a changed slider back into the part choices or part map
 * and rebuilds the shop ships. Each Update first handles key navigation, then repositions the
 * sliders and rebuilds the cursor, drag and activated indices from their flags. ShopComponent is
 * an abstract base that carries selection and activation flags, a group index and a select sound.
 */
using System;
using System.Linq;
using SyreVel;
using SyreVel.Menu;
using SyreVel.JnG;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.Menu
{
	// PanelShipParams
	public class PanelShipParams : ShopMenuPanel
	{
		/// <summary>
		/// Index of the selected slider, or -1 for none. Update clears it and rebuilds it every
		/// frame from the sliders' IsSelected flags.
		/// </summary>
		public int CursorSliderIndex;
		/// <summary>
		/// Index of the slider being dragged, or -1 when none. It is rebuilt each Update from
		/// IsDragSelected.
		/// </summary>
		public int CursorDragSliderIndex;
		/// <summary>
		/// Index of the activated slider, or -1 when none. SelectSlider and ParseInput test it, and
		/// Update rebuilds it from IsActivated.
		/// </summary>
		public int ActivatedSliderIndex;
	
		/// <summary>
		/// Eight sliders indexed by the numeric ShipSliderEnum value. Each slider's GroupIndex
		/// holds the same index, so the shared handlers can map a slider back to its role.
		/// </summary>
		private HorizontalSlider[] _sliderArray;
		private SpriteAtlas _atlasTopTV;
	
		public PanelShipParams(ShopMenu shopMenu)
			: base(shopMenu)
		{
			_atlasTopTV = GameCore.GetSpriteAtlas("shop_price_tv", true);
			_sliderArray = new HorizontalSlider[8];
			for (int i = 0; i < _sliderArray.Length; i++)
			{
				_sliderArray[i] = new HorizontalSlider(_shopMenu);
	
				// Only sliders backed by a hero part choice get a part id. SidePos and Camouflage
				// set their ranges directly instead.
				string partId = null;
				switch ((ShipSliderEnum)i)
				{
					case ShipSliderEnum.Body:
						partId = "body";
						break;
	
					case ShipSliderEnum.Nose:
						partId = "body/nose";
						break;
	
					case ShipSliderEnum.Side:
						partId = "body/side_front";
						break;
	
					case ShipSliderEnum.SidePos:
						// Side position runs from 0 to 100 as a percentage, which is later divided
						// by 100 into the offset fraction kept in the part map.
						_sliderArray[i].LabelValueOffset = 0;
						_sliderArray[i].MaxValue = 100;
						break;
	
					case ShipSliderEnum.Engine:
						partId = "body/jet";
						break;
	
					case ShipSliderEnum.Wings:
						partId = "body/side_front/wing";
						break;
	
					case ShipSliderEnum.Rudder:
						partId = "body/rudder";
						break;
	
					case ShipSliderEnum.Camouflage:
						// The camouflage value indexes HeroCamouflageIdList directly, so the range
						// ends at its last index.
						_sliderArray[i].MaxValue = GameJnG.HeroCamouflageIdList.Count - 1;
						break;
				}
	
				if (partId != null)
				{
					HeroPartChoice choice;
					if (GameJnG.HeroPartChoices.TryGetValue(partId, out choice) == true)
					{
						// The slider runs from 0 to the last item index, so ItemCount 5 gives
						// 0..4. A failed lookup leaves MaxValue at the slider's default and only
						// logs an error.
						_sliderArray[i].MaxValue = choice.ItemCount - 1;
					}
					else
					{
						GameCore.LogErr("Unable to find hero part choice '{0}' for ship param slider", partId);
					}
				}
	
				// Handlers receive only the slider, so GroupIndex is how they tell which part it
				// controls.
				_sliderArray[i].GroupIndex = i;
				_sliderArray[i].OnActivate += ActivateSlider;
				_sliderArray[i].OnSetValue += DoOnSetSliderValue;
			}
	
			Init();
		}
	
		/// <summary>
		/// Assigns localized labels. The constructor does not call this, so labels stay unset until
		/// it is called.
		/// </summary>
		public void SetTexts()
		{
			for (int i = 0; i < _sliderArray.Length; i++)
			{
				switch ((ShipSliderEnum)i)
				{
					case ShipSliderEnum.Body:
						_sliderArray[i].Label = TextBundle.GetText("ship_param_body");
						break;
					case ShipSliderEnum.Nose:
						_sliderArray[i].Label = TextBundle.GetText("ship_param_nose");
						break;
					case ShipSliderEnum.Side:
						_sliderArray[i].Label = TextBundle.GetText("ship_param_side");
						break;
					case ShipSliderEnum.SidePos:
						_sliderArray[i].Label = TextBundle.GetText("ship_param_side_position");
						break;
					case ShipSliderEnum.Engine:
						_sliderArray[i].Label = TextBundle.GetText("ship_param_engine");
						break;
					case ShipSliderEnum.Wings:
						_sliderArray[i].Label = TextBundle.GetText("ship_param_wings");
						break;
					case ShipSliderEnum.Rudder:
						_sliderArray[i].Label = TextBundle.GetText("ship_param_rudder");
						break;
					case ShipSliderEnum.Camouflage:
						_sliderArray[i].Label = TextBundle.GetText("ship_param_camouflage");
						break;
				}
			}
		}
	
		/// <summary>
		/// Resyncs slider values from the current hero, passing false for bCallEvents as Show does.
		/// </summary>
		public void OnSwapHero()
		{
			SetValuesByHeroPartChoices(false);
		}
	
		/// <summary>
		/// Works in the reverse direction of DoOnSetSliderValue: it reads each part choice's
		/// ItemIndex, the hero's camouflage index and the side_front offset into the sliders,
		/// handing bCallEvents to each SetValue. Side reads only the front choice, because
		/// DoOnSetSliderValue always sets front and back to the same index.
		/// </summary>
		public void SetValuesByHeroPartChoices(bool bCallEvents)
		{
			for (int i = 0; i < _sliderArray.Length; i++)
			{
				string partId = null;
				ShipSliderEnum shipSlider = (ShipSliderEnum)i;
				switch (shipSlider)
				{
					case ShipSliderEnum.Body:
						partId = "body";
						break;
	
					case ShipSliderEnum.Nose:
						partId = "body/nose";
						break;
	
					case ShipSliderEnum.Side:
						partId = "body/side_front";
						break;
	
					case ShipSliderEnum.Wings:
						partId = "body/side_front/wing";
						break;
	
					case ShipSliderEnum.Rudder:
						partId = "body/rudder";
						break;
	
					case ShipSliderEnum.Engine:
						partId = "body/jet";
						break;
	
					case ShipSliderEnum.Camouflage:
						_sliderArray[i].SetValue(_shopMenu.MyHero.GetCamouflageIndex(), bCallEvents);
						break;
	
					case ShipSliderEnum.SidePos:
						float tmpOffsetX;
						// The offset is stored as a fraction, and only side_front is read because
						// both sides are always written together.
						if (_shopMenu.MyHero.MyShip.PartMap.PartOffsetXPercentages.TryGetValue("side_front", out tmpOffsetX))
						{
							// The offset is rounded to two decimals, then scaled and rounded
							// again. For example, 0.297 becomes 0.30, which becomes slider value
							// 30.
							int value = (int)Math.Round(Math.Round(tmpOffsetX, 2) * 100);
							_sliderArray[i].SetValue(value, bCallEvents);
						}
						else
						{
							// With no stored offset, the slider defaults to 30 and 0.3 is written
							// to both side parts, so the part map matches the slider.
							_sliderArray[i].SetValue(30, bCallEvents);
							_shopMenu.MyHero.MyShip.PartMap.PartOffsetXPercentages["side_front"] = (((float)_sliderArray[i].Value) / 100f);
							_shopMenu.MyHero.MyShip.PartMap.PartOffsetXPercentages["side_back"] = (((float)_sliderArray[i].Value) / 100f);
						}
						break;
				}
	
				if (partId != null)
				{
					HeroPartChoice choice;
					if (GameJnG.HeroPartChoices.TryGetValue(partId, out choice) == true)
					{
						// A part id mapped to null leaves this slider unchanged and logs nothing.
						if (choice != null)
						{
							_sliderArray[i].SetValue(choice.ItemIndex, bCallEvents);
						}
					}
					else
					{
						GameCore.LogErr("Unable to find hero part choice '{0}' for slider {1} value.", partId, i);
					}
				}
			}
		}
	
		/// <summary>
		/// Handles OnSetValue for every slider. It maps the slider back through GroupIndex and
		/// writes its value into the matching part choice, camouflage skin id or side offsets. It
		/// then rebuilds the shop ships when the look changed. Camouflage changes are silent; every
		/// other slider plays the option-set sound.
		/// </summary>
		private void DoOnSetSliderValue(HorizontalSlider slider)
		{
			HeroPartChoice choice = null;
			HeroPartChoice choice2 = null;
			bool bNotifyHeroChange = false;
			ShipSliderEnum shipSlider = (ShipSliderEnum)slider.GroupIndex;
			switch (shipSlider)
			{
				case ShipSliderEnum.Body:
					choice = GameJnG.GetHeroPartChoiceById("body");
					break;
	
				case ShipSliderEnum.Nose:
					choice = GameJnG.GetHeroPartChoiceById("body/nose");
					break;
	
				case ShipSliderEnum.Side:
					choice = GameJnG.GetHeroPartChoiceById("body/side_front");
					// Side and Wings move the front and back choices to the same index, keeping
					// both sides on the same item.
					choice2 = GameJnG.GetHeroPartChoiceById("body/side_back");
					break;
	
				case ShipSliderEnum.Wings:
					choice = GameJnG.GetHeroPartChoiceById("body/side_front/wing");
					choice2 = GameJnG.GetHeroPartChoiceById("body/side_back/wing");
					break;
	
				case ShipSliderEnum.Rudder:
					choice = GameJnG.GetHeroPartChoiceById("body/rudder");
					break;
	
				case ShipSliderEnum.Engine:
					choice = GameJnG.GetHeroPartChoiceById("body/jet");
					break;
	
				case ShipSliderEnum.Camouflage:
					_shopMenu.MyHero.MyShip.PartMap.SkinId = GameJnG.HeroCamouflageIdList[slider.Value];
					bNotifyHeroChange = true;
					break;
	
				case ShipSliderEnum.SidePos:
					// A slider value of 30 becomes 0.3 for both side parts before the hero
					// refreshes its side offsets and state.
					_shopMenu.MyHero.MyShip.PartMap.PartOffsetXPercentages["side_front"] = (((float)slider.Value) / 100f);
					_shopMenu.MyHero.MyShip.PartMap.PartOffsetXPercentages["side_back"] = (((float)slider.Value) / 100f);
					_shopMenu.MyHero.ActualizeSideOffsets();
					_shopMenu.MyHero.UpdateState(3);
					break;
			}
	
			// Update part map
			if (choice != null)
			{
				// The choices are updated first, then all of them are applied to the part map in
				// one pass.
				choice.SetItemIndex(slider.Value);
				if (choice2 != null)
				{
					choice2.SetItemIndex(slider.Value);
				}
				GameJnG.ApplyHeroPartChoicesToPartMap(_shopMenu.MyHero.MyShip.PartMap);
				bNotifyHeroChange = true;
			}
			else if (_shopMenu.MyHero.MyShip.PartMap != null)
			{
				// Reached by Camouflage, by SidePos, or by a part lookup that returned null; it
				// re-applies the X offsets to the big ship object.
				_shopMenu.MyHero.MyShip.PartMap.ApplyOffsetXToAllParts(_shopMenu.BigShip.MyObject);
			}
	
			// Have to re-create shop ship components
			if (bNotifyHeroChange == true)
			{
				// Both ship views are rebuilt from the hero: the small ship at its current world
				// position, then the big preview ship.
				_shopMenu.MyHero.CreateSmallShip(null, _shopMenu.MyHero.MyObject.WorldPosition);
				_shopMenu.BigShip.Init(_shopMenu.MyHero);
			}
	
			if (slider.GroupIndex != (int)ShipSliderEnum.Camouflage)
			{
				GameCore.PlaySound("menu_option_set", 100, 0);
			}
		}
	
		/// <summary>
		/// Deactivates every slider except the given one, and null deactivates them all. Focus
		/// moves here only for a real slider, so the internal calls with null leave focus alone.
		/// </summary>
		public void ActivateSlider(HorizontalSlider slider)
		{
			if (slider != null)
			{
				_shopMenu.ChangeFocus(this);
			}
	
			for (int i = 0; i < _sliderArray.Length; i++)
			{
				if (_sliderArray[i] != slider)
				{
					_sliderArray[i].IsActivated = false;
				}
			}
		}
	
		public override void CancelCursorSelection()
		{
			base.CancelCursorSelection();
			// Unselects every slider without taking focus, since index -1 skips the focus change,
			// then deactivates them all.
			SelectSlider(-1);
			ActivateSlider(null);
		}
	
		/// <summary>
		/// Scans top to bottom for the first slider whose world Y is at least sliderY, falling back
		/// to the last slider. With slider Y values 230, 330, 430 and so on, a sliderY of 300
		/// selects index 1, and anything past the last slider selects index 7.
		/// </summary>
		public void SelectSliderByY(float sliderY)
		{
			int selectedSlider = _sliderArray.Length - 1;
			for (int i = 0; i < _sliderArray.Length; i++)
			{
				if (_sliderArray[i].WorldPosition.Y >= sliderY)
				{
					selectedSlider = i;
					break;
				}
			}
			SelectSlider(selectedSlider);
		}
	
		public void SelectSlider(int index)
		{
			// A real selection takes focus and clears the cursor in the big ship slot set and the
			// shop menu. An index of -1 only unselects.
			if (index >= 0)
			{
				_shopMenu.ChangeFocus(this);
				_shopMenu.BigShipSlotSet.CancelCursorSelection();
				_shopMenu.CancelCursorSelection();
			}
	
			for (int i = 0; i < _sliderArray.Length; i++)
			{
				if (i == index)
				{
					_sliderArray[i].Select();
					CursorSliderIndex = i;
				}
				else
				{
					_sliderArray[i].Unselect();
				}
			}
	
			// Moving to a different slider while one is activated deactivates all sliders, so
			// activation does not stay behind the cursor.
			if (ActivatedSliderIndex >= 0 && index >= 0 && ActivatedSliderIndex != index)
			{
				ActivateSlider(null);
			}
		}
	
		public override void Init()
		{ 
			base.Init();
			// Starts at the X that Hide targets, 400 units right of the X that Show targets.
			Position = new Vector2(2320, 0);
			_atlasFrame = GameCore.GetSpriteAtlas("shop_panel", true);
			_atlasBackground = GameCore.GetSpriteAtlas("shop_panel_bgr", true);
		}
	
		public override void Show(float showDelay)
		{
			base.Show(showDelay);
	
			// Indices are cleared on each show, and the sliders are resynced from the hero with
			// bCallEvents false.
			CursorSliderIndex = -1; 
			CursorDragSliderIndex = -1;
			ActivatedSliderIndex = -1;
	
			TargetPosition = new Vector2(1920, 0);
	
			SetValuesByHeroPartChoices(false);
		}
	
		public override void Hide()
		{
			base.Hide();
	
			TargetPosition = new Vector2(2320, 0);
		}
	
		private void ParseInput()
		{	
			// Keys are read only while this panel has focus, and Update skips this call entirely
			// while a popup is visible.
			if (_shopMenu.FocusSection == this)
			{
				if (_shopMenu.KeyPressed(ShopMenuKeys.MoveUp))
				{
					// Up stops at the first slider. With no selection (-1), neither Up nor Down
					// moves the cursor.
					if (CursorSliderIndex > 0)
					{
						SelectSlider(CursorSliderIndex-1);
					}
				}
				else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveDown))
				{
					if (CursorSliderIndex >= 0 && CursorSliderIndex < (_sliderArray.Length-1))
					{
						SelectSlider(CursorSliderIndex+1);
					}
				}
	
				// Left leaves the panel only when no slider is activated. Sliders 0 and 1, or no
				// selection (-1), go to top button 2; lower sliders go to the test range button.
				if (ActivatedSliderIndex < 0 && HasFocus == true && _shopMenu.KeyPressed(ShopMenuKeys.MoveLeft))
				{
					if (CursorSliderIndex < 2)
					{
						_shopMenu.PanelTopButtons.SelectButton(2, true);
					}
					else
					{
						_shopMenu.SelectTestRangeButton();
					}
				}
			}
		}
	
		public override void Update(float elapsedTime)
		{ 
			// A hidden panel skips the base update, input handling and slider updates.
			if (State == ShopMenuState.Hidden)
			{
				return;
			}
	
			base.Update(elapsedTime);
	
			if (_shopMenu.IsAnyPopupMenuVisible == false)
			{
				ParseInput();
			}
	
			// Position and update components
			CursorSliderIndex = -1;
			ActivatedSliderIndex = -1;
			CursorDragSliderIndex = -1;
			// Sliders stack 100 units apart, starting 230 below the panel origin and 162 left of
			// it, so index 3 sits at Position.Y + 530. Any selected, dragged or activated slider
			// pulls focus to this panel.
			for (int i = 0; i < _sliderArray.Length; i++)
			{
				HorizontalSlider slider = _sliderArray[i];
				slider.Position = new Vector2(Position.X - 162, Position.Y + 230 + i * 100);
				// Slider input is disabled while a popup is open.
				slider.IsInputEnabled = !_shopMenu.IsAnyPopupMenuVisible;
				slider.Update(elapsedTime);
	
				if (slider.IsSelected == true && CursorSliderIndex != i)
				{
					CursorSliderIndex = i;
					_shopMenu.ChangeFocus(this);
				}
				if (slider.IsDragSelected == true && CursorDragSliderIndex != i)
				{
					CursorDragSliderIndex = i;
					_shopMenu.ChangeFocus(this);
				}
				if (slider.IsActivated == true && ActivatedSliderIndex != i)
				{
					ActivatedSliderIndex = i;
					_shopMenu.ChangeFocus(this);
				}
			}
		}
	
		public override void Draw()
		{ 
			if (State == ShopMenuState.Hidden)
			{
				return;
			}
	
			_shopMenu.SpriteBatchBegin(true);
	
			// Draw order is the background, then the sliders, then frame atlas frames 0 to 4, so
			// the frame is drawn over the sliders.
			_atlasBackground.DrawFrame(_shopMenu.SpriteBatchLight, 0, Color.White, this, BlendModeEnum.Default);
	
			for (int i = 0; i < _sliderArray.Length; i++)
			{
				_sliderArray[i].Draw();
			}
	
			_spriteRenderer.SetAtlas(_atlasFrame, null);
			int start = 0;
			int end = 4;
			for (int i = start; i <= end; i++)
			{
				_spriteRenderer.Frame = i;
				_spriteRenderer.Draw(this, _shopMenu.SpriteBatchLight, BlendModeEnum.Normal);
			}
	
			// Titles
			Transformation tr = Transformation.CreateByPosition(Position + new Vector2(-158, 45));
			// The title is centred at Position + (-158, 45) and raised by 11 units per font scale
			// step.
			_shopMenu.FontDefault.Write(
				_shopMenu.SpriteBatchLight,
				TextBundle.GetText("game_menu_customize_ship"),
				tr.Position.X,
				tr.Position.Y - 11 * Options.FontScale,
				ShopMenu.FONT_SCALE_PRICE_TV,
				null,
				TextAlign.Center,
				0,
				1,
				-1,
				BlendModeEnum.Normal);
	
			_shopMenu.SpriteBatchEnd(true);
		}
	}
	
	/// <summary>
	/// Abstract base for shop widgets. Handlers use GroupIndex to identify a widget, and
	/// SelectSoundId is optional.
	/// </summary>
	public abstract class ShopComponent : Transformation
	{
		public bool IsSelected;
		public bool IsActivated;
	
		public string SelectSoundId;
		public int GroupIndex;
	
		protected ShopMenu _shopMenu;
	
		public abstract void Draw();
	
		public ShopComponent(ShopMenu shopMenu)
		{
			_shopMenu = shopMenu;
		}
	
		/// <summary>
		/// The sound plays only on the change from unselected to selected, so repeated Select calls
		/// stay silent. A null SelectSoundId means no sound.
		/// </summary>
		public virtual void Select()
		{
			if (IsSelected == false)
			{
				if (SelectSoundId != null)
				{
					GameCore.PlaySound(SelectSoundId, 100, 0);
				}
				IsSelected = true;
			}
		}
	
		public virtual void Unselect()
		{
			if (IsSelected == true)
			{
				IsSelected = false;
			}
		}
	
		public virtual void Update(float elapsedTime)
		{ 
			// Calls ResetPrecalculations each frame, then copies the parent's color, so a child
			// follows its parent's tint and alpha.
			ResetPrecalculations();
	
			// Inherit parent's color
			if (ParentTransformation != null)
			{
				Color = ParentTransformation.Color;
			}
		}
	}
}
