/*
 * A horizontal scroll bar that both shows and drives the current level camera's X position. Each
 * update derives the slider fraction from the camera. Hovering selects the LevelScroll drag
 * action, and a left press starts it. While dragging, the cursor's X is mapped back to a camera
 * position.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.Editor {
  public class LevelScrollBar : Panel {
    public float SliderPercentage = 1;
    public static int SLIDER_WIDTH = 100;

    public LevelScrollBar(Editor editor, int x, int y, int width, int height) : base(editor, x, y, width, height) {
    }

    public override void Update(float elapsedTime) {
      if (!IsEnabled || IsOff) return;
      // Camera X divided by level width minus 1920, clamped to 0..1; a width of 3840 with the
      // camera at 960 gives 0.5.
      SliderPercentage = Utils.Clamp(GameCore.CurrentLevel.Camera.Position.X / (GameCore.CurrentLevel.Size.X - 1920), 0, 1);
      // Cursor X is offset by half the slider so the slider's centre follows it, then scaled over
      // the track length Width - SLIDER_WIDTH.
      float posPercentage = Utils.Clamp((Editor.Cursor.Position.X - Position.X - SLIDER_WIDTH / 2) / (Width - SLIDER_WIDTH), 0, 1);
      if (Editor.DragAction == DragAction.None && Editor.Cursor.IsInRect(Position, Width, Height)) {
        Editor.SelectedDragAction = DragAction.LevelScroll;
        if (GameInput.MousePressed(GameInput.MouseButton.Left)) {
          Editor.DragAction = DragAction.LevelScroll;
        }
      }
      float newSliderVal = (GameCore.CurrentLevel.Size.X - 1920) * posPercentage;
      if (Editor.DragAction == DragAction.LevelScroll || Editor.SelectedDragAction == DragAction.LevelScroll) {
        Editor.Cursor.Text = string.Format("Scroll level to {0} ({1})%", (int)newSliderVal, (posPercentage * 100).ToString(".##"));
      }
      if (Editor.DragAction == DragAction.LevelScroll) {
        GameCore.CurrentLevel.Camera.Position.X = newSliderVal;
      }
    }

    public override void Draw() {
      if (!IsEnabled || IsOff) return;
      DrawBegin();
      Rectangle rect = new Rectangle((int)Position.X, (int)Position.Y, Width, Height);
      Editor.TriangleBatch.DrawRect(rect, new Color(0, 50, 120, 150));
      float actualSliderWidth = Width - SLIDER_WIDTH;
      // Draw uses the same track length, so a fraction of 1 puts the slider flush with the right
      // edge.
      int sliderPositionRel = (int)(Position.X + actualSliderWidth * SliderPercentage);
      rect = new Rectangle(sliderPositionRel, (int)Position.Y, SLIDER_WIDTH, Height);
      Editor.TriangleBatch.DrawRect(rect, new Color(50, 100, 180, 200));
      DrawEnd();
    }
  }
}
