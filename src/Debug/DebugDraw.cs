/*
 * Draws on-screen debug aids: Print queues formatted text that DrawPrints renders and then
 * discards, and the Show methods outline views, level bounds and object rectangles with one shared
 * line batch. Init must supply the font before DrawPrints runs.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.Debug
{
    public static class DebugDraw
    {
        private static LineBatch _lineBatch;
        private static BitmapFont _font;
        private static List<DebugPrint> _printList;

        /// <summary>
        /// Runs on first use of any member, so GameCore.GraphicsDeviceStatic must already exist by
        /// then.
        /// </summary>
        static DebugDraw()
        {
            _lineBatch = new LineBatch(GameCore.GraphicsDeviceStatic);
            _printList = new List<DebugPrint>();
        }

        public static void Init(BitmapFont font)
        {
            _font = font;
        }

        /// <summary>
        /// Formatting happens here even with no args, so literal braces in message must be doubled.
        /// </summary>
        public static void Print(int x, int y, string message, params object[] args)
        {
            DebugPrint info = new DebugPrint();
            info.text = string.Format(message, args);
            info.x = x;
            info.y = y;
            _printList.Add(info);
        }

        /// <summary>
        /// Clearing after drawing means text must be printed again every frame to stay visible.
        /// </summary>
        public static void DrawPrints()
        {
            GameCore.DrawBegin();

            foreach (var print in _printList)
            {
                _font.Write(GameCore.SpriteBatch, print.text,
                    print.x, print.y, Color.Green, TextAlign.Left, 0);
            }

            GameCore.DrawEnd();
            _printList.Clear();
        }

        /// <summary>
        /// Below zoom 1.0 the camera view is outlined in screen space with the identity matrix; the
        /// level border uses the main layer matrix, and Size minus one keeps its far edge on the
        /// last pixel.
        /// </summary>
        public static void ShowScreenFrames()
        {
            if (GameCore.CurrentLevel.Camera.Zoom < 1.0f)
            {
                _lineBatch.Begin(BlendState.Additive, Matrix.Identity);
                _lineBatch.DrawRect(
                    GameCore.CurrentLevel.Camera.ViewTopLeftOnScreen,
                    GameCore.CurrentLevel.Camera.ViewBottomRightOnScreen,
                    new Color(100, 100, 0));
                _lineBatch.End();
            }
            if (GameCore.CurrentLevel.Camera.Zoom < 1.0f ||
                GameCore.IsEditorEnabled)
            {
                _lineBatch.Begin(BlendState.Additive, 
                    GameCore.CurrentLevel.Camera.WorldMatrixMainLayer);
                _lineBatch.DrawRect(
                    new Vector2(0.0f, 0.0f),
                    GameCore.CurrentLevel.Size - Vector2.One,
                    new Color(100, 0, 0));
                _lineBatch.End();
            }
        }

        public static void ShowVisibilityRect(GameObject go)
        {
            _lineBatch.Begin(BlendState.Additive,
                    GameCore.CurrentLevel.Camera.WorldMatrixCurrentLayer);
            // VisibilityRect is relative to the object, so corners are shifted by WorldPosition:
            // Left -10 at world X 100 gives 90.
            Vector2 ltw = new Vector2(go.VisibilityRect.Left, go.VisibilityRect.Top)
                + go.WorldPosition;
            Vector2 rbw = new Vector2(go.VisibilityRect.Right, go.VisibilityRect.Bottom)
                + go.WorldPosition;
            _lineBatch.DrawRect(ltw, rbw, new Color(100, 100, 30));
            _lineBatch.End();
        }

        public static void ShowGameObjectRect(GameObject go, Rectangle rect,
            Color color)
        {
            _lineBatch.Begin(BlendState.Additive, Matrix.Identity);
            var vertices = go.GetFrameVerices(true, rect);
            for (int i = 0; i < vertices.Length; i ++)
            {
                // Vertices become screen positions here, which is why the batch uses the identity
                // matrix.
                vertices[i] = GameCore.CurrentLevel.Camera.LayerPosToScreen(
                                    vertices[i], go.MyLayer);
            }
            _lineBatch.DrawPolygon(vertices, color);
            _lineBatch.End();
            // The array goes back to the allocator, so it must not be used after this line.
            GameCore.Allocator.DeleteRectangleVertices(vertices);
        }
    }
}
