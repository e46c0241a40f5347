/*
 * Stores a layer segment as a list of object templates and creates objects from them on the owning
 * layer. AddObjectData resolves a part data id and falls back to a placeholder filled from
 * undefined_object when the id is unknown. Build sets the level's current layer, then instantiates
 * each template that passes the difficulty, game-mode, player-count and skip-expired filters. Each
 * object is placed at the offset position and its pk is shifted by pkOffset. Build registers pks
 * in pkDictionary and queues link requests in linkList instead of resolving them.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyreVel
{
    public class LayerSegmentData
    {
        public Layer MyLayer;

        public List<LayerSegmentObjectData> ObjectDataList;

        public LayerSegmentData(Layer layer)
        {
            MyLayer = layer;

            ObjectDataList = new List<LayerSegmentObjectData>();
        }

        /// <summary>
        /// An unknown id is still added. It gets a part data created by the level content, copied
        /// from undefined_object when that exists, and an error is logged.
        /// </summary>
        public LayerSegmentObjectData AddObjectData(string id)
        {
            PartData partData = GameCore.GetPartData(id, true);
            if (partData == null)
            {
                partData = MyLayer.MyLevel.Content.CreatePartData(id);

                PartData undefinedPartData = GameCore.GetPartData("undefined_object", true);
                if (undefinedPartData != null)
                    partData.CopyValuesFrom(undefinedPartData, false);

                GameCore.LogErr("Unable to add object data '{0}' to layer segment.", id);
            }

            LayerSegmentObjectData data = new LayerSegmentObjectData(partData);
            ObjectDataList.Add(data);

            return data;
        }

        public void Build(long pkOffset, Vector2 posOffset, Dictionary<long, GameObject> pkDictionary, List<KeyValuePair<GameObject, long>> linkList, bool bSkipExpiredObjects, ref List<GameObject> createdObjectList)
        {
            MyLayer.MyLevel.CurrentLayer = MyLayer;

            foreach (LayerSegmentObjectData data in ObjectDataList)
            {
                Vector2 pos = posOffset + data.Position;

                // Outside the editor, a template is skipped when the game difficulty falls outside
                // its inclusive DifficultyRange or its game-mode list lacks the current mode. It
                // is also skipped when its player-count rule is not met: 1 needs exactly one
                // player, 2 needs at least two.
                if (!GameCore.IsEditorEnabled && ((data.DifficultyRange.From > GameJnG.Difficulty) || (data.DifficultyRange.To < GameJnG.Difficulty)))
                    continue;

                if (!GameCore.IsEditorEnabled && (data.GameModeList != null) && !data.GameModeList.Contains((int)GameJnG.GameMode))
                    continue;
                if (!GameCore.IsEditorEnabled && ((data.ForPlayerCount == 1) && (GameJnG.PlayerCount != 1)))
                    continue;
                if (!GameCore.IsEditorEnabled && ((data.ForPlayerCount == 2) && (GameJnG.PlayerCount < 2)))
                    continue;

                // This filter applies even in the editor when both flags are on and the part data
                // opts in, either with a positive SkipExpired or with a negative one and an enemy
                // air or ground target class. Such objects are skipped when 1920 < X < camera X +
                // 1920, so with camera X 5000 that is X between 1920 and 6920.
                if (bSkipExpiredObjects && GameCore.SkipExpiredObjects && ((data.PartData.SkipExpired > 0) || ((data.PartData.SkipExpired < 0) && ((data.PartData.TargetClass & TargetClass.EnemyAir) > 0 || (data.PartData.TargetClass & TargetClass.EnemyGround) > 0))))
                {
                    if ((pos.X > 1920) && (pos.X < (MyLayer.MyLevel.Camera.Position.X + 1920)))
                        continue;
                }

                GameObject go = MyLayer.CreateObjectByPartData(data.PartData, pos, data.Scale, data.Rotation, data.ZOrder, data.CreatePhysBody);

                if (go == null)
                    continue;

                // Template pk 12 with a pkOffset of 1000 gives 1012, and MaxObjectPk keeps the
                // largest value seen.
                go.Pk = data.Pk + pkOffset;
                go.DifficultyRange = data.DifficultyRange;

                if (data.GameModeList != null)
                    go.GameModeList = new List<int>(data.GameModeList);

                go.ForPlayerCount = data.ForPlayerCount;

                MyLayer.MyLevel.MaxObjectPk = Math.Max(MyLayer.MyLevel.MaxObjectPk, go.Pk);

                go.IsLevelObject = true;

                // A zero TriggerPoint means none is set; otherwise it is shifted by the segment
                // offset, like the position.
                if (data.TriggerPoint != Vector2.Zero)
                    go.TriggerPoint = data.TriggerPoint + posOffset;

                go.TriggerPointMode = data.TriggerMode;

                go.SetColor(data.Color);

                // Each object gets its own path clone moved by the offset; the timeline clone is
                // not moved.
                if (data.Path != null)
                {
                    go.MyPath = data.Path.Clone(go, pkOffset);
                    go.MyPath.Move(posOffset);
                }

                if (data.TimeLine != null)
                    go.MyTimeLine = data.TimeLine.Clone(go, pkOffset);

                if (go.PolygonRenderer != null && data.PolygonVertexArray != null)
                {
                    go.PolygonRenderer.TextureOffset = data.PolygonTextureOffset;
                    go.PolygonRenderer.TextureMappingMode = data.PolygonTextureMappingMode;
                    go.PolygonRenderer.IsTopEnabled = data.IsPolygonTopEnabled;
                    go.PolygonRenderer.IsBottomEnabled = data.IsPolygonBottomEnabled;
                    go.PolygonRenderer.SetVertices(data.PolygonVertexArray);
                    go.CreateRigidBodyByPoygonRenderer();
                }

                // Edge data reuses an existing rigid body after ResetBody, or creates a new one
                // classed as Ground.
                if (data.EdgeVertexList != null)
                {
                    if (go.RigidBody == null)
                    {
                        go.CreateRigidBody();
                        go.PhysClass = PhysClass.Ground;
                    }
                    else
                    {
                        go.RigidBody.ResetBody();
                    }
                    go.HasEdge = true;

                    go.RigidBody.BuildEdgeBody(data.EdgeVertexList);
                }

                // Only positive pks are registered. A duplicate makes Dictionary.Add throw, which
                // is logged, and the object is still created and returned in createdObjectList.
                if (go.Pk > 0)
                    try { pkDictionary.Add(go.Pk, go); } catch (Exception ex) { GameCore.LogErr("Unable to add pk {0} in building segment of level '{1}', layer {2}. Ex: {3}", go.Pk, MyLayer.MyLevel.Id, MyLayer.Id, ex); };

                // Link targets get the same pkOffset, so they point at objects from this build.
                if (data.LinkPkArrray != null)
                {
                    foreach (int objectPk in data.LinkPkArrray)
                        linkList.Add(new KeyValuePair<GameObject, long>(go, objectPk + pkOffset));
                }

                createdObjectList.Add(go);
            }
        }

    }
}
