namespace SyreVel
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    using FarseerPhysics;
    using FarseerPhysics.Collision;
    using FarseerPhysics.Dynamics;
    using FarseerPhysics.Dynamics.Contacts;
    using FarseerPhysics.Dynamics.Joints;
    using FarseerPhysics.Factories;
    using FarseerPhysics.Common;

    using SyreVel.Debug;
    using SyreVel.JnG;
    using SyreVel.Script;


#if MONO && !ANDROID
#endif

    /// <summary>
    /// Game level
    /// </summary>
    public class GameLevel
    {
        //=====

        /// <summary>
        /// Delegate called after a level had been started
        /// </summary>
        public delegate void OnEventHandler();

        /// <summary>
        /// OnLevelBegin event
        /// </summary>
        public event OnEventHandler OnLevelBegin;

        //=====

        /// <summary>
        /// Delegate called after a game object had been killed
        /// </summary>
        /// <param name="go"></param>
        public delegate void OnGameObjectEventHandler(GameObject go);

        /// <summary>
        /// OnObjectKill event
        /// </summary>
        public event OnGameObjectEventHandler OnObjectKill;

        //====================

        /// <summary>
        /// Level data (ini file values)
        /// </summary>
        public LevelData LevelData;

        /// <summary>
        /// Additional layer file with decals
        /// </summary>
        public const string LOADER_FILENAME = "loader.jnl";

        /// <summary>
        /// Name of a file containing music for the level
        /// </summary>
        public string MusicFileName;

        /// <summary>
        /// Level timer
        /// </summary>
        public float Timer;

        /// <summary>
        /// Physic world
        /// </summary>
        public World PhysWorld;

        /// <summary>
        /// Hero score emitter data
        /// </summary>
        public ParticleEmitterData ScoreEmitterData;

        /// <summary>
        /// Hero hp/bonus text emitter data
        /// </summary>
        public ParticleEmitterData HerotTextEmitterData;

        /// <summary>
        /// Current selected layer
        /// </summary>
        public Layer CurrentLayer;

        /// <summary>
        /// Main layer
        /// </summary>
        public Layer MainLayer;

        /// <summary>
        /// First layer with physics
        /// </summary>
        public Layer FirstMainLayer;

        /// <summary>
        /// Last layer with physics
        /// </summary>
        public Layer LastMainLayer;

        /// <summary>
        /// Last layer containing particles
        /// </summary>
        public Layer LastParticleLayer;

        /// <summary>
        /// Layer containing particles on front
        /// </summary>
        public Layer FrontParticleLayer;

        /// <summary>
        /// Last layer containing distortion particles
        /// </summary>
        public Layer LastDistortionLayer;

        /// <summary>
        /// Shader factor
        /// </summary>
        public Vector3 AmbientFactor;

        /// <summary>
        /// Gravity physic constant
        /// </summary>
        public Vector2 Gravity;

        /// <summary>
        /// Cutscene mode
        /// </summary>
        public int CutsceneMode;

        /// <summary>
        /// First Pk to be generated in loader.jnl
        /// </summary>
        public int FirstObjectPk;

        public long MaxObjectPk;

        /// <summary>
        /// List of level layers
        /// </summary>
        public List<Layer> LayerList;

        /// <summary>
        /// Level particle list in distortion layers
        /// </summary>
        public List<Particle> ParticleListDistortion;

        /// <summary>
        /// List of objects used in the level editor
        /// </summary>
        public List<GameObject> PreviewObjectList;

        /// <summary>
        /// List of warning texts 
        /// </summary>
        public List<WarningText> WarningTextList;

        /// <summary>
        /// List of safe point for hero
        /// </summary>
        public List<SafePoint> SafePointList;

        /// <summary>
        /// List of heroes in the level
        /// </summary>
        public List<Hero> HeroList;

        /// <summary>
        /// Content maintained by the level
        /// </summary>
        public GameContent Content;

        /// <summary>
        /// Debriefing mode
        /// </summary>
        public int DebriefingMode
        {
            get
            {
                if (LevelData != null)
                {
                    return LevelData.DebriefingMode;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Pause state
        /// </summary>
        public bool PhysicsPaused;

        /// <summary>
        /// Wanted to ignore results from previous level
        /// </summary>
        public bool IgnoreTakenValues;

        /// <summary>
        /// Always compensate camera scrolling?
        /// </summary>
        public bool AlwaysCompensateScrolling
        {
            get 
            { 
                return ScrollSpeed.X > 200f; 
            }
        }

        /// <summary>
        /// Level full filename
        /// </summary>
        public string FileName;

        /// <summary>
        /// Current content archive
        /// </summary>
        public ContentArchive ContentArchive;

        /// <summary>
        /// Level id
        /// </summary>
        public string Id
        {
            get;
            private set;
        }

        /// <summary>
        /// Level camera
        /// </summary>
        public Camera Camera;

        /// <summary>
        /// Quake value
        /// </summary>
        public float Quake
        {
            set
            {
                Camera.AddQuake(value);
            }
        }

        /// <summary>
        /// Level size
        /// </summary>
        public Vector2 Size;

        /// <summary>
        /// Original size
        /// </summary>
        public Vector2 OriginalSize;

        /// <summary>
        /// Scroll speed
        /// </summary>
        public Vector2 ScrollSpeed;

        /// <summary>
        /// Original ScrollSpeed
        /// </summary>
        public Vector2 StartScrollSpeed;

        /// <summary>
        /// List of texts shown on levelbegin
        /// </summary>
        public List<string> LocationTextList;

        /// <summary>
        /// Disables warning: no bullet time text
        /// </summary>
        public bool NoBulletTime;

        /// <summary>
        /// Score required to finish a level
        /// </summary>
        public long FinishScore;

        //=====

        /// <summary>
        /// Initialize the level
        /// </summary>
        public void Init()
        {
            Content = new GameContent();
            LayerList = new List<Layer>();
            Gravity = new Vector2(0f, 9.8f);
            PhysWorld = new World(Gravity);
            ParticleListDistortion = GameCore.Allocator.GetParticleList();
            SafePointList = new List<SafePoint>();
            FinishScore = 0;
            Camera = new Camera(this);
            ConvertUnits.SetDisplayUnitToSimUnitRatio(64f);
            LocationTextList = new List<string>();
            WarningTextList = new List<WarningText>();
        }

        /// <summary>
        /// Create new layer and add to LayerList
        /// </summary>
        public Layer CreateLayer(string id, float scrollFactorX, float scrollFactorY, Color? ambientColor = null)
        {
            Layer layer;

            layer = new Layer(this, id, scrollFactorX, scrollFactorY);
            if (ambientColor.HasValue)
            {
                layer.AmbientLightColor = ambientColor.Value;
            }
            LayerList.Add(layer);

            return layer;
        }

        /// <summary>
        /// Create Layer with default ambient factor color
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Layer CreateLayer(string id)
        {
            return CreateLayer(id, 1f, 1f, Color.White);
        }

        /// <summary>
        /// Sets a layer as main
        /// </summary>
        private void SetDefaultMainLayer()
        {
            foreach (Layer layer in LayerList)
            {
                if (layer.ScrollFactor.X == 1f)
                {
                    MainLayer = layer;
                    break;
                }
            }

            if (MainLayer == null && LayerList.Count > 0)
            {
                MainLayer = LayerList[0];
            }

            MainLayer.UsePhysics = true;
        }

        /// <summary>
        /// Loops a layer in a level while the hero is being scrolling
        /// </summary>
        /// <param name="loopLayer">loopLayer to be looped</param>
        public void LoopLayer(Layer loopLayer)
        {
            Dictionary<long, GameObject> createdObjectPk = new Dictionary<long, GameObject>();
            List<KeyValuePair<GameObject, long>> linkList = new List<KeyValuePair<GameObject, long>>();
            List<GameObject> createdObjectList = new List<GameObject>();

            long maxObjectPk = this.MaxObjectPk;

            //make more copies if neccesary
            do
            {
                loopLayer.LoopCount++;
                //extend the level size
                if (loopLayer == MainLayer)
                {
                    this.Size.X += loopLayer.LoopOffsetX;
                }
            }
            while (loopLayer.MyLevel.Camera.Position.X * loopLayer.ScrollFactor.X >= loopLayer.LoopX + loopLayer.LoopOffsetX * (loopLayer.LoopCount + 1));

            if (loopLayer.SegmentList != null && loopLayer.SegmentList.Count > 1)
            {
                loopLayer.SegmentList[1].Build(maxObjectPk, new Vector2(loopLayer.LoopOffsetX * loopLayer.LoopCount, 0f),
                    createdObjectPk, linkList, false, ref createdObjectList);
            }

            BuildLinks(createdObjectPk, linkList);

            BuildEventLinks(createdObjectPk, createdObjectList);

            BuildAutoLinks(createdObjectList);

            foreach (GameObject obj in createdObjectList)
            {
                obj.Init();
                obj.LevelInit();
                obj.DoOnLevelBegin();
            }
        }

        /// <summary>
        /// Finds a layer by id
        /// </summary>
        /// <param name="id">Layer Id</param>
        /// <returns>Layer object</returns>
        public Layer GetLayerById(string id)
        {
            foreach (Layer layer in LayerList)
            {
                if (id.Equals(layer.Id, StringComparison.OrdinalIgnoreCase))
                {
                    return layer;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets a layer as current and use it for game object creation
        /// </summary>
        /// <param name="id">Layer id</param>
        public void UseLayer(string id)
        {
            CurrentLayer = GetLayerById(id);
            if (CurrentLayer == null)
            {
                GameCore.LogErr("Unable to use undefined layer '{0}'", id);
            }
        }

        /// <summary>
        /// Add new object to a list of preview objects in the level editor
        /// </summary>
        /// <param name="go">Object to be added to a list of preview objects</param>
        public void AddOjectToPreviewList(GameObject go)
        {
            if (PreviewObjectList == null)
            {
                PreviewObjectList = GameCore.Allocator.GetGameObjectList();
            }
            PreviewObjectList.Add(go);
        }

        /// <summary>
        /// Destroy a list of preview objects in the level editor
        /// </summary>
        public void DestroyPreviewList()
        {
            if (PreviewObjectList != null)
            {
                PreviewObjectList = GameCore.Allocator.DeleteOwningGameObjectList(PreviewObjectList);
            }
        }

        /// <summary>
        /// Adds warning text
        /// </summary>
        /// <param name="text">A text</param>
        /// <param name="color">Text color</param>
        /// <param name="bHideOld">Hide all other warning texts</param>
        /// <returns>Warning text object</returns>
        public WarningText AddWarningText(string text, Color color, bool bHideOld = true)
        {
            WarningText warningText;

            if (!Options.WarningTexts)
            {
                return null;
            }

            warningText = new WarningText(text, color);
            if (bHideOld)
            {
                WarningTextList.ForEach(txt => txt.SetState(WarningTextStateEnum.Hiding));
            }
            WarningTextList.Add(warningText);

            return warningText;
        }

        /// <summary>
        /// Creates a new path for the hero movement
        /// </summary>
        /// <param name="id">Path id</param>
        /// <param name="gameObject">A game object moving along given path</param>
        /// <returns></returns>
        public BezierPath CreatePath(string id, GameObject gameObject)
        {
            BezierPath path;

            path = new BezierPath(id, gameObject);
            CurrentLayer.AddPath(path);

            return path;
        }

        /// <summary>
        /// Creates a new path for the hero movement
        /// </summary>
        /// <param name="id">Path id</param>
        /// <param name="x">X coordinate</param>
        /// <param name="y">Y coordinate</param>
        /// <param name="gameObject">A game object moving along given path</param>
        /// <returns></returns>
        public BezierPath CreatePath(string id, float x, float y, GameObject gameObject)
        {
            BezierPath path;

            path = CreatePath(id, gameObject);
            path.AddPoint(x, y);

            return path;
        }

        /// <summary>
        /// Adds safe point for hero
        /// </summary>
        /// <param name="pos">Position</param>
        /// <returns>Safe point object</returns>
        public SafePoint AddSafePoint(Vector2 pos)
        {
            SafePoint safePoint;
            safePoint = new SafePoint();
            safePoint.Position = pos;
            SafePointList.Add(safePoint);
            return safePoint;
        }

        /// <summary>
        /// Removes a safe point
        /// </summary>
        /// <param name="safePoint">Safe point to be removed</param>
        public void RemoveSafePoint(SafePoint safePoint)
        {
            SafePointList.Remove(safePoint);
            SortSafePointList();
        }

        /// <summary>
        /// Sorts all safe points ascendly by x coordinate
        /// </summary>
        public void SortSafePointList()
        {
            SafePointList = SafePointList.OrderBy(sp => sp.Position.X).ToList();
        }

        /// <summary>
        /// Gets a nearest position of a safe point
        /// </summary>
        /// <param name="posX">Hero x coordinate position</param>
        /// <returns>Safe position</returns>
        public Vector2 GetNearestSafePosition(float posX)
        {
            SafePoint sp1 = null;
            SafePoint sp2 = null;

            foreach (SafePoint sp in SafePointList)
            {
                if (sp.Position.X >= posX)
                {
                    sp2 = sp;
                    break;
                }

                sp1 = sp;
            }

            if (sp2 == null)
            {
                if (sp1 != null)
                {
                    return new Vector2(posX, sp1.Position.Y);
                }
            }
            else
            {
                if (sp1 == null)
                {
                    return new Vector2(posX, sp2.Position.Y);
                }

                Vector2 diff;

                diff = sp2.Position - sp1.Position;
                return new Vector2(posX, sp1.Position.Y + diff.Y * (posX - sp1.Position.X) / diff.X);
            }

            return new Vector2(posX, 0f);
        }

        /// <summary>
        /// Returns a list of everything in range
        /// </summary>
        /// <param name="center">Range center</param>
        /// <param name="targetClasses">Targetted classes</param>
        /// <param name="maxDistance">Range</param>
        /// <param name="ignoreList">Object in this list will never be considered as acceptable objects</param>
        /// <param name="bOlyHittable">Consider only hittable objects</param>
        /// <returns>Found objects</returns>
        public List<GameObject> GetVisibleObjectsInRangeInAllPhysLayers(Vector2 center, TargetClass targetClasses, float maxDistance, List<GameObject> ignoreList = null, bool bOlyHittable = false)
        {
            float maxTargetDistance2;
            List<GameObject> affectedObjects;

            maxTargetDistance2 = maxDistance * maxDistance;
            affectedObjects = GameCore.Allocator.GetGameObjectList();

            foreach (Layer layer in LayerList)
            {
                if (layer.UsePhysics)
                {
                    for (int i = 0, count = layer.VisibleGameObjectList.Count; i < count; i++)
                    {
                        GameObject go = layer.VisibleGameObjectList[i];
                        if (!go.IsDestroyed)
                        {
                            if (
                                    (
                                        (!bOlyHittable || !go.IsKilled && !go.IsImmortal && go.IsActivated && go.IsTriggerFree)
                                        ||
                                        (
                                            go.TargetPart != null && !go.TargetPart.IsDestroyed && !go.TargetPart.IsKilled
                                        )
                                    )
                                    &&
                                    (targetClasses & go.TargetClass) != 0 &&
                                    Vector2.DistanceSquared(center, go.GetTargetWorldPosition()) <= maxTargetDistance2
                                )
                            {
                                if (ignoreList == null || !ignoreList.Contains(go))
                                {
                                    affectedObjects.Add(go);
                                }
                            }
                        }
                    }
                }
            }

            return affectedObjects;
        }

        /// <summary>
        /// Returns a list of physics bodies in range
        /// </summary>
        /// <param name="center">Range center</param>
        /// <param name="targetClasses">Targetted classes</param>
        /// <param name="maxDistance">Range</param>
        /// <param name="ignoreList">Object in this list will never be considered as acceptable objects</param>
        /// <param name="bOlyHittable">Consider only hittable objects</param>
        /// <returns>Found objects</returns>
        public List<GameObject> GetPhysPartsInRangeInAllPhsLayers(Vector2 center, TargetClass targetClasses, float maxDistance, List<GameObject> ignoreList = null, bool bOlyHittable = false)
        {
            List<GameObject> affectedObjects;
            AABB aabb;

            affectedObjects = GameCore.Allocator.GetGameObjectList();
            aabb.LowerBound = ConvertUnits.ToSimUnits(center) - new Vector2(ConvertUnits.ToSimUnits(maxDistance));
            aabb.UpperBound = ConvertUnits.ToSimUnits(center) + new Vector2(ConvertUnits.ToSimUnits(maxDistance));

            PhysWorld.QueryAABB(fixture =>
                {
                    if (fixture.Body.UserData.GetType() == typeof(GameObject))
                    {
                        GameObject go = (GameObject)fixture.Body.UserData;
                        if (!go.IsDestroyed)
                        {
                            if (
                                    !bOlyHittable ||
                                    (
                                        !go.IsKilled && !go.IsImmortal && go.IsActivated
                                    ))
                            {
                                if ((targetClasses & go.TargetClass) != 0)
                                {
                                    if (ignoreList == null || !ignoreList.Contains(go))
                                    {
                                        if (!affectedObjects.Contains(go))
                                        {
                                            affectedObjects.Add(go);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    return true;
                }, ref aabb);

            return affectedObjects;
        }

        /// <summary>
        /// Finds the nearest object
        /// </summary>
        /// <param name="center">Start point</param>
        /// <param name="targetClasses">Targetted classes</param>
        /// <param name="maxDistance">Range</param>
        /// <param name="ignoreList">Object in this list will never be considered as acceptable objects</param>
        /// <param name="bOnlyHittable">Consider only hittable objects</param>
        /// <returns>The nearest object</returns>
        public GameObject FindNearestObject(Vector2 center, TargetClass targetClasses, float maxDistance = 2000, 
            List<GameObject> ignoreList = null, bool bOnlyHittable = false)
        {
            GameObject nearestObject = null;
            List<GameObject> affectedObjects = GetVisibleObjectsInRangeInAllPhysLayers(center, targetClasses, maxDistance, ignoreList, bOnlyHittable);

            float nearestDistance2 = maxDistance * maxDistance;
            foreach (GameObject go in affectedObjects)
            {
                float distance2 = Vector2.DistanceSquared(center, go.WorldPosition);
                if (distance2 < nearestDistance2)
                {
                    nearestDistance2 = distance2;
                    nearestObject = go;
                }
            }
            GameCore.Allocator.DeleteAliasingGameObjectList(affectedObjects);

            return nearestObject;
        }

        /// <summary>
        /// Hit list of objects with shock wave
        /// </summary>
        /// <param name="hittingObject">Shock object</param>
        /// <param name="objectsInRange">List of objects in range</param>
        /// <param name="epicentrumPos">Epicentrum position</param>
        /// <param name="targetClasses">Targetted classes</param>
        /// <param name="damageType">Damage type</param>
        /// <param name="damage">Damage</param>
        /// <param name="physForce">Physic force</param>
        /// <param name="ignoreList">Object in this list will never be considered as acceptable objects</param>
        /// <param name="onlyHitable">Use only hittable objects</param>
        /// <param name="wantResult">True to get results</param>
        /// <returns>The hitted objects on the list</returns>
        public List<GameObject> ShockHit(GameObject hittingObject, List<GameObject> objectsInRange, Vector2 epicentrumPos,
            TargetClass targetClasses, DamageTypeEnum damageType, float damage, float physForce,
            List<GameObject> ignoreList = null, bool onlyHitable = false, bool wantResult = true)
        {
            List<GameObject> hittedObject;

            hittedObject = wantResult ? GameCore.Allocator.GetGameObjectList() : null; 

            Dictionary<GameObject, List<GameObject>> mainPartList = new Dictionary<GameObject, List<GameObject>>();

            //hit game objects
            foreach (GameObject go in objectsInRange)
            {
                if (go != hittingObject && go.IsActivated && !go.IsKilled && !go.IsDestroyed)
                {
                    if (go.RigidBody != null && physForce != 0f && go.IsDynamic)
                    {
                        Vector2 direction = go.RigidBody.WorldCenter - epicentrumPos;
                        if (direction != Vector2.Zero)
                        {
                            direction = Vector2.Normalize(direction) * physForce;
                        }
                        else
                        {
                            direction = Utils.GetVelocityVector2(physForce, Utils.GetRandom(0f, MathHelper.TwoPi));
                        }

                        if (go.Velocity.LengthSquared() < 250000f && !go.PartData.IgnoreShock)
                        {
                            go.RigidBody.ApplyLinearImpulse(direction);
                            if (go.RigidBody.AngularVelocity > -40f && go.RigidBody.AngularVelocity < 40f)
                            {
                                float r;

                                r = Utils.GetRotationFromZero(direction);
                                float impulse = go.RigidBody.Mass;
                                if (r < 0f)
                                {
                                    impulse *= -1;
                                }

                                go.RigidBody.ApplyAngularImpulse(impulse);

                                if (go.RigidBody.AngularVelocity > 20f)
                                {
                                    go.RigidBody.AngularVelocity = 20f;
                                }
                                else if (go.RigidBody.AngularVelocity < -20f)
                                {
                                    go.RigidBody.AngularVelocity = -20f;
                                }
                            }
                        }

                        go.DoOnShockHit(damageType, direction, hittingObject);
                    }

                    //group by main objects
                    GameObject mobj;

                    mobj = go.GetMainPart();
                    if (mainPartList.ContainsKey(mobj))
                    {
                        mainPartList[mobj].Add(go);
                    }
                    else
                    {
                        List<GameObject> list;
                        
                        list = GameCore.Allocator.GetGameObjectList();
                        list.Add(go);

                        mainPartList.Add(mobj, list);

                        if (hittedObject != null)
                        {
                            hittedObject.Add(mobj);
                        }
                    }
                }
            }

            foreach (KeyValuePair<GameObject, List<GameObject>> kvp in mainPartList)
            {
                int partCount;
                float partDamage;
                //split damage among parts and send damage type
                partCount = kvp.Value.Count;
                partDamage = damage / partCount;
                for (int i = 0; i < partCount; i++)
                {
                    kvp.Value[i].Hit(partDamage, damageType, hittingObject);
                }
                GameCore.Allocator.DeleteAliasingGameObjectList(kvp.Value);
            }

            return hittedObject;
        }

        /// <summary>
        /// Hit list of objects with shock wave
        /// </summary>
        /// <param name="hittingObject">Shock object</param>
        /// <param name="epicentrumPos">Epicentrum position</param>
        /// <param name="maxDistance">Range</param>
        /// <param name="targetClasses">Targetted classes</param>
        /// <param name="damageType">Damage type</param>
        /// <param name="damage">Damage</param>
        /// <param name="physForce">Physic force</param>
        /// <param name="ignoreList">Object in this list will never be considered as acceptable objects</param>
        /// <param name="onlyHitable">Use only hittable objects</param>
        /// <param name="wantResults">True to get results</param>
        /// <returns>The hitted objects on the list</returns>
        public List<GameObject> ShockHit(GameObject hittingObject, Vector2 epicentrumPos, float maxDistance,
            TargetClass targetClasses, DamageTypeEnum damageType, float damage, float physForce, List<GameObject> ignoreList = null, bool onlyHitable = false, bool wantResults = true)
        {
            List<GameObject> affectedObjects = GetPhysPartsInRangeInAllPhsLayers(epicentrumPos, targetClasses, maxDistance, ignoreList, onlyHitable);
            List<GameObject> hittedObject = ShockHit(hittingObject, affectedObjects, epicentrumPos, targetClasses, damageType,
                damage, physForce, ignoreList, onlyHitable, wantResults);

            GameCore.Allocator.DeleteAliasingGameObjectList(affectedObjects);

            return hittedObject;
        }

        /// <summary>
        /// Add text particle
        /// </summary>
        /// <param name="text">Text to be added</param>
        /// <param name="color">Text color</param>
        /// <param name="position">Position</param>
        /// <returns>Particle object</returns>
        public Particle AddTextParticle(string text, Color color, Vector2 position)
        {
            Particle particle = GameCore.Allocator.GetParticle();
            particle.Init(ScoreEmitterData, position);
            particle.Text = text;

            particle.Velocity = particle.Data.VelocityRange.GetRandom();
            particle.Velocity.X += ScrollSpeed.X - 50f;
            particle.StartupVelocity = particle.Velocity;

            particle.Color = color;
            particle.StartupColor = particle.Color;

            particle.Scale = new Vector2(0.5f);
            particle.StartupScale = particle.Scale;

            FrontParticleLayer.ParticleListFront.Add(particle);
            return particle;
        }

        /// <summary>
        /// Add score as particle
        /// </summary>
        /// <param name="value">Score to be added</param>
        /// <param name="position">Position</param>
        /// <returns>Particle object</returns>
        public Particle AddScoreParticle(long value, Vector2 position)
        {
            long vs;

            Particle particle = GameCore.Allocator.GetParticle();
            particle.Init(ScoreEmitterData, position);
            particle.Text = string.Format("+{0}", Utils.FormatBigNumber(value));

            vs = FactorManager.ScoreFactor > 0f ? (long)(value / FactorManager.ScoreFactor) : 0;

            particle.Position += Utils.GetRandomVector2(-10f, -10f, 10, 10);

            particle.Velocity = particle.Data.VelocityRange.GetRandom();
            if (ScrollSpeed.X > 200f)
            {
                particle.Velocity.X += ScrollSpeed.X - 200f;
            }
            particle.StartupVelocity = particle.Velocity;

            particle.StartupScale = new Vector2(0.45f + Utils.Clamp(vs / 2000f, 0f, 0.5f));
            particle.LifeTime = 1.5f + 2.0f * Utils.Clamp(vs / 1000f, 0f, 1f);

            if (vs >= 1200)
            {
                particle.Color = new Color(255, 255, 50);
            }
            else if (vs >= 500)
            {
                particle.Color = new Color(255, 230, 000);
            }
            else if (vs >= 300)
            {
                particle.Color = new Color(255, 200, 000);
            }
            else
            {
                particle.Color = new Color(255, 150, 000);
            }
            particle.StartupColor = particle.Color;

            LastMainLayer.ParticleListFront.Add(particle);

            return particle;
        }

        /// <summary>
        /// Changes a linked object in game objects
        /// </summary>
        /// <param name="oldObject">Old object</param>
        /// <param name="newObject">New object</param>
        public void ChangeLinkedObject(GameObject oldObject, GameObject newObject)
        {
            LayerList?.ForEach(layer =>
            {
                layer.GameObjectList?.ForEach(go =>
                {
                    if (go.LinkedObjectList != null)
                    {
                        for (int i = go.LinkedObjectList.Count - 1; i >= 0; i--)
                        {
                            if (go.LinkedObjectList[i] == oldObject)
                            {
                                go.LinkedObjectList[i] = newObject;
                            }
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Update heroes
        /// </summary>
        /// <param name="elapsedTime">Elapsed time</param>
        public void UpdateHeroes(float elapsedTime)
        {
            if (GameCore.UpdateHeroes && HeroList != null)
            {
                foreach (Hero hero in HeroList)
                {
                    hero.Update(elapsedTime);

                    if (hero.RecreateSmallShip || (hero.MyObject == null && !GameCore.IsMainMenuEnabled))
                    {
                        hero.DestroySmallShip();

                        if (GameCore.IsShopMenuEnabled)
                        {
                            hero.CreateSmallShip(GameJnG.ShopMenu.HeroPreviewLevel.MainLayer, hero.LastPosition);
                            hero.StartAutopilotShopMenu();
                        }
                        else
                        {
                            hero.CreateSmallShip(null, hero.LastPosition);
                        }
                    }

                    if (!GameCore.IsMainMenuEnabled)
                    {
                        if (hero.AutopilotMode == HeroAutopilotMode.None || 
                            hero.AutopilotMode == HeroAutopilotMode.ShopMenuPreview || 
                            hero.AutopilotMode == HeroAutopilotMode.ShopMenuProfile)
                        {
                            if (hero.MyObject.IsAlive)
                            {
                                hero.CheckOutOfGameView();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Action on object kill for level scripts
        /// </summary>
        /// <param name="go">Object</param>
        public void DoOnObjectKill(GameObject go)
        {
            try
            {
                OnObjectKill?.Invoke(go);
            }
            catch (Exception ex)
            {
                //this is a level script exception
                GameCore.LogErr("OnObjecKill script exception: {0} fo object '{1}' in level '{2}'", ex, go.Id, Id);
            }
        }

        /// <summary>
        /// Update the level
        /// </summary>
        /// <param name="elapsedTime">Elapsed time</param>
        public void Update(float elapsedTime)
        {
            GameCore.CurrentLevel = this;
            Timer += elapsedTime;
            Camera.SetLayer(MainLayer);

            if (GameCore.UpdateHeroes && HeroList != null)
            {
                if (GameJnG.IsTimeCompressorEnabled)
                {
                    GameJnG.ScrollCameraToHero(elapsedTime / GameCore.TimeFactor);
                }
                else
                {
                    GameJnG.ScrollCameraToHero(elapsedTime);
                }
            }

            if (!GameCore.IsEditorEnabled)
            {
                Camera.Position += ScrollSpeed * elapsedTime;
            }
            Camera.Update(elapsedTime);

            CurrentLayer = MainLayer;

            if (!PhysicsPaused)
            {
                try
                {
                    if (elapsedTime > 0f)
                    {
                        PhysWorld.Step(elapsedTime);
                    }
                }
                catch (Exception ex)
                {
                    GameCore.LogErr("Physic exception: {0}", ex.Message);
                }
            }

            for (int i = WarningTextList.Count - 1; i >= 0; i--)
            {
                WarningText warningText = WarningTextList[i];

                if (warningText.IsDestroyed)
                {
                    WarningTextList.RemoveAt(i);
                }
                else
                {
                    warningText.Update(elapsedTime);
                }
            }

            foreach (Layer layer in LayerList)
            {
                SetCurrentLayer(layer);

                if (layer == MainLayer)
                {
                    UpdateHeroes(elapsedTime);
                }

                if (layer.IsEnabledByEditor)
                {
                    if (!GameCore.IsEditorEnabled && layer.LoopX >= 0f && Camera.Position.X * layer.ScrollFactor.X >= layer.LoopX + layer.LoopOffsetX * layer.LoopCount)
                    {
                        LoopLayer(layer);
                    }

                    if (layer.IsUpdatable)
                    {
                        layer.Update(elapsedTime);
                    }
                }
            }

            if (Options.UseDistortionShader)
            {
                for (int i = ParticleListDistortion.Count - 1; i >= 0; i--)
                {
                    ParticleListDistortion[i].Update(elapsedTime);
                    if (ParticleListDistortion[i].IsDestroyed)
                    {
                        GameCore.Allocator.DeleteParticle(ParticleListDistortion[i]);
                        ParticleListDistortion.RemoveAt(i);
                    }
                }
                DebugInfo.DistortionParticles = ParticleListDistortion.Count;
            }

            if (!GameJnG.IsTestRangeEnabled && MusicFileName != null && elapsedTime > 0f && !GameCore.IsEditorEnabled && !GameCore.SoundSystem.IsMusicPlaying && GameJnG.MissionCompletedScreen.State == MissionScreenStateEnum.Hidden)
            {
                if (GameCore.SoundSystem.LoadMusic(MusicFileName))
                {
                    if (GameJnG.MissionFailedScreen.State != MissionScreenStateEnum.Hidden)
                    {
                        GameCore.SoundSystem.PlayMusic(false);
                    }
                    else if (GameCore.IsMainMenuEnabled || GameCore.IsShopMenuEnabled)
                    {
                        GameCore.SoundSystem.PlayMusic(true);
                    }
                    else
                    {
                        GameCore.SoundSystem.PlayMusicFromPositionInSec(true, Camera.Position.X / ScrollSpeed.X);
                    }
                }
                else
                {
                    MusicFileName = null;
                }
            }
        }

        /// <summary>
        /// Render distortion layer
        /// </summary>
        public void RenderDistortion()
        {
            Vector2 relativeRatio;

            GameCore.GraphicsDeviceStatic.SetRenderTarget(GameCore.EffectDistortion.RenderTarget);
            GameCore.GraphicsDeviceStatic.Clear(ClearOptions.Target, new Color(0.5f, 0.5f, 0f, 1f), 0f, 0);

            relativeRatio = new Vector2((float)GameCore.EffectDistortion.RenderTarget.Width / (float)GameCore.MainViewPort.Width, (float)GameCore.EffectDistortion.RenderTarget.Height / (float)GameCore.MainViewPort.Height);
            GameCore.GraphicsDeviceStatic.ScissorRectangle = new Rectangle(
                    (int)(GameCore.ScissorRectangle.X * relativeRatio.X),
                    (int)(GameCore.ScissorRectangle.Y * relativeRatio.Y),
                    (int)(GameCore.ScissorRectangle.Width * relativeRatio.X),
                    (int)(GameCore.ScissorRectangle.Height * relativeRatio.Y));

            GameCore.SpriteBatchDistortion.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null,
                Camera.WorldMatrixMainLayer * Matrix.CreateScale(relativeRatio.X, relativeRatio.Y, 1f));

            DebugInfo.CurrentLayer.DistortionParticleBegins++;
            foreach (Particle particle in ParticleListDistortion)
            {
                particle.Draw(GameCore.SpriteBatchDistortion);
            }

            GameCore.SpriteBatchDistortion.End();
        }

        /// <summary>
        /// Draw heroes before a layer
        /// </summary>
        /// <param name="layer">Next layer to be drawn</param>
        internal void DrawHeroes(Layer layer)
        {
            if (GameCore.UpdateHeroes)
            {
                GameCore.DrawEnd();
                if (HeroList != null)
                {
                    for (int i = HeroList.Count - 1; i >= 0; i--)
                    {
                        HeroList[i].Draw();
                    }
                }

                GameCore.EffectLight.LayerBeginDraw(layer);
                GameCore.EffectLightBasic.LayerBeginDraw(layer);
                GameCore.DrawBegin(layer.MyLevel.Camera.WorldMatrixCurrentLayer);
            }
        }

        /// <summary>
        /// Draw a level
        /// </summary>
        /// <param name="showRenderTarget">
        /// In case of editor a render target is not sufficient and a direct draw is necessary
        /// </param>
        public void Draw(bool showRenderTarget = true)
        {
            GameCore.CurrentLevel = this;

            foreach (Layer layer in LayerList)
            {
                SetCurrentLayer(layer);
                layer.Draw();

                if (layer == LastDistortionLayer && showRenderTarget && GameCore.UseRenderTarget)
                {
                    GameCore.DrawLevelRenderTarget(true, Color.White);
                    GameCore.EffectLightBasic.Update();
                }
            }

            foreach (WarningText warningText in WarningTextList)
            {
                warningText.Draw();
            }
        }

        /// <summary>
        /// Sets a layer as current for layer rendering
        /// </summary>
        /// <param name="layer">Layer to be set</param>
        public void SetCurrentLayer(Layer layer)
        {
            CurrentLayer = layer;
            Camera.SetLayer(CurrentLayer);
        }

        /// <summary>
        /// Get game object from list at certain coordinates
        /// </summary>
        /// <param name="objectList">List of objects to process</param>
        /// <param name="pointPos">Pointer position</param>
        /// <param name="bCheckIsAvailableFromEditor">True to respect an Editor editor set value</param>
        /// <param name="bUsePivotOnly">Use pivot only for determination</param>
        /// <param name="bOnlyMainParts">Get only main parts</param>
        /// <param name="ignoreObject">Object to me ignored</param>
        /// <returns>Object from list or null</returns>
        public static GameObject GetGameObjectAtPoint(List<GameObject> objectList, Vector2 pointPos, bool bCheckIsAvailableFromEditor, bool bUsePivotOnly, bool bOnlyMainParts, GameObject ignoreObject = null)
        {
            if (objectList == null)
            {
                return null;
            }

            for (int i = 0; i < objectList.Count; i++)
            {
                GameObject go = objectList[i];

                if (ignoreObject != go && (!bOnlyMainParts || go.IsMainPart))
                {
                    if (!bCheckIsAvailableFromEditor || !GameCore.IsEditorEnabled || go.PartData == null || GameCore.Editor.IsEditorSetEnabled(go.PartData.EditorSet))
                    {
                        if (bUsePivotOnly)
                        {
                            if (Vector2.Distance(go.Position, pointPos) <= 22)
                            {
                                return go;
                            }
                        }
                        else
                        {
                            if (go.IsPointInFrameRect(pointPos))
                            {
                                return go;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Load a level from a directory i.e. "/assets/tutorial"
        /// </summary>
        /// <param name="directory">Level directory</param>
        /// <param name="resetCamera">Camera will be reseted at level end</param>
        /// <returns>True if successfuly loaded</returns>
        public bool LoadFromDir(string directory, bool resetCamera = true)
        {
            return LoadFromFile(Path.Combine(directory, "level.txt"), resetCamera);
        }

        /// <summary>
        /// Load a level from a file i.e. "/assets/tutorial/level.txt"
        /// </summary>
        /// <param name="fileName">Level file name</param>
        /// <param name="resetCamera">Camera will be reseted at level end</param>
        /// <returns>True if successfuly loaded</returns>
        public bool LoadFromFile(string fileName, bool resetCamera = true)
        {
            int[] intTmp;
            Layer currentLayer = null;
            Stopwatch sw;
            IniFile iniFile;

            sw = new Stopwatch();
            sw.Start();

            LastMainLayer = null;
            FirstMainLayer = null;
            LastDistortionLayer = null;
            LastParticleLayer = null;
            FrontParticleLayer = null;
            ContentArchive = null;
            FileName = fileName;
            FirstObjectPk = 1;

            Reset();
            iniFile = IniFile.OpenFromContent(fileName);
            try
            {
                if (iniFile == null)
                {
                    AfterLoad(resetCamera, true);
                    return false;
                }

                ContentArchive = iniFile.ContentArchive;

                while (iniFile.NextLine(true))
                {
                    if (iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("layer"))
                    {
                        currentLayer = CreateLayer(iniFile.Value);
                    }
                    else if (iniFile.KeyEquals("data"))
                    {
                        DataLoader.LoadDataFile(iniFile.GetPathFromValue(), Content, DataType.All);
                    }
                    else if (iniFile.KeyEquals("music"))
                    {
                        MusicFileName = iniFile.GetPathFromValue();
                    }
                    else if (iniFile.KeyEquals("id"))
                    {
                        Id = iniFile.Value;
                    }
                    else if (iniFile.KeyEquals("first_pk"))
                    {
                        FirstObjectPk = iniFile.GetIntValue(0);
                    }
                    else if (iniFile.KeyEquals("cutscene"))
                    {
                        CutsceneMode = iniFile.GetIntValue(0);
                    }
                    else if (iniFile.KeyEquals("size") && iniFile.TryGetIntArray(2, out intTmp))
                    {
                        Size = new Vector2(intTmp[0], intTmp[1]);
                    }
                    else if (iniFile.KeyEquals("gravity"))
                    {
                        FloatRange floatRange = default(FloatRange);

                        if (iniFile.TryGetFloatRange(ref floatRange))
                        {
                            Gravity = new Vector2(floatRange.From / 1000, floatRange.To / 1000);
                        }
                    }
                    else if (iniFile.KeyEquals("scroll_speed"))
                    {
                        ScrollSpeed = new Vector2((float)iniFile.GetIntValue(0), 0f);
                    }
                    else if (iniFile.KeyEquals("ignore_taken_values"))
                    {
                        IgnoreTakenValues = iniFile.GetBoolValue(false);
                    }
                    else if (iniFile.KeyEquals("size") && iniFile.TryGetIntArray(2, out intTmp))
                    {
                        Size = new Vector2(intTmp[0], intTmp[1]);
                    }
                    else if (iniFile.KeyEquals("finish_score"))
                    {
                        FinishScore = iniFile.GetIntValue(0);
                    }
                    else if (currentLayer != null)
                    {

                        if (iniFile.KeyEquals("scroll") && iniFile.TryGetIntArray(1, 2, out intTmp))
                        {
                            if (intTmp.Length > 1)
                            {
                                currentLayer.ScrollFactor = new Vector2((float)intTmp[0] / 100f, (float)intTmp[1] / 100f);
                            }
                            else
                            {
                                currentLayer.ScrollFactor = new Vector2((float)intTmp[0] / 100f, (float)intTmp[0] / 100f);
                            }
                        }
                        else if (iniFile.KeyEquals("enabled"))
                        {
                            currentLayer.IsEnabledByEditor = iniFile.GetIntValue(0) != 0;
                        }
                        else if (iniFile.KeyEquals("editor_button_caption"))
                        {
                            currentLayer.EditorButtonCaption = iniFile.Value;
                        }
                        else if (iniFile.KeyEquals("editor_button_color") && iniFile.TryGetIntArray(3, out intTmp))
                        {
                            currentLayer.EditorButtonColor = new Color(intTmp[0], intTmp[1], intTmp[2]);
                        }
                        else if (iniFile.KeyEquals("copy_loop"))
                        {
                            currentLayer.CopyLoopLayerId = iniFile.Value;
                        }
                        else if (iniFile.KeyEquals("light_factor") && iniFile.TryGetIntArray(currentLayer.LightMapFactorArray.Length, out intTmp))
                        {
                            for (int i = 0; i < currentLayer.LightMapFactorArray.Length; i++)
                            {
                                currentLayer.LightMapFactorArray[i] = Utils.Clamp(intTmp[i], 0, 100) / 100f;
                            }
                        }
                        else if (iniFile.KeyEquals("light_to"))
                        {
                            currentLayer.LightToMapNumber = iniFile.GetIntValue(1);
                            if (currentLayer.LightToMapNumber >= 3)
                            {
                                iniFile.LogErr("Value {0} out of range [0 - 2]", currentLayer.LightToMapNumber);
                                currentLayer.LightToMapNumber = -1;
                            }
                        }
                        else if (iniFile.KeyEquals("shadow_to"))
                        {
                            currentLayer.ShadowToMapNumber = iniFile.GetIntValue(1);
                            if (currentLayer.ShadowToMapNumber >= 3)
                            {
                                iniFile.LogErr("Value {0} out of range [0 - 2]", currentLayer.ShadowToMapNumber);
                                currentLayer.ShadowToMapNumber = -1;
                            }
                        }
                        else if (iniFile.KeyEquals("shadow_from"))
                        {
                            currentLayer.ShadowFromMapNumber = iniFile.GetIntValue(1);
                            if (currentLayer.ShadowFromMapNumber >= 3)
                            {
                                iniFile.LogErr("Value {0} out of range [0 - 2]", currentLayer.ShadowFromMapNumber);
                                currentLayer.ShadowFromMapNumber = -1;
                            }
                        }
                        else if (iniFile.KeyEquals("shadow_factor"))
                        {
                            currentLayer.ShadowMapFactor = Utils.Clamp(iniFile.GetIntValue(0), 0, 100) / 100f;
                        }
                        else if (iniFile.KeyEquals("main"))
                        {
                            if (MainLayer != null)
                            {
                                iniFile.LogErr(string.Format("Main layer already defined for layer = {0}", MainLayer.Id));
                            }
                            else
                            {
                                MainLayer = currentLayer;
                                MainLayer.UsePhysics = true;
                            }
                        }
                        else if (iniFile.KeyEquals("first_main"))
                        {
                            FirstMainLayer = currentLayer;
                        }
                        else if (iniFile.KeyEquals("last_main"))
                        {
                            LastMainLayer = currentLayer;
                        }
                        else if (iniFile.KeyEquals("last_particle"))
                        {
                            LastParticleLayer = currentLayer;
                        }
                        else if (iniFile.KeyEquals("front_particle"))
                        {
                            FrontParticleLayer = currentLayer;
                        }
                        else if (iniFile.KeyEquals("last_distortion"))
                        {
                            LastDistortionLayer = currentLayer;
                        }
                        else if (iniFile.KeyEquals("use_phys"))
                        {
                            if (currentLayer != MainLayer)
                            {
                                currentLayer.UsePhysics = iniFile.GetBoolValue(false);
                            }
                        }
                        else if (iniFile.KeyEquals("use_distortion"))
                        {
                            currentLayer.UseDistortion = iniFile.GetBoolValue(false);
                        }
                        else if (iniFile.KeyEquals("lod"))
                        {
                            currentLayer.MinLOD = iniFile.GetIntValue(0);
                        }
                        else
                        {
                            iniFile.LogErr("Unknown command");
                        }
                    }
                    else
                    {
                        iniFile.LogErr("Unknown command");
                    }
                }
            }
            finally
            {
                iniFile?.Dispose();
            }

            sw.Stop();
            AfterLoad(resetCamera, true);

            return true;
        }

        /// <summary>
        /// Processed actions after a level has been loaded
        /// </summary>
        /// <param name="resetCamera">Camera will be reset at the end</param>
        /// <param name="mainLevel">Is it main level (not editor)?</param>
        internal void AfterLoad(bool resetCamera, bool mainLevel = true)
        {
            if (LayerList.Count == 0)
            {
                GameCore.LogErr("No layers defined.");
                CreateLayer("MAIN");
            }
            if (MainLayer == null)
            {
                SetDefaultMainLayer();
                GameCore.LogErr("Undefined Main layer. Set main to layer = '{0}'", MainLayer.Id);
            }
            if (LastMainLayer == null)
            {
                LastMainLayer = MainLayer;
            }

            if (FirstMainLayer == null)
            {
                FirstMainLayer = MainLayer;
            }

            if (LastParticleLayer == null)
            {
                LastParticleLayer = LastMainLayer;
            }

            if (FrontParticleLayer == null)
            {
                FrontParticleLayer = LastParticleLayer;
            }

            if (LastDistortionLayer == null)
            {
                LastDistortionLayer = LayerList.Last();
            }

            bool bIsMainGroup = false;
            for (int i = 0; i < LayerList.Count; i++)
            {
                Layer layer = LayerList[i];
                if (layer == FirstMainLayer)
                {
                    bIsMainGroup = true;
                }
                if (bIsMainGroup)
                {
                    layer.IsInMainGroup = true;
                }
                if (layer == LastMainLayer)
                {
                    break;
                }
                if (layer.CopyLoopLayerId != null && GetLayerById(layer.CopyLoopLayerId) == null)
                {
                    GameCore.LogErr("Undefined layer '{0}' for copy_loop in layer '{1}'", layer.CopyLoopLayerId, layer.Id);
                }
            }

            OriginalSize = Size;

            Content.Init();
            if (FileName != null && mainLevel)
            {
                LoadLoader();
            }

            if (Id == null)
            {
                Id = LevelData?.Id ?? Path.GetFileName(Path.GetDirectoryName(FileName)) ?? "undefined_id";
            }

            GameJnG.IsBountyHunterEnabled = GameJnG.IsItemIdInCargo("other/bounty_hunter");

            LayerList?.ForEach(layer =>
            {
                layer.Init();
            });

            ScoreEmitterData = GameCore.GetParticleEmitterData("hero_score", true);
            HerotTextEmitterData = GameCore.GetParticleEmitterData("hero_hp", true);

            if (mainLevel)
            {
                StartScrollSpeed = ScrollSpeed;

                SetCurrentLayer(MainLayer);
                Camera.SetViewPort(GameCore.GraphicsDeviceStatic.Viewport);
                Camera.SetLayer(MainLayer);

                if (resetCamera)
                {
                    Camera.Position = Vector2.Zero;
                }

                //Locations
                for (int i = 1; i <= 3; i++)
                {
                    LocationTextList.Add(TextBundle.GetText($"loc_{i}_{Id}"));
                }
            }
        }

        /// <summary>
        /// Start level
        /// </summary>
        public void Begin()
        {
            GameCore.CurrentLevel = this;
            FactorManager.ActualizeFactors(LevelData);
            GameJnG.LevelBegin(this);
            GameJnG.CancelFinishLevel();
            GameJnG.BossMeterList.Clear();
            GameCore.MaxParticleCountPerLayer = 500 + (Options.LevelOfDetails * 300);
            GameJnG.IsTimeCompressorEnabled = false;

            PhysWorld.Gravity = Gravity;
            ScrollSpeed = StartScrollSpeed;

            AmbientFactor = Vector3.One;

            if (!GameCore.IsEditorEnabled)
            {
                BuildAutoLinks(null);
            }

            foreach (Layer layer in LayerList)
            {
                SetCurrentLayer(layer);
                foreach (GameObject go in layer.GameObjectList)
                {
                    go.DoOnLevelBegin();
                }
            }

            if (!GameCore.IsEditorEnabled)
            {
                GameCore.SetFadeEffect(true);
            }

            FxEffect.InitData();
            if (GameJnG.IsDrunkenEffectEnabled && this == GameCore.GameLevel && this != GameJnG.ShopMenu.HeroPreviewLevel)
            {
                FxEffect.StartDrunkenEffect(this);
            }

            if (!GameJnG.IsTestRangeEnabled)
            {
                GameCore.SoundSystem.StopMusic();
            }

            GameCore.SoundSystem.SetAllSoundData(GameCore.GetAllSoundData());
            OnLevelBegin?.Invoke();

            GameCore.Allocator.Report();
        }

        /// <summary>
        /// Save loader to file a list of string
        /// </summary>
        /// <param name="fileName">File name to be serialized into</param>
        /// <returns>Retrun true if sucsessfuly saved</returns>
        public bool SaveLoader(string fileName)
        {
            List<string> lineList = SaveToStringList();
            try
            {
                FileInfo file = new FileInfo(fileName);
                file.Directory.Create();
                File.WriteAllLines(fileName, lineList.ToArray());
            }
            catch (Exception ex)
            {
                GameCore.LogErr("Unable to save loader to '{0}'. Ex: {1}", fileName, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Serialize a level into a list of string (jnl format)
        /// </summary>
        /// <returns>List of string</returns>
        public List<string> SaveToStringList()
        {
            if (GameCore.Editor.IsGroupSelected)
            {
                GameCore.Editor.CurrentSelectionGroup.DetachSelectedObjects();
            }

            int maxPk = FirstObjectPk;
            foreach (Layer layer in LayerList)
            {
                layer.GameObjectList.ForEach(j => j.Pk = maxPk++);
            }

            List<string> lineList = new List<string>();

            //loops
            foreach (Layer layer in LayerList)
            {
                if (layer.LoopX >= 0f && layer.CopyLoopLayerId == null)
                {
                    lineList.Add(string.Format("loop.{0}={1},{2}", layer.Id, (int)layer.LoopX, (int)layer.LoopOffsetX));
                }
            }

            foreach (Layer layer in LayerList)
            {
                lineList.Add(string.Format("//===== LAYER {0} =====", layer.Id));
                lineList.Add(string.Format("l.{0}={1}", layer.Id, (layer == MainLayer ? 1 : 0)));
                lineList.Add(string.Format("amb={0},{1},{2}", layer.AmbientLightColor.R, layer.AmbientLightColor.G, layer.AmbientLightColor.B));
                lineList.Add(string.Format("lig={0},{1},{2},{3},{4},{5},{6}", (int)(layer.LightMapFactorArray[0] * 100), (int)(layer.LightMapFactorArray[1] * 100), (int)(layer.LightMapFactorArray[2] * 100),
                        layer.LightToMapNumber, (int)(layer.ShadowMapFactor * 100), layer.ShadowFromMapNumber, layer.ShadowToMapNumber));

                foreach (GameObject go in layer.GameObjectList)
                {
                    if (go.IsLevelObject && !go.IsDestroyed)
                    {
                        string key;

                        if (go.PartData != null)
                        {
                            key = string.Format("p.{0},{1}", go.PartData.Id, go.Pk);
                        }
                        else
                        {
                            key = string.Format("e.{0},{1}", go.Id, go.Pk);
                        }

                        lineList.Add(key + string.Format("={0},{1},{2},{3}", (int)go.Position.X, (int)go.Position.Y, go.ZOrder, go.CreatePhysBody ? 1 : 0));

                        if (go.Scale.X != 1f || go.Scale.Y != 1f || go.Rotation != 0f)
                        {
                            lineList.Add(string.Format("tra={0},{1},{2}", Utils.FormatFloat4(go.Scale.X), Utils.FormatFloat4(go.Scale.Y), Utils.FormatFloat4(go.Rotation)));
                        }

                        if (go.PolygonRenderer != null && !go.PolygonRenderer.VertexList.IsNullOrEmpty() && !go.PolygonRenderer.IsAutogenerated)
                        {
                            string vertexListString = null;

                            foreach (PolygonVertex vertex in go.PolygonRenderer.VertexList)
                            {
                                if (vertexListString != null)
                                {
                                    vertexListString += ",";
                                }
                                vertexListString += string.Format("{0},{1}", (int)vertex.Position.X, (int)vertex.Position.Y);
                            }

                            lineList.Add(string.Format("vx={0}", vertexListString));

                            if (!go.PolygonRenderer.IsTopEnabled || !go.PolygonRenderer.IsBottomEnabled)
                            {
                                lineList.Add(string.Format("vxs={0},{1}", go.PolygonRenderer.IsTopEnabled ? 1 : 0, go.PolygonRenderer.IsBottomEnabled ? 1 : 0));
                            }

                            if (go.PolygonRenderer.TextureOffset != Vector2.Zero)
                            {
                                lineList.Add(string.Format("txy={0},{1}", Utils.FormatFloat4(go.PolygonRenderer.TextureOffset.X), Utils.FormatFloat4(go.PolygonRenderer.TextureOffset.Y)));
                            }

                            if (go.PolygonRenderer.TextureMappingMode != PolygonTextureMappingModeEnum.RelativeToLevel)
                            {
                                lineList.Add(string.Format("tm={0}", (int)go.PolygonRenderer.TextureMappingMode));
                            }
                        }

                        if (go.DifficultyRange.From > 0 || go.DifficultyRange.To < 999)
                        {
                            lineList.Add(string.Format("dff={0},{1}", go.DifficultyRange.From, go.DifficultyRange.To));
                        }

                        if (!go.GameModeList.IsNullOrEmpty())
                        {
                            int isf = 0;
                            key = "gm=";
                            foreach (int i in go.GameModeList)
                            {
                                if (isf > 0)
                                {
                                    key += ",";
                                }
                                key += i;
                                isf++;
                            }
                            lineList.Add(key);
                        }

                        if (go.ForPlayerCount > 0 && go.ForPlayerCount < 3)
                        {
                            lineList.Add(string.Format("ply={0}", go.ForPlayerCount));
                        }

                        if (go.CurrentState != null && go.Color != go.CurrentState.Color)
                        {
                            lineList.Add(string.Format("rgb={0},{1},{2},{3}", go.Color.R, go.Color.G, go.Color.B, go.Color.A));
                        }

                        if (go.TriggerPoint != Vector2.Zero)
                        {
                            lineList.Add(string.Format(" tp={0},{1}", (int)go.TriggerPoint.X, (int)go.TriggerPoint.Y));
                        }

                        if (go.TriggerPointMode != TriggerPointModeEnum.Normal)
                        {
                            lineList.Add(string.Format(" tpm={0}", (int)go.TriggerPointMode));
                        }

                        if (go.LinkedObjectList != null && go.LinkedObjectList.Count > 0)
                        {
                            key = " lnk=";
                            for (int i = 0; i < go.LinkedObjectList.Count; i++)
                            {
                                if (i > 0)
                                {
                                    key += ",";
                                }
                                key += go.LinkedObjectList[i].Pk;
                            }
                            lineList.Add(key);
                        }

                        if (go.HasEdge)
                        {
                            List<Vector2> edgeVertexList = go.RigidBody.GetEdgeVertexList();

                            for (int i = 0; i < edgeVertexList.Count; i++)
                            {
                                Vector2 vertex = edgeVertexList[i];
                                Vector2 rpos = go.GetRelativePosition(vertex);

                                key = "edg";
                                if (i == edgeVertexList.Count - 1)
                                {
                                    key += ".end";
                                }

                                lineList.Add(key + string.Format("={0},{1}", Utils.FormatFloat4(rpos.X), Utils.FormatFloat4(rpos.Y)));
                            }
                        }

                        if (go.MyTimeLine != null && !go.MyTimeLine.EventNodeList.IsNullOrEmpty())
                        {
                            foreach (BehaviorEventNode node in go.MyTimeLine.EventNodeList)
                            {
                                lineList.Add(string.Format(" tln={0}", (int)(node.Time * 1000)));

                                if (node.DifficultyRange.From != 0 || node.DifficultyRange.To != 999)
                                {
                                    lineList.Add(string.Format("  tln_dif={0},{1}", node.DifficultyRange.From, node.DifficultyRange.To));
                                }

                                if (node.LinkedObjectList != null && node.LinkedObjectList.Count > 0)
                                {
                                    key = "  tln_lnk=";
                                    for (int i = 0; i < node.LinkedObjectList.Count; i++)
                                    {
                                        if (i > 0)
                                        {
                                            key += ",";
                                        }
                                        key += node.LinkedObjectList[i].Pk;
                                    }
                                    lineList.Add(key);
                                }

                                foreach (BehaviorEvent ev in node.EventList)
                                {
                                    string evValue;

                                    if (ev.ValueString.IsNullOrEmpty())
                                    {
                                        evValue = ev.ValueInt.ToString();
                                    }
                                    else
                                    {
                                        evValue = ev.ValueString;
                                    }

                                    if (ev.MyObject == null || ev.MyObject.IsMainPart)
                                    {
                                        lineList.Add(string.Format("  tle={0},{1},{2}", ev.BehaviorId, ev.Name, evValue));
                                    }
                                    else
                                    {
                                        lineList.Add(string.Format("  tle.{0}={1},{2},{3}", ev.MyObject.Id, ev.BehaviorId, ev.Name, evValue));
                                    }
                                }
                            }
                        }

                        if (go.MyPath != null)
                        {
                            foreach (Vector2 point in go.MyPath.ControlPointList)
                            {
                                lineList.Add(string.Format(" lp={0},{1}", (int)point.X, (int)point.Y));
                            }

                            foreach (BehaviorEventNode node in go.MyPath.EventNodeList)
                            {
                                if (node.Time < 0 || node.Time > 1)
                                {
                                    GameCore.LogErr("Wrong node time: {0} for object '{1}' at {2}, {3}", node.Time, go.Id, (int)go.WorldPosition.X, (int)go.WorldPosition.Y);
                                }
                                else
                                {
                                    lineList.Add(string.Format(" lpn={0}", (int)(node.Time * 1000)));

                                    if (node.DifficultyRange.From != 0 || node.DifficultyRange.To != 999)
                                    {
                                        lineList.Add(string.Format("  lpn_dif={0},{1}", node.DifficultyRange.From, node.DifficultyRange.To));
                                    }

                                    if (node.LinkedObjectList != null && node.LinkedObjectList.Count > 0)
                                    {
                                        key = "  lpn_lnk=";
                                        for (int i = 0; i < node.LinkedObjectList.Count; i++)
                                        {
                                            if (i > 0)
                                            {
                                                key += ",";
                                            }
                                            key += node.LinkedObjectList[i].Pk;
                                        }
                                        lineList.Add(key);
                                    }

                                    foreach (BehaviorEvent ev in node.EventList)
                                    {
                                        string evValue;

                                        if (ev.ValueString.IsNullOrEmpty())
                                        {
                                            evValue = ev.ValueInt.ToString();
                                        }
                                        else
                                        {
                                            evValue = ev.ValueString;
                                        }

                                        if (ev.MyObject == null || ev.MyObject.IsMainPart)
                                        {
                                            lineList.Add(string.Format("  lpe={0},{1},{2}", ev.BehaviorId, ev.Name, evValue));
                                        }
                                        else
                                        {
                                            lineList.Add(string.Format("  lpe.{0}={1},{2},{3}", ev.MyObject.Id, ev.BehaviorId, ev.Name, evValue));
                                        }
                                    }
                                }

                                if (node.TimeLine != null && !node.TimeLine.EventNodeList.IsNullOrEmpty())
                                {
                                    foreach (BehaviorEventNode timeNode in node.TimeLine.EventNodeList)
                                    {
                                        lineList.Add(string.Format(" lptln={0}", (int)(timeNode.Time * 1000)));

                                        if (timeNode.LinkedObjectList != null && timeNode.LinkedObjectList.Count > 0)
                                        {
                                            key = "  lptln_lnk=";
                                            for (int i = 0; i < timeNode.LinkedObjectList.Count; i++)
                                            {
                                                if (i > 0)
                                                {
                                                    key += ",";
                                                }
                                                key += timeNode.LinkedObjectList[i].Pk;
                                            }
                                            lineList.Add(key);
                                        }

                                        foreach (BehaviorEvent ev in timeNode.EventList)
                                        {
                                            string evValue;

                                            if (ev.ValueString.IsNullOrEmpty())
                                            {
                                                evValue = ev.ValueInt.ToString();
                                            }
                                            else
                                            {
                                                evValue = ev.ValueString;
                                            }

                                            if (ev.MyObject == null || ev.MyObject.IsMainPart)
                                            {
                                                lineList.Add(string.Format("   lptle={0},{1},{2}", ev.BehaviorId, ev.Name, evValue));
                                            }
                                            else
                                            {
                                                lineList.Add(string.Format("   lptle.{0}={1},{2},{3}", ev.MyObject.Id, ev.BehaviorId, ev.Name, evValue));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (SafePointList != null)
            {
                lineList.Add("//===== SAFE LINE =====");
                SafePointList.ForEach(sfp =>
                {
                    lineList.Add(string.Format("sfp={0},{1}", (int)sfp.Position.X, (int)sfp.Position.Y));
                });
            }

            foreach (FarseerPhysics.Dynamics.Joints.Joint joint in PhysWorld.JointList)
            {
                GameObject goA = joint.BodyA.UserData as GameObject;
                GameObject goB = joint.BodyB.UserData as GameObject;

                if (goA != null && goB != null)
                {
                    switch (joint.JointType)
                    {
                        case JointType.Revolute:
                            RevoluteJoint rj = joint as RevoluteJoint;
                            lineList.Add(string.Format("jo.rev={0},{1},{2},{3},{4},{5}", goA.Pk, goB.Pk, rj.LocalAnchorA.X.ToString(Utils.FloatFI), rj.LocalAnchorA.Y.ToString(Utils.FloatFI),
                                        rj.LocalAnchorB.X.ToString(Utils.FloatFI), rj.LocalAnchorB.Y.ToString(Utils.FloatFI)));
                            break;

                        case JointType.Rope:
                            RopeJoint roj = joint as RopeJoint;
                            lineList.Add(string.Format("jo.rop={0},{1},{2},{3},{4},{5}", goA.Pk, goB.Pk, roj.LocalAnchorA.X.ToString(Utils.FloatFI), roj.LocalAnchorA.Y.ToString(Utils.FloatFI),
                                        roj.LocalAnchorB.X.ToString(Utils.FloatFI), roj.LocalAnchorB.Y.ToString(Utils.FloatFI)));
                            break;
                    }
                }
            }

            if (GameCore.Editor.IsGroupSelected)
            {
                foreach (GameObject go in GameCore.Editor.CurrentSelectionGroup.ObjectList)
                {
                    GameCore.Editor.CurrentSelectionGroup.SelectionObject.AddChildRelative(go, go.Position.X - GameCore.Editor.CurrentSelectionGroup.SelectionObject.Position.X,
                        go.Position.Y - GameCore.Editor.CurrentSelectionGroup.SelectionObject.Position.Y);
                }
            }

            return lineList;
        }

        /// <summary>
        /// Load secondary loader.jnl
        /// </summary>
        /// <returns>string array of lines</returns>
        public string[] LoadLoader()
        {
            if (FileName == null)
            {
                return null;
            }

            using (IniFile iniFile = IniFile.OpenFromContent(Path.Combine(Path.GetDirectoryName(FileName), LOADER_FILENAME)))
            {
                if (iniFile == null)
                {
                    return null;
                }

                LoadLoaderFromIniFile(iniFile);

                return iniFile.LineArray;
            }
        }

        /// <summary>
        /// Load game object from array of lines
        /// </summary>
        /// <param name="lines">array of lines to be loaded</param>
        public void LoadLoaderFromLineArray(string[] lines)
        {
            IniFile iniFile;

            iniFile = new IniFile();
            iniFile.SetLines(lines);
            LoadLoaderFromIniFile(iniFile);
        }

        /// <summary>
        /// Load game object from IniFile
        /// </summary>
        public void LoadLoaderFromIniFile(IniFile iniFile)
        {
            LayerSegmentObjectData sgd = null;
            BehaviorEventNode pathNode = null;
            BehaviorEventNode timeNode = null;
            BehaviorTimeLine timeTimeLine = null;
            List<Vector2> edgeVertexList = null;
            LayerSegmentData segment = null;
            LayerSegmentData sponlessSegment = null;

            SafePointList.Clear();

            FactorManager.ActualizeFactors(LevelData);

            float[] arrayFloat;
            int[] intTmp;
            string[] strArray;
            Color color;

            while (iniFile.NextLine(true))
            {
                if (iniFile.KeyEquals("l"))
                {
                    UseLayer(iniFile.Id);

                    edgeVertexList = null;
                    if (CurrentLayer != null)
                    {
                        segment = CurrentLayer.AddSegment();
                        sponlessSegment = CurrentLayer.AddSegment();
                    }
                }
                else if (iniFile.KeyEquals("sfp") && iniFile.TryGetFloatArray(2, out arrayFloat))
                {
                    AddSafePoint(new Vector2(arrayFloat[0], arrayFloat[1]));
                }
                else if (iniFile.KeyEquals("loop") && iniFile.TryGetIntArray(2, out intTmp))
                {
                    Layer loopLayer;

                    if (iniFile.Id != null)
                    {
                        loopLayer = GetLayerById(iniFile.Id);
                    }
                    else
                    {
                        loopLayer = CurrentLayer;
                    }

                    if (loopLayer != null)
                    {
                        loopLayer.LoopX = intTmp[0];
                        loopLayer.LoopOffsetX = intTmp[1];

                        if (loopLayer.LoopOffsetX < 1920)
                        {
                            iniFile.LogErr("LoopOffsetX = {0} is too low - fixed to {1}", loopLayer.LoopOffsetX, 1920);
                            loopLayer.LoopOffsetX = 1920f;
                        }

                        foreach (Layer layer in LayerList)
                        {
                            if (loopLayer.Id.Equals(layer.CopyLoopLayerId) && loopLayer != layer)
                            {
                                layer.LoopX = loopLayer.LoopX;
                                layer.LoopOffsetX = loopLayer.LoopOffsetX;
                            }
                        }

                    }
                    else
                    {
                        iniFile.LogErr("Unable to find layer '{0}' for loop", iniFile.Id);
                    }

                }
                else if (CurrentLayer != null)
                {
                    if (iniFile.KeyEquals("amb") && iniFile.TryGetColorValue(out color))
                    {
                        CurrentLayer.AmbientLightColor = color;
                    }
                    else if (iniFile.KeyEquals("lig") && iniFile.TryGetFloatArray(7, out arrayFloat))
                    {
                        CurrentLayer.LightMapFactorArray[0] = arrayFloat[0] / 100f;
                        CurrentLayer.LightMapFactorArray[1] = arrayFloat[1] / 100f;
                        CurrentLayer.LightMapFactorArray[2] = arrayFloat[2] / 100f;
                        CurrentLayer.LightToMapNumber = (int)arrayFloat[3];
                        CurrentLayer.ShadowMapFactor = arrayFloat[4] / 100f;
                        CurrentLayer.ShadowFromMapNumber = (int)arrayFloat[5];
                        CurrentLayer.ShadowToMapNumber = (int)arrayFloat[6];
                    }
                    else if (iniFile.KeyEquals("p") && iniFile.TryGetFloatArray(4, out arrayFloat))
                    {
                        string id = null;
                        int pk = 0;
                        Vector2 position;

                        if (iniFile.Id != null)
                        {
                            string[] arr = iniFile.GetIdStringArray();
                            id = arr[0];
                            if (arr.Length > 2)
                            {
                                int.TryParse(arr[2], out pk);
                            }
                            else
                            {
                                int.TryParse(arr[1], out pk);
                            }
                        }

                        position = new Vector2(arrayFloat[0], arrayFloat[1]);
                        if (position.X < CurrentLayer.LoopX)
                        {
                            sgd = segment.AddObjectData(id);
                        }
                        else
                        {
                            sgd = sponlessSegment.AddObjectData(id);
                        }
                        sgd.Pk = pk;
                        sgd.Position = position;
                        sgd.ZOrder = (int)arrayFloat[2];
                        sgd.CreatePhysBody = arrayFloat[3] != 0;
                        sgd.Color = sgd.PartData.DefaultPartState.Color;

                        edgeVertexList = null;

                        pathNode = null;
                        timeNode = null;
                        timeTimeLine = null;
                    }
                    else if (sgd != null)
                    {
                        if (iniFile.KeyEquals("tra") && iniFile.TryGetFloatArray(3, out arrayFloat))
                        {
                            sgd.Scale = new Vector2(arrayFloat[0], arrayFloat[1]);
                            sgd.Rotation = arrayFloat[2];
                        }
                        else if (iniFile.KeyEquals("vx") && iniFile.TryGetFloatArray(2, 998, out arrayFloat))
                        {
                            sgd.PolygonVertexArray = arrayFloat;
                        }
                        else if (iniFile.KeyEquals("vxs") && iniFile.TryGetIntArray(2, out intTmp))
                        {
                            sgd.IsPolygonTopEnabled = intTmp[0] != 0;
                            sgd.IsPolygonBottomEnabled = intTmp[1] != 0;
                        }

                        if (iniFile.KeyEquals("txy"))
                        {
                            sgd.PolygonTextureOffset = iniFile.GetVector2();
                        }

                        if (iniFile.KeyEquals("tm"))
                        {
                            int ii = iniFile.GetIntValue(0);
                            switch (ii)
                            {
                                case 1:
                                    sgd.PolygonTextureMappingMode = PolygonTextureMappingModeEnum.RelativeToPivot;
                                    break;
                                case 2:
                                    sgd.PolygonTextureMappingMode = PolygonTextureMappingModeEnum.FixedRect;
                                    break;
                                case 3:
                                    sgd.PolygonTextureMappingMode = PolygonTextureMappingModeEnum.FixedHeight;
                                    break;
                                default:
                                    sgd.PolygonTextureMappingMode = PolygonTextureMappingModeEnum.RelativeToLevel;
                                    break;
                            }
                        }
                        else if (iniFile.KeyEquals("dff")) //difficulty
                        {
                            int[] intArray;

                            intArray = iniFile.GetIntArray();
                            if (!intArray.IsNullOrEmpty())
                            {
                                sgd.DifficultyRange.From = intArray[0];
                                if (intArray.Length > 1)
                                {
                                    sgd.DifficultyRange.To = intArray[1];
                                }
                                else
                                {
                                    sgd.DifficultyRange.To = 999;
                                }
                            }
                        }
                        else if (iniFile.KeyEquals("gm")) //Game mode
                        {
                            int[] intArray;

                            intArray = iniFile.GetIntArray();
                            if (!intArray.IsNullOrEmpty())
                            {
                                sgd.GameModeList = new List<int>(intArray);
                            }
                        }
                        else if (iniFile.KeyEquals("ply"))
                        {
                            sgd.ForPlayerCount = iniFile.GetIntValue(0);
                        }
                        else if (iniFile.KeyEquals("rgb") && iniFile.TryGetFloatArray(4, out arrayFloat))
                        {
                            sgd.Color = new Color((int)arrayFloat[0], (int)arrayFloat[1], (int)arrayFloat[2], (int)arrayFloat[3]);
                        }
                        else if (iniFile.KeyEquals("edg") && iniFile.TryGetFloatArray(2, out arrayFloat))
                        {
                            if (edgeVertexList == null)
                            {
                                edgeVertexList = new List<Vector2>();
                            }

                            edgeVertexList.Add(new Vector2(arrayFloat[0], arrayFloat[1]));

                            if (iniFile.IdEquals("end"))
                            {
                                sgd.EdgeVertexList = edgeVertexList;
                            }
                        }
                        else if (iniFile.KeyEquals("tp") && iniFile.TryGetFloatArray(2, out arrayFloat))
                        {
                            sgd.TriggerPoint = new Vector2(arrayFloat[0], arrayFloat[1]);
                        }
                        else if (iniFile.KeyEquals("tpm"))
                        {
                            sgd.TriggerMode = (TriggerPointModeEnum)iniFile.GetIntValue(0);
                        }
                        else if (iniFile.KeyEquals("lnk"))
                        {
                            sgd.LinkPkArrray = iniFile.GetIntArray();
                        }
                        else if (iniFile.KeyEquals("lp") && iniFile.TryGetFloatArray(2, out arrayFloat))
                        {
                            if (sgd.Path == null)
                            {
                                sgd.Path = new BezierPath("", null);
                            }
                            sgd.Path.AddPoint(arrayFloat[0], arrayFloat[1]);
                        }
                        else if (iniFile.KeyEquals("tln"))
                        {
                            if (sgd.TimeLine == null)
                            {
                                sgd.TimeLine = new BehaviorTimeLine();
                            }

                            timeNode = sgd.TimeLine.AddEventNode(iniFile.GetFloatValue(0) / 1000f);
                        }
                        else if (timeNode != null && iniFile.KeyEquals("tln_dif") && iniFile.TryGetIntRange(ref timeNode.DifficultyRange))
                        {
                            if (!GameCore.IsEditorEnabled && (timeNode.DifficultyRange.From > GameJnG.Difficulty || timeNode.DifficultyRange.To < GameJnG.Difficulty))
                            {
                                sgd.TimeLine.RemoveEventNode(timeNode);
                                timeNode = null;
                            }
                        }
                        else if (timeNode != null && iniFile.KeyEquals("tln_lnk"))
                        {
                            if (timeNode.LinkedPkList == null)
                            {
                                timeNode.LinkedPkList = new List<long>();
                            }
                            foreach (int link in iniFile.GetIntArray())
                            {
                                timeNode.LinkedPkList.Add(link);
                            }
                        }
                        else if (timeTimeLine == null && timeNode != null && iniFile.KeyEquals("tle") && iniFile.TryGetStringArray(3, out strArray))
                        {
                            int eventValue = 0;

                            if (sgd.TimeLine != null)
                            {
                                BehaviorEvent ev;
                                bool bFillValueString = true;

                                if (int.TryParse(strArray[2], out eventValue))
                                {
                                    bFillValueString = false;
                                }

                                ev = timeNode.AddEvent(iniFile.Id, strArray[0], strArray[1], eventValue);
                                if (ev != null)
                                {
                                    if (bFillValueString)
                                    {
                                        ev.ValueString = strArray[2];
                                    }
                                }
                            }
                            else
                            {
                                string eventName;

                                if (iniFile.Id != null)
                                {
                                    eventName = string.Format("{0}/{1}.{2}", iniFile.Id, strArray[0], strArray[1]);
                                }
                                else
                                {
                                    eventName = string.Format("main/{0}.{1}", strArray[0], strArray[1]);
                                }

                                iniFile.LogErr(string.Format("Unavailable time event name {0}", eventName));
                            }
                        }
                        else if (timeTimeLine != null && timeNode != null && iniFile.KeyEquals("lptle") && iniFile.TryGetStringArray(3, out strArray))
                        {
                            int eventValue = 0;

                            BehaviorEvent ev;
                            bool bFillValueString = true;

                            if (int.TryParse(strArray[2], out eventValue))
                            {
                                bFillValueString = false;
                            }

                            ev = timeNode.AddEvent(iniFile.Id, strArray[0], strArray[1], eventValue);
                            if (ev != null)
                            {
                                if (bFillValueString)
                                {
                                    ev.ValueString = strArray[2];
                                }
                            }
                        }
                        else if (sgd.Path != null && iniFile.KeyEquals("lpn"))
                        {
                            pathNode = sgd.Path.AddEventNode(iniFile.GetFloatValue(0) / 1000f);
                            timeTimeLine = null;
                        }
                        else if (pathNode != null && iniFile.KeyEquals("lpn_dif") && iniFile.TryGetIntRange(ref pathNode.DifficultyRange))
                        {
                            if (!GameCore.IsEditorEnabled && (pathNode.DifficultyRange.From > GameJnG.Difficulty || pathNode.DifficultyRange.To < GameJnG.Difficulty))
                            {
                                sgd.Path.EventNodeList.Remove(pathNode);
                                pathNode = null;
                            }
                        }
                        else if (pathNode != null && sgd.Path != null && iniFile.KeyEquals("lpn_lnk"))
                        {
                            if (pathNode.LinkedPkList == null)
                            {
                                pathNode.LinkedPkList = new List<long>();
                            }
                            foreach (int link in iniFile.GetIntArray())
                            {
                                pathNode.LinkedPkList.Add(link);
                            }
                            timeTimeLine = null;
                        }
                        else if (pathNode != null)
                        {
                            if (iniFile.KeyEquals("lpe") && iniFile.TryGetStringArray(3, out strArray))
                            {
                                int eventValue = 0;

                                if (sgd.Path != null)
                                {
                                    BehaviorEvent ev;
                                    bool bFillValueString = true;

                                    if (int.TryParse(strArray[2], out eventValue))
                                    {
                                        bFillValueString = false;
                                    }

                                    ev = pathNode.AddEvent(iniFile.Id, strArray[0], strArray[1], eventValue);
                                    if (ev != null)
                                    {
                                        if (bFillValueString)
                                        {
                                            ev.ValueString = strArray[2];
                                        }
                                    }
                                }
                                else
                                {
                                    string eventName;

                                    if (iniFile.Id != null)
                                    {
                                        eventName = string.Format("{0}/{1}.{2}", iniFile.Id, strArray[0], strArray[1]);
                                    }
                                    else
                                    {
                                        eventName = string.Format("main/{0}.{1}", strArray[0], strArray[1]);
                                    }

                                    iniFile.LogErr(string.Format("Unavailable event name {0}", eventName));
                                }
                            }
                            else if (iniFile.KeyEquals("lptln"))
                            {
                                if (pathNode.TimeLine == null)
                                {
                                    timeTimeLine = pathNode.TimeLine = new BehaviorTimeLine();
                                }

                                timeNode = timeTimeLine.AddEventNode(iniFile.GetFloatValue(0) / 1000f);
                            }
                            else if (timeNode != null && iniFile.KeyEquals("lptln_lnk"))
                            {

                                if (timeNode.LinkedPkList == null)
                                {
                                    timeNode.LinkedPkList = new List<long>();
                                }
                                foreach (int link in iniFile.GetIntArray())
                                {
                                    timeNode.LinkedPkList.Add(link);
                                }
                            }
                        }
                    }
                }
            }
            iniFile.Close();
            Build();
        }

        /// <summary>
        /// Build links between objects from loader.jnl
        /// </summary>
        /// <param name="pkDictionary">Object pk dictionary</param>
        /// <param name="linkList">List of links pending to be processesed</param>
        public void BuildLinks(Dictionary<long, GameObject> pkDictionary, List<KeyValuePair<GameObject, long>> linkList)
        {
            foreach (KeyValuePair<GameObject, long> kvp in linkList)
            {
                GameObject linkedObject = null;

                pkDictionary.TryGetValue(kvp.Value, out linkedObject);
                if (linkedObject != null)
                {
                    kvp.Key.AddLinkedObject(linkedObject);
                }
            }
        }

        /// <summary>
        /// Builds time and path links
        /// </summary>
        /// <param name="pkDictionary">Object pk dictionary</param>
        /// <param name="goList">List of objects to be processed</param>
        public void BuildEventLinks(Dictionary<long, GameObject> pkDictionary, List<GameObject> goList)
        {
            foreach (GameObject go in goList)
            {
                if (go.MyTimeLine != null)
                {
                    go.MyTimeLine.BuildLinkedList(pkDictionary);
                }

                if (go.MyPath != null)
                {
                    foreach (BehaviorEventNode node in go.MyPath.EventNodeList)
                    {
                        node.BuildLinkedList(pkDictionary);

                        if (node.TimeLine != null)
                        {
                            node.TimeLine.BuildLinkedList(pkDictionary);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds automatic links between objects and the targets they overlap
        /// </summary>
        /// <param name="inputObjectList">Input list of objects based on layer SegmentList</param>
        public void BuildAutoLinks(List<GameObject> inputObjectList)
        {
            Stopwatch clock = new Stopwatch();
            clock.Start();

            List<GameObject> possibleTargetList = new List<GameObject>();
            List<GameObject> possibleCasterList = new List<GameObject>();
            bool allLayers;

            if (inputObjectList != null)
            {
                allLayers = false;
                possibleCasterList.AddRange(inputObjectList.Where(go => go.PartData.AutolinkMode > 0 && go.MyLayer.IsInMainGroup));
            }
            else
            {
                allLayers = true;
            }

            foreach (Layer layer in LayerList)
            {
                if (layer.IsInMainGroup)
                {
                    possibleTargetList.AddRange(layer.GameObjectList.Where(go =>
                        (go.PartData.TargetClass & TargetClass.Building) != 0 || (go.PartData.PhysClass & PhysClass.Ground) != 0 && go.MaxHP > 0
                    ));

                    if (allLayers)
                    {
                        possibleCasterList.AddRange(layer.GameObjectList.Where(go => go.PartData.AutolinkMode > 0));
                    }
                }
            }

            possibleTargetList.Reverse();
            possibleTargetList = possibleTargetList.OrderByDescending(go => go.ZOrder).ToList();

            int linkCount = 0;
            foreach (GameObject obj in possibleCasterList)
            {
                foreach (GameObject tobj in possibleTargetList)
                {
                    if (tobj.IsPointInFrameRect(obj.WorldPosition) && tobj != obj && obj.ZOrder >= tobj.ZOrder)
                    {
                        if (obj.PartData.AutolinkMode == 2 || obj.PartData.AutolinkMode == 3)
                        {
                            tobj.AddLinkedObject(obj);
                        }
                        if (obj.PartData.AutolinkMode == 1 || obj.PartData.AutolinkMode == 3)
                        {
                            obj.AddLinkedObject(tobj);
                        }

                        linkCount++;
                        break;
                    }
                }
            }

            clock.Stop();
        }

        /// <summary>
        /// Build layers in the level
        /// </summary>
        public void Build()
        {
            MaxObjectPk = 0;
            Dictionary<long, GameObject> pkDictionary = new Dictionary<long, GameObject>();
            List<KeyValuePair<GameObject, long>> linkList = new List<KeyValuePair<GameObject, long>>(); //Link Source, Link Pk
            List<GameObject> createdObjectList = new List<GameObject>();

            foreach (Layer layer in LayerList)
            {
                layer.SegmentList?.ForEach(sd => sd.Build(0, new Vector2(0f), pkDictionary, linkList, true, ref createdObjectList));
            }

            BuildLinks(pkDictionary, linkList);
            BuildEventLinks(pkDictionary, createdObjectList);

            SortSafePointList();

            GameCore.SoundSystem.MusicVolumeFactor = 1f;
            GameCore.SoundSystem.SoundVolumeFactor = 1f;
        }

        /// <summary>
        /// Clear all obejcts in all layers and definitions as well
        /// </summary>
        public void ClearAll()
        {
            Clear();
            LayerList.Clear();
            Content.Clear();
            LocationTextList.Clear();
            GameJnG.CheckpointInfo.Clear();
        }

        /// <summary>
        /// Clear all game objects and particle in all layers
        /// </summary>
        public void Clear()
        {
            Timer = 0f;
            NoBulletTime = false;
            Camera.StopQuake();

            if (this == GameCore.Editor.CurrentLevel && GameCore.Editor.IsInitialized)
            {
                GameCore.Editor.UnselectAll(true);
            }

            GameCore.Allocator.DeleteOwningParticleList(ParticleListDistortion);
            ParticleListDistortion = GameCore.Allocator.GetParticleList();
            WarningTextList.Clear();

            foreach (Layer layer in LayerList)
            {
                layer.DestroyAll();
                layer.Clear();
            }

            if (HeroList != null)
            {
                foreach (Hero hero in HeroList)
                {
                    hero.DestroySmallShip();
                    hero.Hud.ClearCounters();
                }
            }

            PhysWorld.Clear();

            PreviewObjectList = GameCore.Allocator.DeleteOwningGameObjectList(PreviewObjectList);

            Size = OriginalSize;

            OnObjectKill = null;
            GameJnG.AchievementManager.ClearLevelAvailableValues();
        }

        /// <summary>
        /// Reset
        /// </summary>
        private void Reset()
        {
            ClearAll();

            GameCore.Editor.Undo.Reset();

            HeroList = null;
            MusicFileName = null;
            MainLayer = null;

            OnLevelBegin = null;

            ScrollSpeed = new Vector2(100f, 0f);
            Size = new Vector2(20000f, 3000f);
            Gravity = new Vector2(0f, 9.8f);
        }

        /// <summary>
        /// Reloads a level from a given undoable lines
        /// </summary>
        /// <param name="lines">Undoable lines</param>
        internal void Reload(string[] lines = null, bool useChecpoint = false)
        {
            if (GameJnG.IsTestRangeEnabled)
            {
                GameCore.SoundSystem.StopAllSounds();
            }
            else
            {
                GameCore.SoundSystem.StopAll();
            }

            Clear();

            if (useChecpoint)
            {
                if (GameJnG.CheckpointInfo.IsSaved)
                {
                    GameJnG.CheckpointInfo.ApplyPosition(this);
                }
                else
                {
                    Camera.Position = Vector2.Zero;
                }
            }

            if (lines != null)
            {
                LoadLoaderFromLineArray(lines);
            }
            else
            {
                string[] loaderLines;

                GameCore.Editor.Undo.Reset();
                loaderLines = LoadLoader();
                if (loaderLines != null)
                {
                    GameCore.Editor.Undo.AddUndo("Start", loaderLines);
                }
            }

            foreach (Layer layer in LayerList)
            {
                SetCurrentLayer(layer);
                layer.Init();
            }
            SetCurrentLayer(MainLayer);

            SpawnHeroes(HeroList);
            PhysWorld.ProcessChanges();

            if (useChecpoint && GameJnG.CheckpointInfo.IsSaved)
            {
                GameJnG.CheckpointInfo.AplyValuesBeforeBeginLevel();
            }

            Begin();

            if (useChecpoint && GameJnG.CheckpointInfo.IsSaved)
            {
                GameJnG.CheckpointInfo.ApplyValues();
            }
        }

        /// <summary>
        /// Adds heroes to a level and spawns active heroes
        /// </summary>
        public void SpawnHeroes(List<Hero> heroList)
        {
            GameJnG.CarnageTV = null;
            HeroList = heroList;
            if (HeroList != null)
            {
                foreach (Hero hero in HeroList)
                {
                    hero.SpawnInLevel(this);
                    if (hero.IsCarnageTVEnabled && GameJnG.CarnageTV == null)
                    {
                        GameJnG.CarnageTV = new CarnageTV(HeroList[0].Hud);
                    }
                }
            }

            GameJnG.ScoreHUD.Clear();
        }

        /// <summary>
        /// Get ray cast result
        /// </summary>
        /// <param name="start">start position</param>
        /// <param name="rotation">rotation in degrees</param>
        /// <param name="maxLength">max length</param>
        /// <param name="physClasses">Target physics classes</param>
        /// <param name="ignoreList">Object in this list will never be considered as acceptable objects</param>
        /// <returns>Ray cast result</returns>
        public RayCastResult GetRayCastResult(Vector2 start, float rotation, float maxLength, PhysClass physClasses, List<GameObject> ignoreList = null)
        {
            RayCastResult result;
            Vector2 end;
            float minDistance;

            result = new RayCastResult();
            end = new Vector2(start.X + Utils.Sin(rotation) * maxLength, start.Y - Utils.Cos(rotation) * maxLength);

            result.StartPoint = start;
            start = ConvertUnits.ToSimUnits(start);
            end = ConvertUnits.ToSimUnits(end);

            if (start == end)
            {
                return result;
            }

            result.CollisionPosition = end;
            minDistance = 1e8f;
            PhysWorld.RayCast((fixture, point, normal, fraction) =>
                {
                    GameObject go = fixture.Body.UserData as GameObject;
                    if (go != null && go.IsActivated && (go.PhysClass & physClasses) != 0)
                    {
                        if (ignoreList == null || !ignoreList.Contains(go))
                        {
                            float distance;

                            distance = Vector2.Distance(start, point);
                            if (distance < minDistance)
                            {
                                minDistance = distance;
                                result.TargetObject = go;

                                result.CollisionPosition = point;
                                result.CollisionNormal = normal;
                            }
                        }
                    }

                    return 1f;
                }, start, end);

            result.CollisionPosition = ConvertUnits.ToDisplayUnits(result.CollisionPosition);
            return result;
        }

        /// <summary>
        /// Get Ray cast list of results
        /// </summary>
        /// <param name="start">Start position</param>
        /// <param name="rotation">Rotatoin in degrees</param>
        /// <param name="maxLength">Max ray length</param>
        /// <param name="physClasses">Target physics class</param>
        /// <param name="ignoreList">Object in this list will never be considered as acceptable objects</param>
        /// <returns>List of results</returns>
        public List<RayCastResult> GetRayCastResultList(Vector2 start, float rotation, float maxLength, PhysClass physClasses, List<GameObject> ignoreList = null)
        {
            Vector2 end;

            end = new Vector2(start.X + Utils.Sin(rotation) * maxLength, start.Y - Utils.Cos(rotation) * maxLength);

            return GetRayCastResultList(start, end, physClasses, ignoreList);
        }

        /// <summary>
        /// Get Ray cast list of results
        /// </summary>
        /// <param name="start">Start position</param>
        /// <param name="end">End position</param>
        /// <param name="physClasses">Target physics class</param>
        /// <param name="ignoreList">Object in this list will never be considered as acceptable objects</param>
        /// <returns>List of results</returns>
        public List<RayCastResult> GetRayCastResultList(Vector2 start, Vector2 end, PhysClass physClasses, List<GameObject> ignoreList = null)
        {
            List<RayCastResult> resultList = new List<RayCastResult>();

            if (start == end)
            {
                return resultList;
            }

            start = ConvertUnits.ToSimUnits(start);
            end = ConvertUnits.ToSimUnits(end);

            PhysWorld.RayCast((fixture, point, normal, fraction) =>
                {
                    GameObject go = fixture.Body.UserData as GameObject;
                    if (go != null && go.IsActivated && (go.PhysClass & physClasses) != 0)
                    {
                        if (ignoreList == null || !ignoreList.Contains(go))
                        {
                            RayCastResult result;

                            result = new RayCastResult();
                            result.StartPoint = start;
                            result.TargetObject = go;

                            result.CollisionPosition = point;
                            result.CollisionNormal = normal;
                            result.CollisionPosition = ConvertUnits.ToDisplayUnits(result.CollisionPosition);

                            resultList.Add(result);
                        }
                    }

                    return 1f;
                }, start, end);

            return resultList;
        }

        public override string ToString()
        {
            return Id;
        }
    }
}
