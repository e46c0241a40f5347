/*
 * Holds one parallax layer of a level and runs its per-frame update and drawing. The layer owns
 * game objects, Bezier paths, and particles and strip lines that are split into back and front
 * lists. Init must run before Update, Draw or Clear, because only Init creates the visible-object
 * list and sorter they use. Each frame Update rebuilds VisibleGameObjectList, removes dead
 * objects, updates the visible ones and then the effect lists, and Draw reads that same list.
 * Object, particle and strip-line lists come from GameCore.Allocator, and removed items and
 * cleared lists are handed back to it.
 */
using Microsoft.Xna.Framework.Graphics;
using SyreVel.JnG;
using System.Collections.Generic;
using System.Collections.Specialized;
using Microsoft.Xna.Framework;
using System.Linq;
using SyreVel.Debug;

namespace SyreVel
{
    public class Layer
    {
        public string Id;
        public GameLevel MyLevel;

        /// <summary>
        /// Objects owned by this layer, appended unless AddGameObject is given an index. Update and
        /// Init remove objects from this list.
        /// </summary>
        public List<GameObject> GameObjectList;

        public string EditorButtonCaption;
        public Color EditorButtonColor = Color.Black;

        /// <summary>
        /// Per-axis multiplier applied to the level scroll speed and to the camera X in Update's
        /// off-screen cull.
        /// </summary>
        public Vector2 ScrollFactor;
        public float LoopOffsetX;

        public float LoopX = -1;

        public int LoopCount;

        /// <summary>
        /// Component-wise product: a level speed of (100, 0) with ScrollFactor (0.5, 1) gives (50,
        /// 0).
        /// </summary>
        public Vector2 ScrollSpeed { get { return MyLevel.ScrollSpeed * ScrollFactor; } }

        public string CopyLoopLayerId;

        public bool IsEnabled = true;
        public int MinLOD;

        public Color AmbientLightColor = Color.White;

        public bool IsEnabledByEditor = true;

        /// <summary>
        /// True only when the layer is enabled by both the game and the editor, and MinLOD does not
        /// exceed Options.LevelOfDetails. For example, MinLOD 2 with detail level 1 gives false
        /// unless the editor is on, and Draw then returns at once.
        /// </summary>
        public bool IsUpdatable { get { return IsEnabled && IsEnabledByEditor && ((MinLOD <= Options.LevelOfDetails) || GameCore.IsEditorEnabled); } }

        public bool UsePhysics;

        public bool UseDistortion = true;

        public bool IsInMainGroup;

        public List<LayerSegmentData> SegmentList;

        public OrderedDictionary PathDictionary { get; internal set; }

        public List<Particle> ParticleListFront;
        public List<Particle> ParticleListBack;

        public List<StripLine> StripLineListFront;
        public List<StripLine> StripLineListBack;

        public int LightToMapNumber = 1;

        public int ShadowFromMapNumber = -1;
        public int ShadowToMapNumber = 1;

        /// <summary>
        /// Rebuilt by Update each frame from objects that are in LOD and either activated or on
        /// screen horizontally. It is then sorted, and Draw walks it from the end.
        /// </summary>
        public List<GameObject> VisibleGameObjectList;

        /// <summary>
        /// Only the constructor assigns this array, with three entries; nothing here fills them.
        /// </summary>
        public float[] LightMapFactorArray { get; private set; }

        VisibleObjectSorter VisibleObjectSorter;

        public float ShadowMapFactor;

        public Layer(GameLevel level, string id, float scrollFactorX, float scrollFactorY)
        {
            MyLevel = level;

            Id = id;

            // Replaces the field initializer's 1, so a new layer starts with -1.
            LightToMapNumber = -1;

            ScrollFactor = new Vector2(scrollFactorX, scrollFactorY);
            // Taken from the allocator. Clear hands each owning list back through the matching
            // DeleteOwning call before taking a fresh one.
            GameObjectList = GameCore.Allocator.GetGameObjectList();

            PathDictionary = new OrderedDictionary();

            ParticleListFront = GameCore.Allocator.GetParticleList();
            ParticleListBack = GameCore.Allocator.GetParticleList();

            StripLineListFront = GameCore.Allocator.GetStripLineList();
            StripLineListBack = GameCore.Allocator.GetStripLineList();

            AmbientLightColor = Color.White;

            LightMapFactorArray = new float[3];

            IsEnabledByEditor = true;
        }

        /// <summary>
        /// Calls Destroy on each object, walking backwards. Removal from the list is left to Update
        /// and Init, which drop objects whose IsDestroyed is set.
        /// </summary>
        public void DestroyAll()
        {
            for (int i = GameObjectList.Count - 1; i >= 0; i--)
                GameObjectList[i].Destroy();
        }

        /// <summary>
        /// Empties the layer: owning lists go back to the allocator and are replaced, while paths,
        /// segments, the visible list and the loop count are cleared. VisibleGameObjectList must
        /// already exist, which means Init has run.
        /// </summary>
        public void Clear()
        {
            LoopCount = 0;
            IsEnabled = true;

            if (SegmentList != null)
                SegmentList.Clear();

            GameCore.Allocator.DeleteOwningGameObjectList(GameObjectList);
            GameObjectList = GameCore.Allocator.GetGameObjectList();

            VisibleGameObjectList.Clear();

            PathDictionary.Clear();

            GameCore.Allocator.DeleteOwningParticleList(ParticleListFront);
            ParticleListFront = GameCore.Allocator.GetParticleList();

            GameCore.Allocator.DeleteOwningParticleList(ParticleListBack);
            ParticleListBack = GameCore.Allocator.GetParticleList();

            GameCore.Allocator.DeleteOwningStripLineList(StripLineListFront);
            StripLineListFront = GameCore.Allocator.GetStripLineList();

            GameCore.Allocator.DeleteOwningStripLineList(StripLineListBack);
            StripLineListBack = GameCore.Allocator.GetStripLineList();
        }

        /// <summary>
        /// Purges destroyed objects, creates the visible list and sorter, and computes each path's
        /// length. It then runs Init on every object, followed by LevelInit on those not yet
        /// level-initialised.
        /// </summary>
        public void Init()
        {
            LoopCount = 0;

            for (int i = GameObjectList.Count - 1; i >= 0; i--)
            {
                if (GameObjectList[i].IsDestroyed)
                {
                    GameCore.Allocator.DeleteGameObject(GameObjectList[i]);
                    GameObjectList.RemoveAt(i);
                }
            }

            VisibleGameObjectList = GameCore.Allocator.GetGameObjectList();
            VisibleObjectSorter = new VisibleObjectSorter();

            foreach (BezierPath path in PathDictionary.Values)
                path.CalculateLength();

            // The snapshot lets objects add to or remove from GameObjectList during Init without
            // breaking enumeration. Objects added during these loops are not initialised here, and
            // every Init finishes before any LevelInit starts.
            List<GameObject> objectListCopy = GameObjectList.ToList();
            foreach (GameObject go in objectListCopy)
                go.Init();

            foreach (GameObject go in objectListCopy)
            {
                if (!go.IsLevelInitDone)
                    go.LevelInit();
            }
        }

        /// <summary>
        /// Creates the segment list on first use; each new segment is bound to this layer and
        /// appended.
        /// </summary>
        public LayerSegmentData AddSegment()
        {
            LayerSegmentData data = new LayerSegmentData(this);

            if (SegmentList == null)
                SegmentList = new List<LayerSegmentData>();

            SegmentList.Add(data);

            return data;
        }

        /// <summary>
        /// Rebuilds the visible list, destroys far-off objects and removes dead ones, updates
        /// visible objects in sorted order, then updates and trims both particle lists and both
        /// strip-line lists.
        /// </summary>
        public void Update(float elapsedTime)
        {
            if (IsEnabledByEditor)
            {
                DebugInfo.LayerParticleCountBack += ParticleListBack.Count;
                DebugInfo.LayerParticleCountFront += ParticleListFront.Count;

                DebugInfo.LayerStripLineCountBack += StripLineListBack.Count;
                DebugInfo.LayerStripLineCountFront += StripLineListFront.Count;
            }

            VisibleGameObjectList.Clear();

            // Walks backwards so that RemoveAt(i) does not skip the next object.
            for (int i = GameObjectList.Count - 1; i >= 0; i--)
            {
                GameObject go = GameObjectList[i];

                go.UpdateOnScreenState();

                // Outside the editor, a normal-mode object is destroyed when its right edge lies
                // more than 1920 units left of the camera X scaled by its layer's X factor. For
                // example, camera X 4000 with factor 0.5 gives a threshold of 80.
                if (!GameCore.IsEditorEnabled && (go.ActiveMode == ActiveModeEnum.Normal))
                {
                    if (go.WorldPosition.X + go.VisibilityRect.Right < (go.MyCamera.Position.X * go.MyLayer.ScrollFactor.X) - 1920.0f)
                        go.Destroy();
                }

                // Destroyed objects are returned to the allocator. Outside the editor, a child
                // whose parent is not a hero is also dropped from this list, but it is not
                // deleted.
                if (go.IsDestroyed || ((go.ParentObject != null) && !GameCore.IsEditorEnabled && !go.ParentObject.IsHero))
                {
                    if (go.IsDestroyed)
                        GameCore.Allocator.DeleteGameObject(go);

                    GameObjectList.RemoveAt(i);
                    continue;
                }

                if (!GameCore.IsEditorEnabled)
                    go.UpdateTriggerPoint();

                go.UpdateInActionState();

                // Visible objects skip the rigid-body check. An out-of-LOD object with an enabled
                // rigid body has it switched off, and nothing in this method turns it back on.
                if (go.IsInLOD && (go.IsActivated || go.IsOnScreenX))
                {
                    VisibleGameObjectList.Add(go);
                    continue;
                }

                if (!go.IsInLOD && (go.RigidBody != null) && go.RigidBody.IsEnabled)
                    go.RigidBody.IsEnabled = false;
            }
            // The update loop and Draw both use the order produced by VisibleObjectSorter, read
            // from the end.
            VisibleObjectSorter.Sort(VisibleGameObjectList);

            for (int i = VisibleGameObjectList.Count - 1; i >= 0; i--)
            {
                GameObject go = VisibleGameObjectList[i];
                go.Update(elapsedTime);
                // In the editor, an object that is not updatable still gets UpdatePosition(0)
                // after Update.
                if (!go.IsUpdatable && GameCore.IsEditorEnabled)
                    go.UpdatePosition(0);
            }

            for (int i = ParticleListBack.Count - 1; i >= 0; i--)
            {
                Particle p = ParticleListBack[i];

                p.Update(elapsedTime);

                // While this list holds more than MaxParticleCountPerLayer, each particle under
                // half its life is destroyed. Count drops with each removal, so culling stops at
                // the cap: with a cap of 100 and 103 particles, it stops after three removals.
                if ((ParticleListBack.Count > GameCore.MaxParticleCountPerLayer) && (p.GetLifePercentage() < 0.5f))
                    p.Destroy();

                if (p.IsDestroyed)
                {
                    GameCore.Allocator.DeleteParticle(p);
                    ParticleListBack.RemoveAt(i);
                }
            }

            for (int i = ParticleListFront.Count - 1; i >= 0; i--)
            {
                Particle p = ParticleListFront[i];

                p.Update(elapsedTime);

                if ((ParticleListFront.Count > GameCore.MaxParticleCountPerLayer) && (p.GetLifePercentage() < 0.5f))
                    p.Destroy();

                if (p.IsDestroyed)
                {
                    GameCore.Allocator.DeleteParticle(p);
                    ParticleListFront.RemoveAt(i);
                }
            }

            for (int i = StripLineListFront.Count - 1; i >= 0; i--)
            {
                StripLine strip = StripLineListFront[i];

                strip.Update(elapsedTime);

                // A destroyed strip line stays in the list, and keeps being updated, until it has
                // no particles left.
                if (strip.IsDestroyed && !strip.HasParticles)
                {
                    GameCore.Allocator.DeleteStripLine(strip);
                    StripLineListFront.RemoveAt(i);
                }
            }

            for (int i = StripLineListBack.Count - 1; i >= 0; i--)
            {
                StripLine strip = StripLineListBack[i];

                strip.Update(elapsedTime);

                if (strip.IsDestroyed && !strip.HasParticles)
                {
                    GameCore.Allocator.DeleteStripLine(strip);
                    StripLineListBack.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Draws back strip lines and back particles, then visible objects with heroes inserted on
        /// the main layer, then front strip lines, front particles and an optional debug overlay.
        /// Each DrawBegin is preceded by EffectLight.LayerBeginDraw for this layer.
        /// </summary>
        public void Draw()
        {
            if (!IsUpdatable)
                return;

            DebugInfo.AddLayer(Id);

            bool bHeroesDrawn = false;

            GameCore.EffectLight.LayerBeginDraw(this);
            GameCore.EffectLightBasic.LayerBeginDraw(this);

            GameCore.DrawBegin(MyLevel.Camera.WorldMatrixCurrentLayer);

            GameCore.EffectParticle.UpdateView();
            // Particle ambient light is the layer colour scaled by the level's AmbientFactor;
            // White with a factor of 0.5 gives (0.5, 0.5, 0.5).
            GameCore.EffectParticle.MyEffect.Parameters["ambientLight"].SetValue(AmbientLightColor.ToVector3() * MyLevel.AmbientFactor);

            // The triangle batch is begun and ended even when there are no back strips.
            GameCore.TriangleBatchTextured.Begin(BlendState.AlphaBlend, MyLevel.Camera.WorldMatrixCurrentLayer, SamplerState.LinearWrap, 0);
            if (StripLineListBack.Count > 0)
            {
                foreach (StripLine strip in StripLineListBack)
                {
                    strip.Draw(GameCore.TriangleBatchTextured);
                    DebugInfo.CurrentLayer.LayerStrips++;
                }
            }
            GameCore.TriangleBatchTextured.End();

            Particle.DrawParticleList(this, ParticleListBack);
            if (ParticleListBack.Count > 0)
                DebugInfo.CurrentLayer.LayerParticleLists++;

            GameCore.DrawEnd();

            GameCore.EffectLight.LayerBeginDraw(this);

            GameCore.DrawBegin(MyLevel.Camera.WorldMatrixCurrentLayer);

            // zorder holds the ZOrder of the last flush. After drawing an object whose ZOrder
            // differs, the sprite batch is ended and restarted and the new ZOrder is recorded.
            int zorder = 0;
            for (int i = VisibleGameObjectList.Count - 1; i >= 0; i--)
            {
                GameObject go = VisibleGameObjectList[i];

                // On the main layer with a hero list, heroes are drawn once, just before the first
                // object in this order with ZOrder above 0. The check after the loop draws them
                // last if no object qualified.
                if (!bHeroesDrawn && (MyLevel.HeroList != null) && (this == MyLevel.MainLayer) && (go.ZOrder > 0))
                {
                    MyLevel.DrawHeroes(this);
                    bHeroesDrawn = true;
                }

                go.Draw(GameCore.SpriteBatch);
                if (go.ZOrder != zorder)
                {
                    GameCore.DrawEnd();

                    GameCore.EffectLight.LayerBeginDraw(this);
                    GameCore.DrawBegin(MyLevel.Camera.WorldMatrixCurrentLayer);
                    zorder = go.ZOrder;

                    DebugInfo.CurrentLayer.LayerZFlushes++;
                }

                DebugInfo.CurrentLayer.LayerObjects++;
            }

            if (!bHeroesDrawn && (this == MyLevel.MainLayer) && (MyLevel.HeroList != null))
                MyLevel.DrawHeroes(this);

            // Counts the final flush as well as those made inside the loop.
            DebugInfo.CurrentLayer.LayerZFlushes++;
            GameCore.DrawEnd();

            if (StripLineListFront.Count > 0)
            {
                GameCore.TriangleBatchTextured.Begin(BlendState.AlphaBlend, MyLevel.Camera.WorldMatrixCurrentLayer, SamplerState.LinearWrap, 0);
                foreach (StripLine strip in StripLineListFront)
                {
                    strip.Draw(GameCore.TriangleBatchTextured);
                    DebugInfo.CurrentLayer.LayerStrips++;
                }
                GameCore.TriangleBatchTextured.End();
            }

            Particle.DrawParticleList(this, ParticleListFront);
            if (ParticleListFront.Count > 0)
                DebugInfo.CurrentLayer.LayerParticleLists++;

            // The debug overlay is shown only outside the editor and shop menu. Each visible
            // object gets its own sprite begin/end pair, with path and timeline shown in
            // quick-info mode 1 and quick info for objects with part data.
            if (Options.DebugPath && !GameCore.IsEditorEnabled && !GameCore.IsShopMenuEnabled)
            {
                foreach (GameObject go in VisibleGameObjectList)
                {
                    GameCore.Editor.SpriteDrawBegin();
                    if (Options.DebugQuickInfoMode == 1)
                    {
                        GameCore.Editor.DrawPath(go);
                        if (go.CurrentTimeLine != null)
                            GameCore.Editor.ToolTimeLine.Draw(MyLevel.Camera.CurrentLayerPosToScreen(go.WorldPosition), go.CurrentTimeLine, go.TimeLineTime, new Vector2(0, -25));
                    }

                    if (go.PartData != null)
                    {
                        Vector2 screenPos = go.GetScreenPos();
                        screenPos += go.PartData.DebugOffset;
                        GameCore.Editor.DrawQuickInfo(go, ref screenPos, 0);
                    }

                    GameCore.Editor.SpriteDrawEnd();
                }
            }
        }

        /// <summary>
        /// A non-negative index inserts at that position, otherwise the object is appended. Objects
        /// added while LoopCount is 0, or whose part data has IsAlwaysInStats set, count toward
        /// level stats.
        /// </summary>
        public void AddGameObject(GameObject go, int index = -1)
        {
            if (index >= 0)
                GameObjectList.Insert(index, go);
            else
                GameObjectList.Add(go);

            go.SetLayer(this);
            go.CreateTime = MyLevel.Timer;

            if ((LoopCount == 0) || ((go.PartData != null) && go.PartData.IsAlwaysInStats))
                go.IsInLevelStats = true;
        }

        /// <summary>
        /// MyLayerBack and FirstMainLayerBack go to the back list; every other space goes to the
        /// front list.
        /// </summary>
        public void AddStripLine(StripLine sl, ParticleSpace space)
        {
            if ((space == ParticleSpace.MyLayerBack) || (space == ParticleSpace.FirstMainLayerBack))
            {
                StripLineListBack.Add(sl);
                return;
            }

            StripLineListFront.Add(sl);
        }

        /// <summary>
        /// Path ids must be unique per layer; a duplicate is logged and the existing path is kept.
        /// </summary>
        public void AddPath(BezierPath path)
        {
            if (!PathDictionary.Contains(path.Id))
                PathDictionary.Add(path.Id, path);
            else
                GameCore.LogErr(string.Format("Path '{0}' is already in layer '{1}'.", path.Id, Id));
        }

        public GameObject CreateObjectByPartData(string partDataId, Vector2 pos, Vector2 scale, float rotation, int zorder = 0, bool bCreateRigidBody = true)
        {
            return CreateObjectByPartData(GameCore.GetPartData(partDataId, true), pos, scale, rotation, zorder, bCreateRigidBody);
        }

        /// <summary>
        /// Null part data is logged and yields null. Otherwise the object is created for this layer
        /// and appended through AddGameObject, which sets its layer, creation time and stats flag.
        /// </summary>
        public GameObject CreateObjectByPartData(PartData partData, Vector2 pos, Vector2 scale, float rotation, int zorder = 0, bool bCreateRigidBody = true)
        {
            if (partData == null)
            {
                GameCore.LogErr("Unable to create object - part data is null.");
                return null;
            }

            GameObject go = GameObject.CreateByPartData(partData, null, partData.Id, pos, scale, rotation, zorder, null, bCreateRigidBody, this);
            AddGameObject(go);

            return go;
        }

        /// <summary>
        /// Clears resultList, then adds each object whose Position lies inside the rectangle.
        /// Bounds are inclusive, so an object exactly at bottomRight is included.
        /// </summary>
        public void GetGameObjectsInRect(Vector2 topLeft, Vector2 bottomRight, ref List<GameObject> resultList)
        {
            resultList.Clear();

            foreach (GameObject go in GameObjectList)
            {
                if ((go.Position.X >= topLeft.X) &&
                    (go.Position.Y >= topLeft.Y) &&
                    (go.Position.X <= bottomRight.X) &&
                    (go.Position.Y <= bottomRight.Y))
                    resultList.Add(go);
            }
        }

        public override string ToString()
        {
            return Id;
        }
    }
}
