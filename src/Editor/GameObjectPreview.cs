/*
 * Previews a single game object inside its own private level, drawn in a screen-space box so a
 * part can be inspected apart from the level being edited. The constructor builds that level with
 * one layer, "Preview", set as its main layer. CreateObject clears that layer, spawns the object,
 * sizes the box and places the object. Update and Draw both re-place the object through
 * CorrectObjectPosition and run or render the private level. Both then set GameCore.CurrentLevel
 * back to GameCore.GameLevel so later code works on the edited level.
 */
using SyreVel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SyreVel.Editor {
  public class GameObjectPreview {
    public GameObject MyObject;
    public Vector2 Position;
    public int Width;
    public int Height;
    public Layer MyLayer;
    Editor _editor;
    GameLevel _level;

    public GameObjectPreview(Editor editor) {
      _editor = editor;
      Width = 100;
      Height = 100;

      _level = new GameLevel();
      _level.Init();
      MyLayer = _level.CreateLayer("Preview");
      MyLayer.Init();
      _level.MainLayer = MyLayer;
      _level.AfterLoad(true);
    }

    public void Update(float elapsedTime) {
      CorrectObjectPosition();
      _level.Update(elapsedTime);
      // Any camera quake started during the update is stopped every frame, which keeps the preview
      // still.
      _level.Camera.StopQuake();
      GameCore.CurrentLevel = GameCore.GameLevel;
    }

    void CorrectObjectPosition() {
      if (MyObject != null) {
        _editor.UpdateObjectPreviewPosition();
        if (!MyObject.HasGraphics || MyObject.PartData.LightOrShadow != 0) {
          MyObject.SetPosition(MyObject.MyLayer.MyLevel.Camera.ScreenPosToCurrentLayer(new Vector2(Position.X + Width / 2, Position.Y + Height / 2)));
        } else {
          // With graphics, the visibility rectangle's centre is subtracted so the visible area,
          // not the origin, lands in the box centre; e.g. a box at (0,0) sized 200x200 and a rect
          // (10,10,40,60) with centre (30,40) give screen point (70,60).
          Vector2 objectVisibilityCenter = new Vector2(MyObject.VisibilityRect.X + MyObject.VisibilityRect.Width / 2, MyObject.VisibilityRect.Y + MyObject.VisibilityRect.Height / 2);
          Vector2 pos = MyObject.MyLayer.MyLevel.Camera.ScreenPosToCurrentLayer((new Vector2(Position.X + Width / 2, Position.Y + Height / 2)) - objectVisibilityCenter);
          MyObject.SetPosition(pos);
        }
      }
    }

    public void Draw() {
      if (MyObject != null) {
        _editor.TriangleBatch.Begin(BlendState.AlphaBlend, Matrix.Identity);
        _editor.TriangleBatch.DrawRect(Position.X, Position.Y, Width, Height, new Color(16, 16, 32, 150));
        _editor.TriangleBatch.End();
      }
      _level.Camera.SetViewPort(GameCore.MainViewPort);
      _level.Draw(false);
      GameCore.CurrentLevel = GameCore.GameLevel;
      if (MyObject != null) {
        //border
        _editor.LineBatch.Begin(BlendState.AlphaBlend, Matrix.Identity);
        // Unlike the filled rectangle above, this call takes the far corner, inclusive, rather
        // than width and height.
        _editor.LineBatch.DrawRect(Position.X, Position.Y, Position.X + Width - 1, Position.Y + Height - 1, new Color(255, 200, 50, 200), RectangleFrameType.Normal);
        _editor.LineBatch.End();
        //gizmo
        if (!MyObject.HasGraphics || MyObject.PartData.LightOrShadow != 0) {
          _editor.SpriteDrawBegin();
          _editor.DrawObjectGizmo(MyObject);
          _editor.SpriteDrawEnd();
        }
        //object name + path
        _editor.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
        string typeStr = MyObject.PartData.MyContent == GameCore.GlobalContent ? "G" : "L";
        Editor.Font.Write(_editor.SpriteBatch, string.Format("[{0}] {1}", typeStr, MyObject.PartData.FileName), Position.X + 4, Position.Y + Height + 2, Color.White, TextAlign.Left);
        _editor.SpriteBatch.End();
      }
    }

    public GameObject CreateObject(PartData partData) {
      Clear();
      MyObject = MyLayer.CreateObjectByPartData(partData, Vector2.Zero, Vector2.One, 0, 0, false);
      // The box is the visibility rectangle plus 4 pixels, and at least 200 each way; a 150x320
      // object gives 200x324.
      Width = MyObject.VisibilityRect.Width + 4;
      Height = MyObject.VisibilityRect.Height + 4;
      if (Width < 200) Width = 200;
      if (Height < 200) Height = 200;
      CorrectObjectPosition();
      MyObject.Init();
      MyObject.LevelInit();
      MyObject.ActiveMode = ActiveModeEnum.AlwaysActive;
      return MyObject;
    }

    public void Clear() {
      MyLayer.MyLevel.WarningTextList.Clear();
      MyLayer.DestroyAll();
      MyLayer.Clear();
      MyObject = null;
    }
  }
}
