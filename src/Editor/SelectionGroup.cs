/*
 * Collects selected objects as children of one helper GameObject, SelectionObject, converting
 * their positions into its local space. SelectObjects gathers the objects inside a rectangle on
 * the current layer into ObjectList, UpdateCenter fits the helper's position and frame to their
 * combined outline, and AddObjectToSelection reparents each one. CorrectBoundingBox then refits
 * the frame aligned with the first object's rotation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.Editor
{
    public class SelectionGroup
    {
        public Vector2 TopLeft;
        public Vector2 BottomRight;
        public List<GameObject> ObjectList;
        public GameObject SelectionObject;
        private Editor _editor;
        public SelectionGroup(Editor editor)
        {
            this.ObjectList = new List<GameObject>();
            this._editor = editor;

            SelectionObject = new GameObject();
            SelectionObject.SetLayer(GameCore.CurrentLevel.CurrentLayer);
            SelectionObject.ActiveMode = ActiveModeEnum.AlwaysActive;
        }

        public void DetachObject(GameObject go)
        {
            // Only current children are affected: the world transform is written back to physics
            // and the body woken before removal.
            if (SelectionObject.ChildObjectListFront != null && SelectionObject.ChildObjectListFront.Contains(go))
            {
                go.SetPhysicsTransformation(go.WorldTransformation);
                if (go.RigidBody != null) go.RigidBody.WakeUp(false);
                SelectionObject.RemoveChild(go);
            }
        }

        public void DetachSelectedObjects()
        {
            SelectionObject.DetachChildrenInEditor();
        }

        public void UpdateCenter()
        {
            if (ObjectList != null && ObjectList.Count > 0)
            {
                // Bounding box over every frame vertex, read after ResetPrecalculations so
                // outlines match current transforms. Example: min (0, 0) and max (100, 40) place
                // the helper at (50, 20) with a 100 × 40 frame. An empty list leaves the helper
                // unchanged.
                Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
                Vector2 max = new Vector2(float.MinValue, float.MinValue);

                foreach (var go in ObjectList)
                {
                    go.ResetPrecalculations();
                    foreach(var v in go.GetFrameVerices(true))
                    {
                        min.X = Math.Min(min.X, v.X);
                        min.Y = Math.Min(min.Y, v.Y);
                        max.X = Math.Max(max.X, v.X);
                        max.Y = Math.Max(max.Y, v.Y);
                    }
                }

                Vector2 center = (min + max) / 2;

                SelectionObject.Position = center;

                float halfWidth = max.X - min.X;
                float halfHeight = max.Y - min.Y;
                SelectionObject.SetFrameRectangle((int)halfWidth, (int)halfHeight, 0f, 0f);
            }
        }


        public void AddObjectToSelection(GameObject go, bool bWorldPos)
        {
            // Physics is halted while the object is parented.
            if (go.RigidBody != null)
            {
                go.RigidBody.ResetDynamics();
                go.RigidBody.Sleep();
            }
            // Converts the world position into the helper's local space so the object keeps its
            // place; the helper's cached transform is refreshed first.
            if (bWorldPos)
            {
                SelectionObject.ResetPrecalculations();
                go.Position = SelectionObject.GetRelativePosition(go.WorldPosition);
            }


            SelectionObject.AddChild(go);
        }

        public void SelectObjects()
        {
            Vector2 tl = TopLeft;
            Vector2 br = BottomRight;

            // Swaps corners per axis so a rectangle dragged in any direction becomes top-left to
            // bottom-right.
            if (tl.X > br.X)
            {
                tl.X = BottomRight.X;
                br.X = TopLeft.X;
            }
            if (tl.Y > br.Y)
            {
                tl.Y = BottomRight.Y;
                br.Y = TopLeft.Y;
            }
            
            List<GameObject> tempSelectedList = new List<GameObject>();

            _editor.CurrentLayer.GetGameObjectsInRect(tl, br, ref tempSelectedList);
            
            // A current object outside the rectangle joins only when the rectangle caught
            // something else.
            if(_editor.CurrentObject!=null && !_editor.IsGroupSelected && tempSelectedList.Count>0 && !tempSelectedList.Contains(_editor.CurrentObject))
            {
                tempSelectedList.Add(_editor.CurrentObject);
            }

            if (tempSelectedList.Count > 0)
            {
                tempSelectedList.RemoveAll(x => !GameCore.Editor.IsEditorSetEnabled(x.PartData != null ? x.PartData.EditorSet : 0));

                for (int i = tempSelectedList.Count - 1; i >= 0; i--)
                {
                    GameObject go = tempSelectedList[i];
                    if (!GameCore.IsEditorEnabled)
                    {
                        if ((go.PartData != null && !GameCore.Editor.IsEditorSetEnabled(go.PartData.EditorSet)) || (go.PartData == null && !GameCore.Editor.IsEditorSetEnabled(0)))
                        {
                            tempSelectedList.RemoveAt(i);
                            continue;
                        }
                    }
                    // Appends without clearing ObjectList, so objects already in it stay there.
                    ObjectList.Add(go);
                }

                // Children are detached and the helper's rotation and scale reset before
                // refitting.
                DetachSelectedObjects();

                SelectionObject.Rotation = 0;
                SelectionObject.SetScale(1);

                UpdateCenter();
                AddObjectListToSelection();
            }
        }

        public void AddObjectListToSelection()
        {
            ObjectList.ForEach(go => { AddObjectToSelection(go, true); });
            CorrectBoundingBox();
        }

        public void CorrectBoundingBox()
        {
            if (ObjectList.Count == 0)
                return;

            // The first object is the reference: the helper is turned by minus its rotation, the
            // outline measured, everything reattached at rotation 0, the rotation reapplied, and
            // the helper shifted by the first object's displacement so it returns to its captured
            // world position.
            var go = ObjectList[0];

            var sourceRotation = go.Rotation;
            var sourceWorldPosition = go.WorldPosition;

            SelectionObject.Rotation = -go.Rotation;

            DetachSelectedObjects();
            UpdateCenter();

            SelectionObject.Rotation = 0;
            SelectionObject.Scale = Vector2.One;
            SelectionObject.ResetPrecalculations();
            go.ResetPrecalculations();

            ObjectList.ForEach(obj => { AddObjectToSelection(obj, true); });

            UpdateCenter();

            SelectionObject.Rotation = sourceRotation;

            go.ResetPrecalculations();

            this.SelectionObject.Position -= (go.WorldPosition - sourceWorldPosition);
            
        }
    }
}
