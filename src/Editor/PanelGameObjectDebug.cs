/*
 * Draws a text tree of the editor's current object and its child parts, one line per object. Each
 * line shows ids, state, position, angle and HP, and its color reflects whether the object has a
 * Spine connector or a rigid body. DrawObjectTree walks front children and then back children
 * recursively. It passes the running line number down and back up so later lines continue below
 * earlier ones.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Editor
{
    public class PanelGameObjectDebug : Panel
    {
        private const int LINE_H = 12;
        private const int TEXT_X = 4;
        private const int TEXT_Y = 4;
        public PanelGameObjectDebug(Editor editor, int x, int y, int width, int height) : base(editor, x, y, width, height)
        {
        }
        public override void Update(float elapsedTime)
        {   
            base.Update(elapsedTime);
        }

        /// <summary>
        /// Returns the next line number. Once a line's top falls within 30 pixels of the viewport
        /// bottom, that object and all its descendants are skipped.
        /// </summary>
        private int DrawObjectTree(int lineNumber, int treeLevel, GameObject go, float x, float y, int zorder)
        {
            Color color;
            // The vertical step is 10 pixels per line. LINE_H (12) is used only for the indent per
            // tree level.
            int top = (int)(y + TEXT_Y + lineNumber * 10);
            if (lineNumber >= 0 && top <= GameCore.MainViewPort.Bounds.Bottom - 30)
            {
                if(go.SpineConnector != null)
                {
                    // Both a Spine connector and a rigid body give cyan-green, a connector alone
                    // gives teal, a rigid body alone gives green, and neither gives light gray.
                    if(go.RigidBody != null) color = new Microsoft.Xna.Framework.Color(50, 255, 200);
                    else color = new Microsoft.Xna.Framework.Color(50, 190, 200);
                }
                else if(go.RigidBody != null) color = new Microsoft.Xna.Framework.Color(50, 255, 50);
                else color = Microsoft.Xna.Framework.Color.LightGray;

                // Objects without PartData show the parent object's rotation and a shorter line.
                if (go.PartData == null) Editor.Font.Write(Editor.SpriteBatch, string.Format("{0} ({1}/{2}, Ang: {3}", go.Id, go.PartStateId, go.PartStateCount, (int)Utils.RadToDeg(go.ParentObject.WorldRotation)), (int)(x + TEXT_X + treeLevel * LINE_H), top, color);
                else
                {
                    int degrees = (int)Utils.RadToDeg(go.WorldRotation);
                    // F marks a front child, B a back child and M the main part. The root is
                    // passed zorder 0, so it shows F unless it is the main part.
                    char ZOrderChar = (zorder >= 0) ? 'F' : 'B';
                    if (go.IsMainPart) ZOrderChar = 'M';
                    Editor.Font.Write(Editor.SpriteBatch, string.Format("{0}: {1} ({2}/{3}), T:{4}, XY: {5}, {6}, Ang: {7}, HP: {8} / {9}", ZOrderChar, go.Id, go.PartStateId, go.PartStateCount, go.PartData.SpineTrack, Utils.FormatDecimal1(go.Position.X), Utils.FormatDecimal1(go.Position.Y), degrees, go.CurrentHP, go.MaxHP), (int)(x + TEXT_X + treeLevel * LINE_H), top, color);
                }
                lineNumber++;

                if (go.ChildObjectListFront != null)
                {
                    foreach (var ch in go.ChildObjectListFront)
                    {
                        lineNumber = DrawObjectTree(lineNumber + 1, treeLevel + 1, ch, x, y, 1);
                        if (lineNumber < 0) break;
                    }
                }
                if (go.ChildObjectListBack != null)
                {
                    foreach (var ch in go.ChildObjectListBack)
                    {
                        lineNumber = DrawObjectTree(lineNumber + 1, treeLevel + 1, ch, x, y, -1);
                        if (lineNumber < 0) break;
                    }
                }
            }
            return lineNumber;
        }

        public override void Draw()
        {
            base.Draw();
            if (IsMinimized == true || IsEnabled == false || IsOff == true) return;

            DrawBegin();
            
            var go = Editor.CurrentObject;
            if(go != null)
            {
                // No tree is drawn when the current object is the active selection group's
                // selection object.
                if (Editor.CurrentSelectionGroup == null || go != Editor.CurrentSelectionGroup.SelectionObject)
                {
                    DrawObjectTree(0, 0, go, Position.X, Position.Y, 0);
                }
            }

            DrawEnd();
        }
    }
}
