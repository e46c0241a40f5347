/*
 * Shows a scrollable, searchable list of PartData entries above a row of numbered toggle buttons
 * for the editor's sets. SetItems loads the entries. OnItemSelect, driven by the base list, builds
 * a preview object; clicking an entry makes it Editor's current part data; and any change to the
 * search field asks Editor to refresh the list. UpdateEditorSetBar hit-tests the set buttons and a
 * trailing '*' toggle, and Draw colours them using the same layout. With a part selected, Ctrl+R
 * replaces the current object with one built from that part.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SyreVel.Editor
{
	class PanelPartDataList : PanelList
	{
		public PartData SelectedPartData { get; private set; }
		private List<PartData> _itemList;
		private TextField _textFieldSearch;
		/// <summary>
		/// Index of the set button under the cursor during the last set-bar update, or -1; Draw
		/// highlights it.
		/// </summary>
		private int _selectedEditorSet;

		/// <summary>
		/// Horizontal spacing and hit width of each set button; buttons are 16 pixels tall.
		/// </summary>
		private const int CLASS_BUTTON_WIDTH = 15;
		public bool _isDarkEffectSelected = false;

		/// <summary>
		/// Valid only after Init has created the search field.
		/// </summary>
		public string SearchValue
		{
			get
			{
				return _textFieldSearch.ValueString;
			}
		}

		public PanelPartDataList(Editor editor, int x, int y, int width, int height)
			: base(editor, x, y, width, height)
		{
			_itemList = new List<PartData>();
		}

		public override void Init()
		{
			base.Init();

			ItemListY = 41;

			_textFieldSearch = new TextField(this);
			_textFieldSearch.Position.X = 7;
			// The search field sits 20 pixels under the title bar, below the 16-pixel set-button
			// row, which starts 1 pixel under the title bar.
			_textFieldSearch.Position.Y = TitleBarHeight + 20;
			_textFieldSearch.Label = null;
			_textFieldSearch.LabelWidth = 0;
			_textFieldSearch.VariableType = VariableTypeEnum.String;
			_textFieldSearch.DefaultTextValue = "";
			_textFieldSearch.FrameColor = new Microsoft.Xna.Framework.Color(150, 150, 160, 200);
			_textFieldSearch.Tooltip = "Search filter";
			_textFieldSearch.Panel = this;
			_textFieldSearch.OnValueChanged += OnSerarchFieldChanged;
		}

		public void SetSearchFocus(bool bIgnoreFirstInput)
		{
			_textFieldSearch.SetFocus(bIgnoreFirstInput);
		}

		public void SetSearchValue(string value)
		{
			_textFieldSearch.SetStringValue(value, true);
			_textFieldSearch.SetFocus(false);
		}

		/// <summary>
		/// Copies the entries, so later changes to the passed list do not affect this panel;
		/// scrolls back to the top and clears the highlighted index.
		/// </summary>
		public void SetItems(List<PartData> list)
		{
			_itemList.Clear();
			_itemList.AddRange(list);

			_firstVisibleItem = 0;
			_currentItemIndex = -1;
			_itemCount = _itemList.Count;
		}

		private void OnSerarchFieldChanged(TextField textField, float delta)
		{
			Editor.RefreshPartDataList();
		}

		protected override void OnItemClick(int itemIndex, GameInput.MouseButton mouseButton, bool doubleClick)
		{
			base.OnItemClick(itemIndex, mouseButton, doubleClick);

			// Indexes _itemList directly, so itemIndex must refer to an existing entry.
			Editor.SetCurrentPartData(_itemList[itemIndex]);
		}

		protected override void OnItemSelect(int itemIndex)
		{
			// Does nothing while the application is inactive. A negative index clears the
			// selection and passes null to CreatePreviewObject.
			if (GameCore.IsApplicationActive == false)
				return;

			if (itemIndex < 0)
			{
				SelectedPartData = null;
				Editor.CreatePreviewObject(null);
			}
			else
			{
				SelectedPartData = _itemList[itemIndex];
				Editor.CreatePreviewObject(SelectedPartData);
			}
		}

		public void SelectPartData()
		{
			// IndexOf yields -1 when the current part is not in the filtered list, so no row is
			// highlighted.
			if (Editor.CurrentPartData == null)
				_currentItemIndex = -1;
			else
				_currentItemIndex = _itemList.IndexOf(Editor.CurrentPartData);
			ShowSelectedItem();
		}

		private void UpdateEditorSetBar()
		{
			int x = 0;
			int y = 0;

			_selectedEditorSet = -1;

			// Button i covers 15 by 16 pixels starting at Position.X + 5 + 15i, just below the
			// title bar; e.g. i = 2 starts at X + 35.
			for (int i = 0; i < Editor.EditorSetEnabledArray.Length; i++)
			{
				x = (int)Position.X + 5 + i * CLASS_BUTTON_WIDTH;
				y = (int)Position.Y + TitleBarHeight + 1;
				if (Editor.SelectedPanel == this && Editor.Cursor.IsInRect(x, y, CLASS_BUTTON_WIDTH, 16))
				{
					Editor.Cursor.Text = string.Format("Select group #{0}", i);
					// Setting DragAction on a press keeps UpdateResize and UpdateDragMove from
					// starting a panel resize or move, because both begin only when DragAction is
					// None.
					Editor.SelectedDragAction = DragAction.OnPanelComponent;
					_selectedEditorSet = i;

					if (GameInput.MousePressed(GameInput.MouseButton.Left))
					{
						Editor.DragAction = DragAction.OnPanelComponent;
						Editor.SetPanelFocus(this);

						// A single click solos the clicked set; a double-click may instead restore
						// all sets.
						if (GameInput.DoubleClick)
						{
							int count = Editor.GetEnabledEditorSetCount();
							// On a double-click, if the clicked set is the only one enabled, or
							// none is enabled, every set not manually disabled is turned on;
							// otherwise only the clicked set stays on.
							if (Editor.EditorSetEnabledArray[i] && count == 1 || count == 0)
							{
								// Turn all sets on
								for (int s = 0; s < Editor.EditorSetEnabledArray.Length; s++)
								{
									if (!Editor.EditorSetManualyDisabledArray[s])
									{
										Editor.EditorSetEnabledArray[s] = true;
									}
								}
							}
							else 
							{
								// Turn all sets off
								for (int s = 0; s < Editor.EditorSetEnabledArray.Length; s++)
								{
									Editor.EditorSetEnabledArray[s] = false;
								}

								// and turn on the selected one
								Editor.EditorSetEnabledArray[i] = true;
							}
						}
						else
						{
							// Turn all sets off
							for (int s = 0; s < Editor.EditorSetEnabledArray.Length; s++)
							{
								Editor.EditorSetEnabledArray[s] = false;
							}

							// and turn on the selected one
							Editor.EditorSetEnabledArray[i] = true;
						}

						Editor.RefreshObjectList();
						Editor.RefreshPartDataList();
					}
					else if (GameInput.MousePressed(GameInput.MouseButton.Right))
					{
						// A right click flips one set and marks it manually disabled when it ends
						// up off, which exempts it from the double-click restore; re-enabling it
						// clears the mark.
						Editor.EditorSetEnabledArray[i] = !Editor.EditorSetEnabledArray[i];
						Editor.EditorSetManualyDisabledArray[i] = !Editor.EditorSetEnabledArray[i];
						Editor.RefreshObjectList();
						Editor.RefreshPartDataList();
					}
				}
			}

			// After the loop, x is the last button's left edge, so the '*' toggle sits 17 pixels
			// further right, 2 pixels past that button's end.
			x += 17;
			if (Editor.SelectedPanel == this && Editor.Cursor.IsInRect(x, y, CLASS_BUTTON_WIDTH, 16))
			{
				_isDarkEffectSelected = true;
				Editor.SelectedDragAction = DragAction.OnPanelComponent;
				Editor.Cursor.Text = "Toggle dark unselected groups";

				if (GameInput.MousePressed(GameInput.MouseButton.Left) || GameInput.MousePressed(GameInput.MouseButton.Right))
				{
					Editor.DragAction = DragAction.OnPanelComponent;
					Editor.DarkDisabledEditorSets = !Editor.DarkDisabledEditorSets;
				}
			}
			else
			{
				_isDarkEffectSelected = false;
			}

			// Leaves a 7-pixel margin on each side, matching the field's X of 7.
			_textFieldSearch.Width = Width - 14;
		}

		public override void ParseInput()
		{
			base.ParseInput();

			// Ctrl+R applies only with a selected part, a tool other than Emiter, a current object
			// and no selection group.
			if (SelectedPartData != null && Editor.CurrentTool != EditorToolEnum.Emiter &&
				Editor.CurrentObject != null && Editor.CurrentSelectionGroup == null)
			{
				if (Editor.KeyPressed(Microsoft.Xna.Framework.Input.Keys.R) && GameInput.ControlDown)
				{
					var oldObject = Editor.CurrentObject;
					// Replaces the current object in place: same layer and position, its path
					// copied, links remapped through the old-to-new map, then the old object
					// destroyed. If no object is created, nothing is destroyed, but
					// SetCurrentObject still receives null.
					var newObject = GameObject.CreateSimilarObject(Editor.CurrentObject, SelectedPartData, Editor.CurrentLayer, Editor.CurrentObject.Position);
					if (newObject != null)
					{
						newObject.Init();
						newObject.LevelInit();
						newObject.MyPath = oldObject.MyPath;
						Dictionary<GameObject, GameObject> objectsDic = new Dictionary<GameObject, GameObject>();
						objectsDic.Add(oldObject, newObject);
						Editor.RecreateLinks(objectsDic, true);
						Editor.CurrentObject.Destroy();
					}
					Editor.SetCurrentObject(newObject);

					Editor.RefreshObjectList();
				}
			}
		}

		public override void Update(float elapsedTime)
		{
			base.Update(elapsedTime);

			// A minimized panel skips the set bar, so _selectedEditorSet and the dark-toggle hover
			// keep their last values.
			if (IsMinimized)
				return;

			UpdateEditorSetBar();
		}

		/// <summary>
		/// Paging keys scroll by one page while no component is selected. Example: 100 items, 20
		/// visible, first item 90. PageDown gives 110, clamped to 80; End gives 80; PageUp from 10
		/// gives 0. Home is ignored while Ctrl is held.
		/// </summary>
		public void AfterUpdate()
		{
			if (Editor.SelectedComponent == null)
			{
				if (Editor.KeyPressed(Microsoft.Xna.Framework.Input.Keys.PageDown))
				{
					_firstVisibleItem += _maxVisibleItems;
					_firstVisibleItem = Utils.Clamp(_firstVisibleItem, 0, _itemCount - _maxVisibleItems);
				}
				else if (Editor.KeyPressed(Microsoft.Xna.Framework.Input.Keys.PageUp))
				{
					_firstVisibleItem -= _maxVisibleItems;
					_firstVisibleItem = Math.Max(0, _firstVisibleItem);
				}
				else if (GameInput.ControlDown == false && Editor.KeyPressed(Microsoft.Xna.Framework.Input.Keys.Home))
				{
					_firstVisibleItem = 0;
				}
				else if (Editor.KeyPressed(Microsoft.Xna.Framework.Input.Keys.End))
				{
					_firstVisibleItem = Math.Max(0, _itemCount - _maxVisibleItems);
				}
			}
		}

		public override void Draw()
		{
			base.Draw();

			if (IsMinimized)
				return;

			DrawBegin();

			Microsoft.Xna.Framework.Color textColor;
			// The loop bounds also cover a negative or stale _firstVisibleItem, so no index
			// outside the list is read.
			for (int i = _firstVisibleItem; i >= 0 && i < _itemCount && i < _firstVisibleItem + _maxVisibleItems; i++)
			{
				PartData data = _itemList[i];

				// Yellow text and the filled row rectangle follow two separate indices, so they
				// can mark different rows.
				if (i == _currentSelectedItem)
				{
					textColor = Microsoft.Xna.Framework.Color.Yellow;
				}
				else
				{
					textColor = data.EditorColor;
				}

				Rectangle rectangle = GetItemRectangle(i - _firstVisibleItem);
				if (i == _currentItemIndex)
				{
					Editor.TriangleBatch.DrawRect(rectangle, new Microsoft.Xna.Framework.Color(98, 93, 131, 240));
				}

				string name;
				// Falls back to Id when no EditorName is set.
				if (data.EditorName != null)
					name = data.EditorName;
				else
					name = data.Id;

				Editor.Font.Write(Editor.SpriteBatch, name, rectangle.X + 5, rectangle.Y, textColor, TextAlign.Left, Width - 10);
			}

			int x = 0;
			int y = 0;
			Microsoft.Xna.Framework.Color lColor;

			for (int i = 0; i < Editor.EditorSetEnabledArray.Length; i++)
			{
				x = (int)Position.X + 5 + i * CLASS_BUTTON_WIDTH;
				y = (int)Position.Y + TitleBarHeight + 1;
				// A hovered set is yellow, dimmed when disabled. Otherwise a set is red when
				// manually disabled, dark translucent when disabled otherwise, and cyan when
				// enabled.
				if (_selectedEditorSet == i)
				{
					if (!Editor.EditorSetEnabledArray[i])
						lColor = new Microsoft.Xna.Framework.Color(200, 200, 0, 200);
					else
						lColor = Microsoft.Xna.Framework.Color.Yellow;
				}
				else if (!Editor.EditorSetEnabledArray[i])
				{
					if (Editor.EditorSetManualyDisabledArray[i])
						lColor = new Microsoft.Xna.Framework.Color(200, 0, 0, 255);
					else
						lColor = new Microsoft.Xna.Framework.Color(20, 20, 20, 180);
				}
				else
				{
					lColor = new Microsoft.Xna.Framework.Color(120, 255, 240);
				}

				Editor.Font.Write(Editor.SpriteBatch, i.ToString(), x + 8, y, lColor, TextAlign.Center, 0);
			}

			x += 17;
			// When hovered, the '*' is green if dark mode is on and yellow if it is off; when not
			// hovered, it is dark if dark mode is on and green otherwise.
			if (_isDarkEffectSelected)
			{
				if (Editor.DarkDisabledEditorSets)
					lColor = new Microsoft.Xna.Framework.Color(80, 200, 80, 220);
				else
					lColor = Microsoft.Xna.Framework.Color.Yellow;
			}
			else
			{
				if (Editor.DarkDisabledEditorSets)
					lColor = new Microsoft.Xna.Framework.Color(20, 20, 20, 180);
				else
					lColor = new Microsoft.Xna.Framework.Color(120, 255, 120, 200);
			}

			Editor.Font.Write(Editor.SpriteBatch, "*", x + 8, y, lColor, TextAlign.Center, 0);

			// Closes this pass's batches before DrawSlider runs.
			DrawEnd();

			DrawSlider();
		}
	}
}
