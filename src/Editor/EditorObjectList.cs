/*
 * Provides a scrolling list panel for the editor and a concrete list of game objects with a search
 * box. PanelList keeps the index of the top visible row, derives how many rows fit from the panel
 * height, hit-tests rows under the cursor and runs a vertical slider whose thumb can be dragged or
 * whose track can be clicked to page. Subclasses supply _itemCount and react through OnItemClick
 * and OnItemSelect. PanelGameObjectList sets _itemCount from its object list before the base
 * Update and Draw, selects an object on click and pans the camera to it on double-click.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SyreVel.Editor
{
    internal class PanelList : Panel
    {
        public BitmapFont Font = null;

        public int SliderAreaOfsetTop;
        public int SliderAreaOfsetBottom;
        public int ItemListY;

        protected const int LINE_H = 16;

        /// <summary>
        /// Index of the item in the top row. The initial value does not last: Update clamps it to
        /// the item count and UpdateSlider resets it to 0 whenever everything fits.
        /// </summary>
        protected int _firstVisibleItem = 10;

        protected int _itemCount;
        /// <summary>
        /// Index of the editor's current item, or -1; separate from _currentSelectedItem, which is
        /// only the row under the cursor this frame.
        /// </summary>
        protected int _currentItemIndex = -1;
        protected int _currentSelectedItem;
        protected int _lastSelectedItem;

        protected int _maxVisibleItems;

        protected bool _isSliderSelected;
        protected bool _isDragSelected;
        protected bool _isDragDragged;

        protected Rectangle _sliderAreaRect;
        protected Rectangle _dragRect;
        protected int _dragStartVisibleItemNumber;

        public int SliderAreaWidth = 6;

        public Color SliderColor = Color.Gray;
        public Color SliderSelectedColor = Color.Yellow;
        public Color SliderDragColor = Color.Red;
        public Color SliderDragSelectedColor = Color.White;

        Vector2 _dragPosition;

        public PanelList(Editor editor, int x, int y, int width, int height) : base(editor, x, y, width, height)
        {
        }

        /// <summary>
        /// Row i counts from the top visible row, not from the start of the list; rows are LINE_H
        /// tall, begin below the title bar plus ItemListY, and are inset 2 pixels on each side.
        /// </summary>
        public Rectangle GetItemRectangle(int i)
        {
            return new Rectangle((int)this.Position.X + 2, 1 + (int)this.Position.Y + i * LINE_H + TitleBarHeight + ItemListY, this.Width - 4, LINE_H);
        }

        protected virtual void OnItemClick(int itemIndex, GameInput.MouseButton mouseButton, bool doubleClick)
        {
            this.Editor.SetPanelFocus(this);
        }

        protected virtual void OnItemSelect(int itemIndex)
        {
        }

        public override void ParseInput()
        {
            base.ParseInput();

            if (this._cursorOver)
            {
                // The wheel delta is divided by 100 and truncated, so a notch of 120 scrolls one
                // row, and a positive delta moves toward the start of the list.
                int d = (int) (GameInput.GetMouseWheelDelta() / 100f);
                if (d != 0)
                {
                    this._firstVisibleItem -= d;
                    this._firstVisibleItem = Utils.Clamp(this._firstVisibleItem, 0, this._itemCount - 1);
                }
            }
        }

        public override void Draw()
        {
            base.Draw();
        }

        public virtual void ShowSelectedItem()
        {
            // Scrolls only as far as needed: an item above the window becomes the top row, one
            // below becomes the bottom row. Example: 10 rows, top at 5, item 25 gives a new top of
            // 16. An index of -1 changes nothing.
            if (this._currentItemIndex >= 0 && _currentItemIndex < _firstVisibleItem)
            {
                this._firstVisibleItem = this._currentItemIndex;
                return;
            }

            if (this._currentItemIndex >= this._firstVisibleItem + this._maxVisibleItems)
            {
                this._firstVisibleItem = this._currentItemIndex - this._maxVisibleItems + 1;
                return;
            }
        }

        public override void Update(float elapsedTime)
        {
            if (!this.IsEnabled) return;
            // Runs before _maxVisibleItems is recomputed below, so the slider works with the
            // previous frame's row count.
            UpdateSlider();
            base.Update(elapsedTime);

            // Example: height 200, title bar 16 and ItemListY 20 give 163 / 16 = 10 rows.
            _maxVisibleItems = (this.Height - 1 - TitleBarHeight - this.ItemListY) / LINE_H;
            // Keeps the window from ending below the last item: 25 items, 10 rows and a top of 20
            // become 15; with fewer items than rows the result is negative and is raised to 0.
            if (this._itemCount - this._firstVisibleItem < this._maxVisibleItems)
            {
                this._firstVisibleItem = this._itemCount - this._maxVisibleItems;
            }
            if (this._firstVisibleItem < 0)
            {
                this._firstVisibleItem = 0;
            }
            this._currentSelectedItem = -1;
            // Hovering is only evaluated while this is the editor's selected panel, no other drag
            // such as the list slider is running, and the cursor is inside the panel.
            if (this.Editor.SelectedPanel == this && (this.Editor.DragAction == DragAction.None || this.Editor.DragAction == DragAction.OnPanel || this.Editor.DragAction == DragAction.MovePanel) && this.Editor.Cursor.IsInRect(Position.X, Position.Y, Width, Height))
            {
                bool flag = false;
                for (int j = _firstVisibleItem; j < _firstVisibleItem + _maxVisibleItems && j < _itemCount; j++)
                {
                    Rectangle itemRec = GetItemRectangle(j - this._firstVisibleItem);
                    if (Editor.Cursor.IsInRect(itemRec))
                    {
                        this.Editor.SelectedDragAction = DragAction.OnPanelComponent;
                        this.Editor.Cursor.Text = "";
                        _currentSelectedItem = j;

                        // OnItemSelect fires only when the hovered row changes, not on every frame
                        // the cursor rests on it.
                        if (this._lastSelectedItem != j)
                        {
                            this._lastSelectedItem = j;
                            OnItemSelect(this._lastSelectedItem);
                        }

                        this.Editor.Cursor.Text = "Item: "+this._currentSelectedItem.ToString();

                        if (GameInput.MousePressed(GameInput.MouseButton.Left))
                        {
                            this.Editor.DragAction = DragAction.OnPanelComponent;

                            this.OnItemClick(j, GameInput.MouseButton.Left, GameInput.DoubleClick);

                            
                            flag = true;
                        }

                        if (flag)
                        {
                            break;
                        }
                    }
                }
            }
            // With no row hovered, OnItemSelect(-1) is called on every such frame, not only on the
            // transition.
            if (this._currentSelectedItem == -1)
            {
                this._lastSelectedItem = -1;
                OnItemSelect(this._lastSelectedItem);
            }
        }

        int GetSliderLength()
        {
            return Height - SliderAreaOfsetTop + SliderAreaOfsetBottom;
        }

        public void UpdateSlider()
        {
            _isSliderSelected = false;
            _isDragSelected = false;

            float relativePos;

            if (_itemCount > _maxVisibleItems)
            {
                relativePos = (float)_firstVisibleItem / (_itemCount - _maxVisibleItems);
            }
            else
            {
                _firstVisibleItem = 0;
                return;
            }

            _sliderAreaRect = new Rectangle((int)Position.X + Width - SliderAreaWidth - 2, (int)Position.Y + SliderAreaOfsetTop, SliderAreaWidth, GetSliderLength());

            _dragPosition = new Vector2(_sliderAreaRect.Left + SliderAreaWidth / 2, _sliderAreaRect.Top + _sliderAreaRect.Height * relativePos);

            float sliderGirth = 0f;

            if (_itemCount > 0)
                sliderGirth = (float)_maxVisibleItems / _itemCount;

            // Thumb length follows the visible share of the list with a 20-pixel minimum: 10 of 40
            // items on a 200-pixel track gives 50.
            int dragHeight = Math.Max(20, (int)(sliderGirth * _sliderAreaRect.Height));

            // The thumb moves over the free track length in equal steps per item: with the numbers
            // above, (200 - 50) / 30 * 15 puts it 75 pixels below the track top when row 15 is on
            // top.
            _dragRect = new Rectangle(
                _sliderAreaRect.Left,
                (int)(_sliderAreaRect.Top + (((float)((_sliderAreaRect.Height - dragHeight)) / (_itemCount - _maxVisibleItems)) * _firstVisibleItem)),
                SliderAreaWidth,
                dragHeight
                );

            // Ends a thumb drag on the first frame the left button is up and returns the editor's
            // drag state to None.
            if (!GameInput.MouseDown(GameInput.MouseButton.Left) && _isDragDragged)
            {
                _isDragDragged = false;
                Editor.DragAction = DragAction.None;
            }

            if (Editor.DragAction == DragAction.None)
            {
                if (Editor.Cursor.IsInRect(_dragRect))
                {
                    _isSliderSelected = true;
                    _isDragSelected = true;

                    Editor.SelectedDragAction = DragAction.ListSlider;

                    if (GameInput.MousePressed(GameInput.MouseButton.Left))
                    {
                        Editor.DragAction = DragAction.ListSlider;

                        // The drag is relative: the top row and the cursor position at grab time
                        // are stored, and later frames add the cursor's vertical travel to that
                        // row.
                        _dragStartVisibleItemNumber = _firstVisibleItem;
                        Editor.DragCenter = Editor.Cursor.Position;

                        _isDragDragged = true;
                    }
                }
                else if (Editor.Cursor.IsInRect(_sliderAreaRect))
                {
                    _isSliderSelected = true;

                    Editor.SelectedDragAction = DragAction.ListSlider;

                    if (GameInput.MousePressed(GameInput.MouseButton.Left))
                    {
                        // A track click pages by one screen of rows: below the thumb scrolls down,
                        // anywhere else on the track scrolls up, bounded to the valid range.
                        if (Editor.Cursor.Position.Y > _dragRect.Bottom)
                        {
                            _firstVisibleItem = MathHelper.Min(_itemCount - _maxVisibleItems, _firstVisibleItem + _maxVisibleItems);
                        }
                        else
                        {
                            _firstVisibleItem = MathHelper.Max(0, _firstVisibleItem - _maxVisibleItems);
                        }
                    }
                }
            }

            if (_isDragDragged)
            {
                // Pixels of thumb travel per item; dividing the cursor's travel by it gives rows,
                // e.g. 5 pixels per item and 25 pixels of travel moves 5 rows. When the 20-pixel
                // minimum leaves no free track the ratio is not positive and the top row stays
                // where the drag began.
                float ratio = ((float)(_sliderAreaRect.Height - _dragRect.Height)) / (_itemCount - _maxVisibleItems);

                if (ratio > 0)
                    _firstVisibleItem = (int)Utils.Clamp((_dragStartVisibleItemNumber + (Editor.Cursor.Position.Y - Editor.DragCenter.Y) / ratio), 0, _itemCount - _maxVisibleItems);
                else
                    _firstVisibleItem = _dragStartVisibleItemNumber;
            }
        }

        public void DrawSlider()
        {
            // Drawn in screen space with the identity matrix, and only when the list overflows,
            // matching the early return in UpdateSlider.
            if (_itemCount > _maxVisibleItems)
            {
                Editor.TriangleBatch.Begin(BlendState.AlphaBlend, Matrix.Identity);
                Editor.TriangleBatch.DrawRect(_sliderAreaRect, (_isSliderSelected || _isDragDragged || (Editor.DragAction == DragAction.ListSlider && Editor.SelectedPanel == this)) ? SliderSelectedColor : SliderColor);
                Editor.TriangleBatch.DrawRect(_dragRect, (_isDragSelected || _isDragDragged) ? SliderDragSelectedColor : SliderDragColor);
                Editor.TriangleBatch.End();
            }
        }
    
    }

    internal class PanelGameObjectList : PanelList
    {
        TextField _textFieldSearch;

        List<GameObject> _itemList = new List<GameObject>();

        public string SearchValue
        {
            get { return _textFieldSearch.ValueString; }
        }

        public PanelGameObjectList(Editor editor, int x, int y, int width, int height) : base(editor, x, y, width, height)
        {
            // Leaves 20 pixels between the title bar and the first row for the search field.
            ItemListY = 20;

            _textFieldSearch = new TextField(this);
            _textFieldSearch.Position.X = 7;
            _textFieldSearch.Position.Y = TitleBarHeight+23;
            _textFieldSearch.Label = null;
            _textFieldSearch.LabelWidth = 0;
            _textFieldSearch.VariableType = VariableTypeEnum.String;
            _textFieldSearch.DefaultTextValue = "";
            _textFieldSearch.FrameColor = new Color(150, 150, 160, 200);
            _textFieldSearch.Tooltip = "Search filter";
            _textFieldSearch.Panel = this;
            _textFieldSearch.OnValueChanged += _textFieldSearch_OnValueChanged;
        }

        private void _textFieldSearch_OnValueChanged(TextField textField, float delta)
        {
            Editor.RefreshObjectList();
        }


        /// <summary>
        /// Keeps the given list itself, not a copy. With reset false the scroll position is kept
        /// and the next Update clamps it to the new length.
        /// </summary>
        public void SetItems(List<GameObject> list, bool reset = true)
        {
            this._itemList = list;
            if (reset)
            {
                this._firstVisibleItem = 0;
                this._currentItemIndex = -1;
            }
        }

        public bool Contains(GameObject gameObject)
        {
            return _itemList.Contains(gameObject);
        }

        protected override void OnItemClick(int itemIndex, GameInput.MouseButton mouseButton, bool doubleClick)
        {
            base.OnItemClick(itemIndex, mouseButton, doubleClick);

            Editor.SetCurrentObject(_itemList[itemIndex]);

            if (GameInput.DoubleClick)
            {
                // Pans the camera toward the object's position relative to the camera origin,
                // divided by the current layer's scroll factor.
                GameCore.CurrentLevel.Camera.PanTo((Editor.CurrentObject.Position - GameCore.CurrentLevel.Camera.Origin) / Editor.CurrentLayer.ScrollFactor, 100000, true);
            }
        }

        public void SelectObject()
        {
            if(Editor.CurrentObject == null)
            {
                _currentItemIndex = -1;
            }
            else {
                // IndexOf gives -1 when the current object is not in this list, which leaves the
                // scroll position unchanged.
                _currentItemIndex = _itemList.IndexOf(Editor.CurrentObject);
            }

            ShowSelectedItem();
        }

        public override void Update(float elapsedTime)
        {
            // The count must be current before the base Update clamps the scroll position and
            // hit-tests rows.
            _itemCount = _itemList.Count;

            base.Update(elapsedTime);

            // Keeps a 7-pixel margin on both sides, matching the field's X of 7.
            _textFieldSearch.Width = this.Width - 14;
        }

        public override void Draw()
        {
            _itemCount = _itemList.Count;

            base.Draw();

            if (IsMinimized || IsOff || !IsEnabled) return;

            DrawBegin();

            Color color;
            for (int i = this._firstVisibleItem; i < this._itemCount && i < this._firstVisibleItem + this._maxVisibleItems; i++)
            {
                GameObject gameObject = _itemList[i];

                // Hovered row is yellow, otherwise the part's editor color, or pink without part
                // data; objects that are not level objects are drawn at alpha 100.
                if (i == _currentSelectedItem)
                    color = Color.Yellow;
                else if (gameObject.PartData != null)
                    color = gameObject.PartData.EditorColor;
                else
                    color = Color.Pink;

                if (!gameObject.IsLevelObject)
                {
                    color.A = 100;
                }

                Rectangle rect = GetItemRectangle(i - this._firstVisibleItem);
                // The editor's current object gets a filled background behind its name.
                if (gameObject == Editor.CurrentObject)
                    Editor.TriangleBatch.DrawRect(rect, new Color(98, 93, 131, 240));

                Editor.Font.Write(Editor.SpriteBatch, gameObject.Id, rect.X + 5, rect.Y, color, TextAlign.Left, this.Width-10);

            }
            DrawEnd();
            DrawSlider();
        }
    }
}
