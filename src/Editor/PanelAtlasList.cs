/*
 * PanelSlider holds a scroll index that moves one step per mouse-wheel event while its panel is
 * the selected one, and never goes below 0 or above MaxIndex. PanelAtlasList gathers atlases
 * flagged for emitters from global content and from the current level, sorts them by Id and
 * filters them by the search text. It shows a scrolling window of 100-pixel rows with frame
 * thumbnails and raises OnAtlasSelected with frame 0 when a row is pressed and then released.
 * Update reads _atlasList.Count, so BuildAtlasList must have run before the first Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.Editor
{
    public class PanelSlider
    {
        public int CurrIndex;
        public int MaxIndex;

        private Panel _panel;

        public PanelSlider(Panel panel)
        {
            _panel = panel;
        }

        public void Update(float elepsedTime)
        {
            // A negative wheel delta (scrolling down) moves to later items. Each Update moves by
            // at most one step, however large the delta is.
            int delta = GameInput.GetMouseWheelDelta();
            if (delta < 0 && _panel.Editor.SelectedPanel == _panel)
            {
                if (CurrIndex < MaxIndex)
                    CurrIndex++;
            }
            else if (delta > 0 && _panel.Editor.SelectedPanel == _panel)
            {
                if (CurrIndex > 0)
                    CurrIndex--;
            }
        }

        public void Draw()
        {
            
        }
    }

	public class PanelAtlasList : Panel
	{
	    public delegate void OnAtlasSelectedHandler(SpriteAtlas atlas, int frame);

        public event OnAtlasSelectedHandler OnAtlasSelected;

        private List<SpriteAtlas> _atlasList;
        private float _frameW = 100;
        private float _frameH = 100;

	    private PanelSlider _slider;

	    private Rectangle _listRect;
	    private int _maxVisibleCount;
	    private int _selectedIndex;
	    private TextField _textFieldSearch;

	    public PanelAtlasList(Editor editor, int x, int y, int width, int height) : base(editor, x, y, width, height)
	    {
	        // The minimum size fits one 100-pixel thumbnail plus margins and the title and search
	        // area.
	        MinWidth = (int)_frameW + 10;
	        MinHeight = (int)_frameH + 30;
            _slider = new PanelSlider(this);

	        _textFieldSearch = new TextField(this);
            _textFieldSearch.Position.X = 7;
            _textFieldSearch.Position.Y = TitleBarHeight + 24;
            _textFieldSearch.Label = null;
            _textFieldSearch.LabelWidth = 0;
            _textFieldSearch.VariableType = VariableTypeEnum.String;
            _textFieldSearch.DefaultTextValue = "";
            _textFieldSearch.FrameColor = new Color(150, 150, 160, 200);
            _textFieldSearch.Tooltip = "Search filter";
            _textFieldSearch.OnValueChanged += OnSearchFieldChanged;
        }

        private void OnSearchFieldChanged(TextField field, float deltaValue)
        {
            BuildAtlasList();
        }

        /// <summary>
        /// Only sets the text and drops focus; it does not call BuildAtlasList itself.
        /// </summary>
        public void SetSearchValue(string value)
        {
            _textFieldSearch.SetStringValue(value);
            _textFieldSearch.SetFocus(false);
        }

        public void BuildAtlasList()      
        {
            // Level atlases are included only while a level is loaded; otherwise only global
            // atlases are listed.
            var customAtlasList = Editor.CurrentLevel != null ? Editor.CurrentLevel.Content.GetAtlasList().Where(a => a.IsForEmitter).ToList() : new List<SpriteAtlas>();
	        _atlasList = GameCore.GlobalContent.GetAtlasList().Where(a => a.IsForEmitter).Concat(customAtlasList).OrderBy(a => a.Id).ToList();

            if (_textFieldSearch.ValueString != null && _textFieldSearch.ValueString.Trim().Length > 0)
	        {
	            string searchValue = _textFieldSearch.ValueString.Trim().ToLower();
	            // A leading "*" switches to substring matching on the rest of the text, so "*fire"
	            // matches "bigfire". Otherwise the match is a prefix match. Both sides are
	            // lowercased, so case is ignored. A lone "*" matches every atlas.
	            if (searchValue.StartsWith("*"))
	            {
	                _atlasList = _atlasList.Where(obj => obj.Id.ToLower().Contains(searchValue.Substring(1))).OrderBy(obj => obj.Id).ToList();
	            }
	            else
	            {
	                _atlasList = _atlasList.Where(obj => obj.Id.ToLower().StartsWith(searchValue)).OrderBy(obj => obj.Id).ToList();
	            }
	        }
            
	    }

        public override void Update(float elapsedTime)
	    {
            // A disabled or off panel does nothing; a minimized panel still runs the base update
            // but skips the list.
            if (!IsEnabled || IsOff)
                return;
            base.Update(elapsedTime);
            if (IsMinimized)
                return;

	        _listRect = new Rectangle(5, TitleBarHeight + 30, Width - 10, Height - 10 - TitleBarHeight);
            // With Height 330 and TitleBarHeight 20, the rectangle is 300 high, giving 3 visible
            // rows.
            _maxVisibleCount = (int)(_listRect.Height/(_frameH));
	        // MaxIndex goes negative when fewer atlases than rows exist. With 2 atlases and 3 rows
	        // it is -1, the clamp sets CurrIndex to 0 and the slider cannot scroll down. Clamping
	        // before the slider update also pulls the index back after a search shrinks the list.
	        _slider.MaxIndex = _atlasList.Count - _maxVisibleCount;
            _slider.CurrIndex = Math.Max(0, Math.Min(_slider.CurrIndex, _slider.MaxIndex));
            _slider.Update(elapsedTime);
	        _selectedIndex = -1;

            if (Editor.SelectedPanel == this)
	        {
	            // Hit-tests every visible slot, including slots past the end of a short list,
	            // which is why the release check also bounds _selectedIndex by the list count.
	            for (int i = _slider.CurrIndex; i < _slider.CurrIndex + _maxVisibleCount; i++)
	            {
                    Vector2 rowCenter = Position + GetRowPosition(i - _slider.CurrIndex);      
                    if (Editor.Cursor.IsInRect(Position.X + _listRect.X, rowCenter.Y - _frameH/2f, Width - 10, (int)_frameH))
	                {
	                    _selectedIndex = i;
	                    Editor.SelectedDragAction = DragAction.OnPanelComponent;
	                    break;
	                }
	            }
                // A press over a row sets the drag action; selection fires only on a later release
                // while that drag action is still set.
                if (_selectedIndex >= 0 && GameInput.MousePressed(GameInput.MouseButton.Left))
                {
                    Editor.DragAction = DragAction.OnPanelComponent;
                }
                if (_selectedIndex >= 0 && _selectedIndex < _atlasList.Count && GameInput.MouseReleased(GameInput.MouseButton.Left) && Editor.DragAction == DragAction.OnPanelComponent)
                {
                    if (OnAtlasSelected != null)
                        OnAtlasSelected(_atlasList[_selectedIndex], 0);
                }
	        }

            TitleText = "Atlas list (" + (_slider.CurrIndex + 1) + " - " + (_slider.CurrIndex + _maxVisibleCount) + " / " + _atlasList.Count + ")";
            _textFieldSearch.Width = Width - 12;
        }

        /// <summary>
        /// Returns the centre of a row's first thumbnail slot: x is 55, and y is 50 plus 100 per
        /// row below the list top.
        /// </summary>
        private Vector2 GetRowPosition(int number)
        {
            return new Vector2(5 + _frameW/2, _listRect.Top + _frameH/2 + _frameH*number);
        }

		public override void Draw()
		{
            if (!IsEnabled || IsOff)
                return;
            base.Draw();
            if (IsMinimized)
                return;

            DrawBegin();
            
            if (_atlasList != null && !_atlasList.IsNullOrEmpty())
            {
                for (int i = _slider.CurrIndex; i < _slider.CurrIndex + _maxVisibleCount && i < _atlasList.Count; i++)
                {
                    SpriteAtlas atlas = _atlasList[i];
                    // Atlases without a texture draw with the default texture.
                    Texture2D texture = atlas.Texture != null ? atlas.Texture : GameCore.DefaultTexture;
                    Vector2 offset = GetRowPosition(i - _slider.CurrIndex);
                    Transformation t = Transformation.CreateByPosition(offset);
                    // Frames are laid out left to right, 102 pixels apart, and drawing stops once
                    // the next centre would pass Width minus 55.
                    for (int j = 0; j < atlas.FrameCount; j++)
                    {
                        Rectangle rect = atlas.GetFrameRectangle(j);
                        // Shrinks the larger side to 100 pixels but never enlarges. A 200 by 50
                        // frame gets scale 0.5, while a 64 by 64 frame computes 1.5625 and is kept
                        // at 1.
                        t.Scale = new Vector2(Math.Min(1/(Math.Max(rect.Width, rect.Height)/100f), 1));
                       
                        // The origin is the frame's centre, so each thumbnail is centred on its
                        // slot.
                        Editor.SpriteBatch.Draw(texture, Position + t.Position, new Rectangle?(rect), Microsoft.Xna.Framework.Color.White,
                            t.Rotation, new Vector2(rect.Width/2, rect.Height/2), t.Scale, SpriteEffects.None, 0f);
                        t.Position.X += _frameW + 2;
                        if (t.Position.X > Width - _frameW/2f - 5)
                            break;
                    }
                    // The label sits at the top of the row and turns yellow for the row under the
                    // cursor.
                    Editor.Font.Write(Editor.SpriteBatch, atlas.Id + " (" + atlas.FileName + ")", Position + new Vector2(5, t.Position.Y - _frameH / 2f + 1), _selectedIndex == i ? Microsoft.Xna.Framework.Color.Yellow : Microsoft.Xna.Framework.Color.White, TextAlign.Left, Width - 10);
                    t.Position.Y += _frameH + 2;
                }
            }

	        _slider.Draw();
            DrawEnd();
		}
	}
}
