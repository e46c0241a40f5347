/*
 * Base class for markers on the emitter time panel. Update places each marker horizontally from
 * its function's StartTime and tracks whether the cursor hovers over it. DrawLine draws the
 * marker's vertical guide line, converting panel-relative positions with the panel position.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Editor
{
    public abstract class EmitterTimeValue : Transformation
    {
        public abstract TimeFunctionValue TimeFunctionValue { get; }
        public Color LineColor = new Color(255, 0, 0, 150);

        public int ValueHeight = 20;
        public bool IsDestroyed;
        public bool IsSelected;
        protected PanelEmitterTime _panel;

        protected EmitterTimeValue(PanelEmitterTime panel)
        {
            _panel = panel;
        }

        public Vector2 ScreenPosition { get { return _panel.Position + Position; } }
        public Editor Editor { get { return _panel.Editor; } }

        public virtual void Update(float elapsedTime)
        {
            // StartTime is a fraction of the time area. With an area X of 10, a width of 200 and a
            // StartTime of 0.25, the marker sits at 10 + 200 * 0.25 = 60.
            Position.X = _panel.TimeAreaRect.X + _panel.TimeAreaRect.Width * TimeFunctionValue.StartTime;
            if (Editor.Cursor.IsInRect(ScreenPosition, 40, ValueHeight))
                IsSelected = true;
            else IsSelected = false;
        }

        public virtual void DrawLine()
        {
            Vector2 pos = new Vector2(ScreenPosition.X, _panel.Position.Y + _panel.TimeAreaRect.Y + 20);
            // Issues no Begin or End, so callers must already have begun Editor.LineBatch.
            Editor.LineBatch.DrawLine(pos, new Vector2(ScreenPosition.X, ScreenPosition.Y + ValueHeight), LineColor);
        }

        public virtual void Draw() { }
    }
}
