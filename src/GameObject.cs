/*
 * Scene object that forms trees of parts and ties together a PartData definition, sprite, Spine or
 * polygon renderers, an optional rigid body, path or free motion, and behavior scripts that
 * subscribe to its delegate events. Children live in a front list when their z-order is zero or
 * more and in a back list when it is negative, and many setters and notifications recurse through
 * both lists. CreateByPartData builds an object with its children and applies the initial
 * PartState. The level then drives UpdateTriggerPoint and UpdateInActionState to Activate or
 * Deactivate it, and calls Update, which runs Init and LevelInit on first use, moves the object,
 * fires timeline and script events, updates children, particles and sounds, and removes destroyed
 * or detached children. Hit, Kill and Destroy carry damage and teardown through the tree, and
 * ClearGameObject resets every field so the allocator can hand the instance out again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using SyreVel.Editor;
using System.IO;
using SyreVel.Script;
using SyreVel.Spine;
using SyreVel.Sound;
using SyreVel.JnG;

namespace SyreVel
{

    /// <summary>
    /// Node of a part tree. The Transformation base holds local position, rotation and scale, and
    /// the ParentObject setter links ParentTransformation so world values are composed from the
    /// parent.
    /// </summary>
    public class GameObject : Transformation
    {
        #region Delegates

        /// <summary>
        /// Signature for parameterless notifications such as level begin, trigger, activation,
        /// destruction and kill.
        /// </summary>
        public delegate void OnEventHandler();
        /// <summary>
        /// Update handlers receive elapsed seconds, which Update passes as zero while the main part
        /// still waits on its trigger point.
        /// </summary>
        public delegate void OnUpdateHandler(float elapsedTime);
        /// <summary>
        /// Editor-only begin and end hooks receive the editor instance together with the elapsed
        /// time.
        /// </summary>
        public delegate void OnEditorUpdateHandler(Editor.Editor editor, float elapsedTime);
        public delegate void OnDrawHandler(SpriteBatch spriteBatch);
        /// <summary>
        /// Used for collision notifications that carry only the other object, and for the
        /// re-registration hook that receives this object.
        /// </summary>
        public delegate void OnGameObjectEventHandler(GameObject go);
        /// <summary>
        /// Link messages carry the sending object, an event name and an integer value; DoOnLink
        /// delivers them.
        /// </summary>
        public delegate void OnLinkHandler(GameObject senderobject, string linkName, int linkValue);
        /// <summary>
        /// Raised by DoOnCollision with this object first, then the object it touched, the contact
        /// point and the contact normal.
        /// </summary>
        public delegate void OnCollisionHandler(GameObject myObject, GameObject collisionObject,
            Vector2 contactPoint, Vector2 normal);
        /// <summary>
        /// Damage is passed by reference, so a handler can raise, lower or cancel it before Hit
        /// subtracts it from CurrentHP.
        /// </summary>
        public delegate void OnHitBeginHandler(ref float damage, DamageTypeEnum damageType,
            GameObject hittingObject);
        /// <summary>
        /// Receives the damage after any change made by OnHitBegin handlers and after HP has been
        /// reduced.
        /// </summary>
        public delegate void OnHitHandler(float damage, DamageTypeEnum damageType,
            GameObject hittingObject);
        /// <summary>
        /// Shock hits carry a physical force vector and never change HP here; DoOnShockHit only
        /// forwards them to scripts.
        /// </summary>
        public delegate void OnShockHitHandler(DamageTypeEnum damageType, Vector2 physForce, GameObject hittingObject);

        public delegate void OnSpineAnimHandler(int trackNumber);
        /// <summary>
        /// Carries the event name and the integer, float and string payloads of a Spine animation
        /// event.
        /// </summary>
        public delegate void OnSpineAnimEventHandler(string eventName, int intParam, float floatParam, string stringParam);
        /// <summary>
        /// Receives the track number and how many loops the animation has completed.
        /// </summary>
        public delegate void OnSpineAnimCompletedHandler(int trackNumber, int loopCount);
        /// <summary>
        /// Receives the new environment; SetEnvironment raises it before storing the value.
        /// </summary>
        public delegate void OnEvironmentChangedHandler(EnvironmentEnum env);
        #endregion

        #region Events

        /// <summary>
        /// Compared with MyLevel.Timer in Update; when equal, the object was created this frame and
        /// its first update runs with zero elapsed time.
        /// </summary>
        public float CreateTime;
        /// <summary>
        /// Draw order value; children report their root's value through WorldZOrder.
        /// </summary>
        public int ZOrder;
        /// <summary>
        /// Physics body, or null when the object has no physics; most physics helpers test it first
        /// and do nothing when it is null.
        /// </summary>
        public RigidBody RigidBody;
        /// <summary>
        /// World point that gates the object's behavior; Vector2.Zero means no trigger point, which
        /// makes IsTriggerFree true.
        /// </summary>
        public Vector2 TriggerPoint;
        /// <summary>
        /// Set by UpdateTriggerPoint once the camera's right edge passes TriggerPoint.X; from then
        /// on the object is trigger free.
        /// </summary>
        public bool WasTriggerPointActivated;
        public float OldRotation;
        /// <summary>
        /// Reset to zero by ClearGameObject; CreateSimilarObject stores the source object's world
        /// position here.
        /// </summary>
        public Vector2 OldPosition;
        /// <summary>
        /// Fallback velocity returned by Velocity when no path, dynamic body or Motion supplies
        /// one; SetVelocity writes it every call and DestroyRigidBody copies the body's velocity
        /// into it as it is.
        /// </summary>
        private Vector2 _velocity;

        public long Pk;

        /// <summary>
        /// Non-null exactly when IsMovable is true; UpdateMotion integrates its velocity and
        /// rotation speed into the local transform.
        /// </summary>
        public Motion Motion;
        /// <summary>
        /// Flag mask of screen sides; UpdateInActionState destroys the object when it is outside
        /// the view on any side set here.
        /// </summary>
        public OutOfFrame DestroyOutOfView;
        /// <summary>
        /// Flag mask of level sides; outside the editor the object is destroyed when OutOfLevel
        /// shares a flag with it.
        /// </summary>
        public OutOfFrame DestroyOutOfLevel;
        /// <summary>
        /// Bezier path followed by the main part; when set, position comes from the path at
        /// PathTime instead of from physics or Motion.
        /// </summary>
        public BezierPath MyPath;
        /// <summary>
        /// Particle emitter owned by this object; Update clears the reference once the emitter
        /// reports itself destroyed.
        /// </summary>
        public ParticleEmitter Emitter;
        /// <summary>
        /// Remaining lifetime in seconds; float.MaxValue means unlimited, otherwise Update counts
        /// it down and destroys the object at zero or below.
        /// </summary>
        public float LifeTime = float.MaxValue;
        /// <summary>
        /// Total elapsed time accumulated over updatable frames.
        /// </summary>
        public float Timer;
        /// <summary>
        /// Hit flash strength passed to the light effect as the hit factor; hits raise it and
        /// Update pulls it toward zero at 10 units per second.
        /// </summary>
        public float HitEffectTimer;
        /// <summary>
        /// Seconds until an automatic Kill; float.MaxValue disables the countdown.
        /// </summary>
        public float KillTimer = float.MaxValue;
        /// <summary>
        /// Distance per second along the path, turned into a PathTime step by
        /// MyPath.GetNextPositionTime; SpeedKeyValue overwrites it every path update when present.
        /// </summary>
        public float PathSpeed;
        /// <summary>
        /// Collision gate read by DoOnCollision: 0 and 3 let a collision through, other non-zero
        /// values reject it, and collision handlers may set it to change what happens after
        /// OnCollision.
        /// </summary>
        public int IgnoreCollisionMode;
        /// <summary>
        /// Mode 0 does not hold updates back; any other mode keeps the object from updating until
        /// its main part is trigger free, and Hidden also skips drawing until then.
        /// </summary>
        public TriggerPointModeEnum TriggerPointMode;
        /// <summary>
        /// Chooses how rotation and position follow the path: FreeRotation faces the path
        /// direction, Physical reads position from the rigid body, NoMove holds the path time.
        /// </summary>
        public PathFollowModeEnum PathFollowMode = PathFollowModeEnum.FreeRotation;
        /// <summary>
        /// Keyframed speed: when present it replaces PathSpeed, or sets the body's velocity along
        /// WorldRotation for dynamic bodies without a path.
        /// </summary>
        public KeyFrameValue SpeedKeyValue;
        /// <summary>
        /// Keyframed angle in degrees, applied outside the editor by UpdatePosition to rotation or
        /// to the Spine connector.
        /// </summary>
        public KeyFrameValue AngleKeyValue;
        /// <summary>
        /// When false, CreateRigidBodyByData and CreateRigidBodyByPoygonRenderer create no body.
        /// </summary>
        public bool CreatePhysBody = true;

        /// <summary>Path position offset</summary>
        public Vector2 PathOscilation;
        /// <summary>
        /// Damage type this object deals when it hits another object on collision.
        /// </summary>
        public DamageTypeEnum DamageType = DamageTypeEnum.Unknown;
        /// <summary>
        /// Type of the last damage that reduced HP; Kill forwards it to the main part.
        /// </summary>
        public DamageTypeEnum LastDamageType = DamageTypeEnum.Unknown;
        /// <summary>
        /// Children with ChildZOder zero or more; drawn after the object's own graphics and owned
        /// by it, since ClearResources returns them through the owning delete.
        /// </summary>
        public List<GameObject> ChildObjectListFront;
        /// <summary>
        /// Children with negative ChildZOder; drawn before the object's own graphics.
        /// </summary>
        public List<GameObject> ChildObjectListBack;
        /// <summary>
        /// Receivers for SendLinkToAll; the list only aliases the objects, and Update prunes
        /// destroyed entries and drops an emptied list.
        /// </summary>
        public List<GameObject> LinkedObjectList;
        /// <summary>
        /// Particles drawn in front of this object; destroyed ones are removed and returned to the
        /// allocator in Update.
        /// </summary>
        public List<Particle> ParticleListFront;
        /// <summary>
        /// Particles drawn behind this object, before the back children.
        /// </summary>
        public List<Particle> ParticleListBack;
        /// <summary>
        /// Default timeline of the object; Init makes it current and CloneObject clones it.
        /// </summary>
        public BehaviorTimeLine MyTimeLine;
        public HeroItem MyItem;
        /// <summary>
        /// When set and its RootObject is another object, WorldMatrix and
        /// GetComplexWorldTransformation place this part on a Spine bone or slot of that root.
        /// </summary>
        public SpineConnector SpineConnector;
        public SpineRenderer SpineRenderer;
        public PolygonRenderer PolygonRenderer;
        public object BehaviorData;
        /// <summary>
        /// Part used as the aim point for this object; FindNearestTarget prefers it and Update
        /// drops it once it is destroyed or killed.
        /// </summary>
        public GameObject TargetPart;
        /// <summary>
        /// Defaults to 0..999 and is copied from PartData when created.
        /// </summary>
        public IntRange DifficultyRange;
        public List<int> GameModeList;
        public int ForPlayerCount = 0;

        /// <summary>
        /// Maximum HP; zero or less means Hit does not reduce HP and the object cannot die through
        /// damage.
        /// </summary>
        public float MaxHP;
        public float CurrentHP;
        /// <summary>
        /// Damage applied to other objects on collision when HitOnCollision is true; Init
        /// multiplies it by the damage factor when PartData asks for it.
        /// </summary>
        public float Damage;
        public bool HitOnCollision = true;
        public bool ShareHits = true;
        /// <summary>
        /// Last object whose hit reduced HP; Kill uses it to forward remaining HP and to award mana
        /// to its hero.
        /// </summary>
        public GameObject LastHittingObject;
        
        /// <summary>
        /// Blocks HP loss and the damage-driven Kill; HPPercent reports 1 while set.
        /// </summary>
        public bool IsImmortal;
        /// <summary>
        /// Position on the real screen, refreshed by UpdateVirtualScreenPostion.
        /// </summary>
        public Vector2 ScreenPosition;
        /// <summary>
        /// Screen position relative to the view's top-left corner, divided by the virtual aspect
        /// ratio and camera zoom; used for sound panning, volume and hero distance.
        /// </summary>
        public Vector2 VirtualScreenPosition;
        /// <summary>
        /// Like VirtualScreenPosition but for the aim point, which includes the target offset and
        /// TargetPart when set.
        /// </summary>
        public Vector2 TargetVirtualScreenPosition;
        public string RemconText;
        /// <summary>
        /// Hero currently controlling this object; DoOnRemcon sets it on the whole subtree.
        /// </summary>
        public Hero RemconedByHero = null;
        /// <summary>
        /// Hero that just cancelled control; UpdateEnd clears it at the end of the next update, so
        /// it stays visible for one frame.
        /// </summary>
        public Hero RemconedCancelByHero = null;
        public bool IsRemconable = false;
        /// <summary>
        /// Marks objects placed in the level: Deactivate does not destroy a bodiless main part when
        /// it is set, and in the editor its path time is pinned to zero.
        /// </summary>
        public bool IsLevelObject;
        /// <summary>
        /// Set at the end of Init; Update runs Init and LevelInit lazily while it is false.
        /// </summary>
        public bool IsInitDone;
        /// <summary>
        /// Set by LevelInit; DoOnLink runs LevelInit first when it is false.
        /// </summary>
        public bool IsLevelInitDone;
        /// <summary>
        /// While true the path time stops advancing and Velocity reports zero, or only the scroll
        /// speed for screen-relative paths.
        /// </summary>
        public bool IsPathPaused;
        /// <summary>
        /// Whether a kill of this object's tree still counts for score and achievements; the main
        /// part clears it once its kill is counted.
        /// </summary>
        public bool IsInLevelStats;

        /// <summary>
        /// State applied last by ApplyPartState; LastState keeps the previous one so
        /// ChangePartState("last") can return to it.
        /// </summary>
        public PartState CurrentState;
        public PartState LastState;
        public string PartStateId;
        public string CurrAtlasAnimId;
        /// <summary>
        /// When set and a body exists, UpdateVisibilityRect builds the rectangle from the body's
        /// edge vertices.
        /// </summary>
        public bool HasEdge;
        /// <summary>
        /// Set by Kill; Revive and DetachChild clear it again.
        /// </summary>
        public bool IsKilled;
        /// <summary>
        /// Makes Velocity add the layer's scroll speed to the path velocity.
        /// </summary>
        public bool HasScreenRelativePath;
        /// <summary>
        /// Fallback frame rectangle used when neither PartData nor a sprite provides one.
        /// </summary>
        private Rectangle _frameRect;
        /// <summary>
        /// Set by ApplyPartState so the next Update plays the state sound once.
        /// </summary>
        private bool _wasStateChanged;
        public Hero MyHero;
        public bool IsHero;
        public bool DestroyOnCollision;
        public int DestroyOnEndPath;
        /// <summary>
        /// Whether Kill also destroys the object; SetDestroyOnKill writes it and can skip parts
        /// whose PartData defines it.
        /// </summary>
        private bool _destroyOnKill;
        /// <summary>
        /// Guards first-activation work such as achievement counting and enabling the body;
        /// DoOnLevelBegin clears it for the next level start.
        /// </summary>
        private bool _wasActivated;
        /// <summary>
        /// Pivot returned by FramePivot when PartData defines a frame or no sprite exists.
        /// </summary>
        private Vector2 _framePivot;
        /// <summary>
        /// Reset to zero by ClearGameObject; nothing else here reads it.
        /// </summary>
        public Vector2 ParentThrowVelocity;
        /// <summary>
        /// When true, destroying a Spine-connected main part resets its Spine track named by
        /// PartData.SpineTrack.
        /// </summary>
        public bool ResetSpineTrackOnDestroy = true;

        /// <summary>
        /// Raised by DoOnLevelBegin after activation and dynamics reset.
        /// </summary>
        public event OnEventHandler OnLevelBegin;
        public event OnEventHandler OnTrigger;
        public event OnLinkHandler OnLink;
        /// <summary>
        /// Raised by Destroy before IsDestroyed is set and outside any try block, so an exception
        /// thrown by a handler leaves the object not destroyed.
        /// </summary>
        public event OnEventHandler OnDestroy;
        /// <summary>
        /// Raised by the IsEnabled setter on a change from true to false; UnregisterEvents does not
        /// clear it.
        /// </summary>
        public event OnEventHandler OnDisable;
        /// <summary>
        /// One-shot hook: UnregisterEvents raises it after clearing the other events, then clears
        /// it.
        /// </summary>
        public event OnEventHandler OnUnregisterEvents;
        public event OnEventHandler OnKill;
        public event OnUpdateHandler OnUpdateBegin;
        public event OnUpdateHandler OnUpdate;
        public event OnUpdateHandler OnUpdateEnd;
        public event OnDrawHandler OnDraw;
        public event OnUpdateHandler OnEditorUpdate;
        /// <summary>
        /// Not cleared by UnregisterEvents; ReRegisterEvents raises it after the behavior scripts
        /// for the current state have registered their handlers.
        /// </summary>
        public event OnGameObjectEventHandler OnReRegisterEvents;
        #region Behavior Events

        /// <summary>
        /// Raised once per activation, after physics setup and before time-zero events run.
        /// </summary>
        public event OnEventHandler OnActivate;
        public event OnEventHandler OnDeactivate;
        public event OnEditorUpdateHandler OnEditorUpdateBegin;
        public event OnEditorUpdateHandler OnEditorUpdateEnd;
        public event OnHitBeginHandler OnHitBegin;
        /// <summary>
        /// Raised inside Hit after HP has been reduced, with the possibly adjusted damage.
        /// </summary>
        public event OnHitHandler OnHit;
        public event OnShockHitHandler OnShockHit;
        public event OnGameObjectEventHandler OnBeforeCollision;  // Parameter: collisionObject
        /// <summary>
        /// Invoked through InvokeOnCollision before the hit and pass-through checks; handlers may
        /// set IgnoreCollisionMode.
        /// </summary>
        public event OnCollisionHandler OnCollision;
        /// <summary>
        /// Skipped when IgnoreCollisionMode is 3 after OnCollision or when the object is destroyed
        /// on collision.
        /// </summary>
        public event OnCollisionHandler OnAfterCollision;
        public event OnGameObjectEventHandler OnSeparation;  // Parameter: collisionObject
        /// <summary>
        /// Raised by UpdatePathMotion on every update in which PathTime is 1 or more and the object
        /// is not destroyed.
        /// </summary>
        public event OnEventHandler OnPathEnd;
        /// <summary>
        /// Raised by ChangePath; UnregisterEvents does not clear it.
        /// </summary>
        public event OnEventHandler OnPathChanged;
        public event OnSpineAnimHandler OnSpineAnimStart;
        public event OnSpineAnimHandler OnSpineAnimEnd;
        public event OnSpineAnimEventHandler OnSpineAnimEvent;
        public event OnSpineAnimCompletedHandler OnSpineAnimCompleted;
        /// <summary>
        /// Raised when the sprite renderer's update reports that its atlas animation ended.
        /// </summary>
        public event OnEventHandler OnAnimEnd;
        public event OnEvironmentChangedHandler OnEnvironmentChanged;
        /// <summary>
        /// Raised by SetCurrentTimeLine when the current timeline object changes, including when a
        /// finished timeline is cleared; UnregisterEvents does not clear it.
        /// </summary>
        public event OnEventHandler OnTimeLineChanged;
        #endregion
        #endregion

        #region Permanent variables
        /// <summary>
        /// Number of states defined in PartData, or 0 when there is no data or no state table.
        /// </summary>
        public int PartStateCount
        {
            get
            {
                if (PartData != null && PartData.PartStates != null)
                    return PartData.PartStates.Count;
                return 0;
            }
        }
        /// <summary>
        /// Identifier from PartData, or an empty string when there is none; lookups, logs and
        /// ToString use it.
        /// </summary>
        public string Id
        {
            get
            {
                if (PartData != null)
                    return PartData.Id;
                return "";
            }
        }
        /// <summary>
        /// Children report the ZOrder of their root by walking up the parents, so a whole tree
        /// shares one draw order value.
        /// </summary>
        public int WorldZOrder
        {
            get
            {
                if (ParentObject != null)
                    return ParentObject.WorldZOrder;
                return ZOrder;
            }
        }
        /// <summary>Layer of object in level</summary>
        public Layer MyLayer { get; private set; }
        /// <summary>Level of object</summary>
        public GameLevel MyLevel { get { return MyLayer?.MyLevel; } }
        /// <summary>Camera of level</summary>
        public Camera MyCamera
        {
            // Camera of the level that owns the layer, or null while the object has no layer.
            get
            {
                if (MyLayer != null)
                    return MyLayer.MyLevel.Camera;
                return null;
            }
        }
        /// <summary>Object's PartData - base or part template/hired</summary>
        public PartData PartData;
        /// <summary>If true object continues to his behavior after trigger point</summary>
        public bool IsTriggerFree { get { return WasTriggerPointActivated || TriggerPoint == Vector2.Zero; } }
        /// <summary>Level world environment where object is placed</summary>
        public EnvironmentEnum Environment { get; private set; }
        /// <summary>
        /// Converts a class name through DataUtils and assigns it through the PhysClass setter,
        /// which also updates the body.
        /// </summary>
        public void SetPhysClass(string name)
        {
            PhysClass = DataUtils.GetPhysClassByString(name);
        }
        /// <summary>
        /// Set hit class of object and its' children
        /// </summary>
        /// <param name="physClass"></param>
        public void SetHitAndTargetClass(PhysClass physClass, TargetClass targetClass, bool bApplyToChildren = true)
        {
            // Assigning through the property also pushes the class to the rigid body when one
            // exists.
            PhysClass = physClass;
            TargetClass = targetClass;
            // Recursive calls use the default, so the whole subtree below a child receives the
            // classes as well.
            if (bApplyToChildren)
            {
                if (ChildObjectListFront != null)
                    for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                        ChildObjectListFront[ind].SetHitAndTargetClass(physClass, targetClass);
                if (ChildObjectListBack != null)
                    for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                        ChildObjectListBack[ind].SetHitAndTargetClass(physClass, targetClass);
            }
        }
        /// <summary>
        /// Heroes and hero shots ignore water regardless of data; other objects read PartData,
        /// which must be non-null here.
        /// </summary>
        public bool IgnoreWater { get { return IsHero || PhysClass == PhysClass.ShotHero || PartData.IgnoreWater; } }
        /// <summary>
        /// True only while the editor runs and neither this object nor the editor enables behavior
        /// updates; Update then calls OnEditorUpdate instead of OnUpdate and the timeline.
        /// </summary>
        public bool IsInEditorMode
        {
            get
            {
                return GameCore.IsEditorEnabled && !IsUpdateInEditorEnabled && !GameCore.Editor.IsUpdateBehaviorsEnabled;
            }
        }
        /// <summary>Draw matrix to be applied during draw sequence.</summary>
        public Matrix DrawMatrix { get { return MyCamera.WorldMatrixCurrentLayer; } }
        /// <summary>Another part to follows hits if there are undefeatable by design.</summary>
        public GameObject HitPart { get; protected set; }
        #endregion

        #region Permanent access
        /// <summary>
        /// Z-order relative to the parent; its sign decides whether the part sits in the front or
        /// back child list.
        /// </summary>
        public int ChildZOder { get; private set; }
        /// <summary>
        /// Set by Destroy and HardDestroy; the parent's Update then removes the object from its
        /// list and returns it to the allocator.
        /// </summary>
        public bool IsDestroyed { get; private set; }
        /// <summary>
        /// Set by RemoveChild and DetachChild; the parent's Update removes the object from its list
        /// on its next pass but does not delete it.
        /// </summary>
        public bool IsDetached { get; private set; }
        private bool _isUpdateInEditorEnabled;
        public bool IsUpdateInEditorEnabled
        {
            get { return _isUpdateInEditorEnabled; }
            // The new value is copied to the whole subtree.
            set
            {
                _isUpdateInEditorEnabled = value;
                if (ChildObjectListFront != null)
                    for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                        ChildObjectListFront[ind].IsUpdateInEditorEnabled = value;
                if (ChildObjectListBack != null)
                    for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                        ChildObjectListBack[ind].IsUpdateInEditorEnabled = value;
            }
        }
        private bool _isEnabled = true;
        public bool IsEnabled {
            get { return _isEnabled; }
            set
            {
                // OnDisable is raised only when the value turns from true to false; an exception
                // in a handler is logged and the change still happens.
                if (value != _isEnabled)
                {
                    try { if (!value && OnDisable != null) OnDisable(); }
                    catch (Exception e) { GameCore.LogErr("OnDisable exception: {0}", e.ToString()); }
                }
                // Children are assigned afterwards, so a parent's OnDisable runs before its
                // children's, and the value is pushed down even when this object did not change.
                _isEnabled = value;
                if (ChildObjectListFront != null)
                    for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                        ChildObjectListFront[ind].IsEnabled = value;
                if (ChildObjectListBack != null)
                    for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                        ChildObjectListBack[ind].IsEnabled = value;
            }
        }
        private bool _isVisible;
        public bool IsVisible
        {
            // Effective visibility: the object's own flag and the flags of every ancestor must all
            // be true.
            get
            {
                if (_isVisible)
                    if (ParentObject == null || ParentObject.IsVisible)
                        return true;
                return false;
            }
            // Stores only this object's flag; children keep their own flags and inherit hiding
            // through the getter.
            set
            {
                _isVisible = value;
            }
        }
        public bool IsInLOD
        {
            get
            {
                // Objects without data, objects whose MinLOD is within the configured level of
                // detail, and all objects in the editor count as inside the level of detail.
                return PartData == null || PartData.MinLOD <= Options.LevelOfDetails || GameCore.IsEditorEnabled;
            }
        }
        private GameObject _parentObject;
        public GameObject ParentObject
        {
            get { return _parentObject; }
            // Changing the parent clears this object's cached main part and reattaches the
            // transform chain; descendants keep their cached roots until their own parent changes
            // or the object is cleared.
            set
            {
                _parentObject = value;
                _mainPart = null;
                ParentTransformation = _parentObject;
            }
        }
        private GameObject _mainPart = null;
        /// <summary>
        /// Walks parent links to the root and caches the result in _mainPart until the parent
        /// changes.
        /// </summary>
        public GameObject GetMainPart()
        {
            if (_mainPart == null)
            {
                _mainPart = this;
                while (_mainPart.ParentObject != null)
                {
                    // A part listed as its own parent has that link removed and the error logged;
                    // the walk then stops and that part serves as the root.
                    if (_mainPart.ParentObject == _mainPart)
                    {
                        _mainPart.ParentObject = null;
                        GameCore.LogErr("Object '{0}' is same as his parent object. " +
                            "Position: {1} in layer '{2}'", _mainPart.Id,
                            _mainPart.WorldPosition, _mainPart.MyLayer.Id);
                        return _mainPart;
                    }
                    _mainPart = _mainPart.ParentObject;
                }
            }
            return _mainPart;
        }
        /// <summary>
        /// Restores HP to MaxHP and clears IsKilled for the whole subtree; IsDestroyed is not
        /// changed.
        /// </summary>
        public void Revive()
        {
            CurrentHP = MaxHP;
            IsKilled = false;
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    ChildObjectListFront[ind].Revive();
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    ChildObjectListBack[ind].Revive();
        }

        /// <summary>
        /// Keeps the HP ratio when MaxHP changes: with MaxHP 100 and CurrentHP 40, a new MaxHP of
        /// 200 gives CurrentHP 80; when the old MaxHP is zero or less, CurrentHP becomes 0.
        /// </summary>
        public void ChangeMaxHP(float maxHP)
        {
            if (MaxHP > 0)
                CurrentHP *= maxHP / MaxHP;
            else
                CurrentHP = 0;
            MaxHP = maxHP;
        }
        public override Color Color
        {
            get
            {
                // In MainAlpha mode a child keeps its own RGB and multiplies its alpha by the main
                // part's: main Alpha 128 with own alpha 255 gives 128, with own alpha 128 gives
                // 64.
                if (ColorMode == ColorMode.MainAlpha && !IsMainPart)
                {
                    Color col = GetMyColor();
                    return new Color(col.R, col.G, col.B, (byte)(GetMainPart().Alpha * (col.A / 255f)));
                }
                return base.Color;
            }
        }
        public Vector2 GetScreenPos()
        {
            // Converts the world position into screen coordinates through the level camera; needs
            // a layer.
            return MyLayer.MyLevel.Camera.CurrentLayerPosToScreen(WorldPosition);
        }
        public Vector2 GetPositionRelativeToMain()
        {
            // Offset of this part from the root's world position.
            return WorldPosition - GetMainPart().WorldPosition;
        }
        private PhysClass _physClass = PhysClass.None;
        public PhysClass PhysClass
        {
            get { return _physClass; }
            // Pushes the new class to the rigid body so collision filtering follows it.
            set
            {
                _physClass = value;
                if (RigidBody != null)
                    RigidBody.SetPhysClass(value);
            }
        }
        /// <summary>
        /// Target categories used by searches, HP scaling in Init and score logic.
        /// </summary>
        public TargetClass TargetClass = TargetClass.None;
        public bool HasDefinedFrameRectangle
        {
            // An empty rectangle in PartData means the frame is not defined, so FrameRectangle
            // falls back to the sprite or the default frame.
            get { return PartData != null && !PartData.FrameRect.IsEmpty; }
        }
        public bool HasDefinedVisibilityRect
        {
            get { return PartData != null && !PartData.VisibilityRect.IsEmpty; }
        }
        public bool HasDefinedFxRectangle
        {
            get { return PartData != null && !PartData.FxRect.IsEmpty; }
        }
        /// <summary>
        /// True when any of the sprite, Spine or polygon renderers exists.
        /// </summary>
        public bool HasGraphics
        {
            get
            {
                if (SpriteRenderer != null || SpineRenderer != null || PolygonRenderer != null)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Sets body type and gravity on the whole subtree; after recursing, each child body gets
        /// mass 0, so below the called object every body ends up massless while the called object
        /// keeps its mass.
        /// </summary>
        public void SetDynamic(bool isDynamic, float gravityScale)
        {
            IsDynamic = isDynamic;
            if (RigidBody != null)
                RigidBody.GravityScale = gravityScale;
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                {
                    GameObject o = ChildObjectListFront[ind];
                    o.SetDynamic(isDynamic, gravityScale);
                    if (o.RigidBody != null)
                        o.RigidBody.Mass = 0f;
                }
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                {
                    GameObject o = ChildObjectListBack[ind];
                    o.SetDynamic(isDynamic, gravityScale);
                    if (o.RigidBody != null)
                        o.RigidBody.Mass = 0f;
                }
        }
        /// <summary>
        /// The event is raised before the value is stored, so a handler sees the old Environment
        /// property and the new value as its argument; children are updated even when this object
        /// did not change.
        /// </summary>
        public void SetEnvironment(EnvironmentEnum env)
        {
            if (Environment != env)
            {
                if (OnEnvironmentChanged != null)
                    OnEnvironmentChanged(env);
                Environment = env;
            }
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    ChildObjectListFront[ind].SetEnvironment(env);
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    ChildObjectListBack[ind].SetEnvironment(env);
        }
        /// <summary>
        /// Looks first in the main part's current timeline from its TimeLineTime, then in the main
        /// part's path from its PathTime, and returns null when neither has an event with that name
        /// for this object.
        /// </summary>
        public BehaviorEvent FindNextEventFromCurrentTime(string name)
        {
            BehaviorEvent res = null;
            GameObject main = GetMainPart();
            BehaviorTimeLine tl = main.CurrentTimeLine;
            if (tl != null)
                res = tl.GetNextEvent(main.TimeLineTime, name, this);
            if (res == null)
                res = GetNextPathEvent(main.PathTime, name);
            return res;
        }
        /// <summary>
        /// Axis-aligned bounds relative to the object's world position; UpdateInActionState and
        /// UpdateOnScreenState add it to the world position.
        /// </summary>
        public Rectangle VisibilityRect { get; private set; } = Rectangle.Empty;
        /// <summary>
        /// Uses the current FrameRectangle; the returned array comes from the allocator and callers
        /// hand it back with DeleteRectangleVertices.
        /// </summary>
        public Vector2[] GetFrameVerices(bool bWorld)
        {
            return GetFrameVerices(bWorld, FrameRectangle);
        }
        public Vector2[] GetFrameVerices(bool bWorld, Rectangle frameRect)
        {
            // A polygon renderer supplies its own bounding box; otherwise the four frame corners
            // are scaled, rotated and, when bWorld is true, translated.
            Transformation tr = WorldTransformation;
            if (PolygonRenderer != null)
                return PolygonRenderer.GetBoundingBoxVerices(tr, bWorld);
            Vector2[] bounds = GameCore.Allocator.GetRectangleVertices();
            Matrix mat = Matrix.CreateScale(tr.Scale.X, tr.Scale.Y, 1f) * Matrix.CreateRotationZ(tr.Rotation);
            if (bWorld)
                mat *= Matrix.CreateTranslation(tr.Position.X, tr.Position.Y, 1f);
            // Corners run top-left, top-right, bottom-right, bottom-left; a frame (-32,-32,64,64)
            // with scale 2 and no rotation gives (-64,-64), (64,-64), (64,64), (-64,64) in local
            // mode.
            bounds[0] = Vector2.Transform(new Vector2(frameRect.X, frameRect.Y), mat);
            bounds[1] = Vector2.Transform(new Vector2(frameRect.X + frameRect.Width, frameRect.Y), mat);
            bounds[2] = Vector2.Transform(new Vector2(frameRect.X + frameRect.Width, frameRect.Y + frameRect.Height), mat);
            bounds[3] = Vector2.Transform(new Vector2(frameRect.X, frameRect.Y + frameRect.Height), mat);
            return bounds;
        }
        public bool IsPointInFrameRect(Vector2 pointPos)
        {
            // Moves the point into object space by subtracting the world position and rotating by
            // the negative local Rotation.
            Vector2 pointInObject = Vector2.Transform(pointPos - WorldPosition, Matrix.CreateRotationZ(-Rotation));
            Rectangle frame = FrameRectangle;
            Transformation tr = WorldTransformation;
            Matrix scaleMat = Matrix.CreateScale(tr.Scale.X, tr.Scale.Y, 1f);
            Vector2 pmin, pmax;
            if (PolygonRenderer != null)
            {
                pmin = Vector2.Transform(PolygonRenderer.BoundingTopLeft, scaleMat);
                pmax = Vector2.Transform(PolygonRenderer.BoundingBottomRight, scaleMat);
            }
            else
            {
                pmin = Vector2.Transform(new Vector2(frame.X, frame.Y), scaleMat);
                pmax = Vector2.Transform(new Vector2(frame.X + frame.Width, frame.Y + frame.Height), scaleMat);
            }
            // Min and Max reorder the scaled corners, so flipped (negative) scales still give a
            // valid range: scale X -1 on a frame -32..32 turns pmin.X into 32 and pmax.X into -32.
            if (pointInObject.X >= Math.Min(pmin.X, pmax.X) && pointInObject.X <= Math.Max(pmax.X, pmin.X)
                && pointInObject.Y >= Math.Min(pmin.Y, pmax.Y) && pointInObject.Y <= Math.Max(pmax.Y, pmin.Y))
                return true;
            return false;
        }
        /// <summary>
        /// Ignored on destroyed objects; script exceptions are logged instead of propagating.
        /// </summary>
        internal void DoOnShockHit(DamageTypeEnum damageType, Vector2 physForce, GameObject hittingObject)
        {
            if (!IsDestroyed)
            {
                try
                {
                    if (OnShockHit != null)
                        OnShockHit(damageType, physForce, hittingObject);
                }
                catch (Exception e) { GameCore.LogErr("Error in OnShockHit method: {0}", e.ToString()); }
            }
        }
        internal void DoOnSpineAnimEvent(string eventName, int intParam, float floatParam, string stringParam)
        {
            if (!IsDestroyed)
            {
                try
                {
                    if (OnSpineAnimEvent != null)
                        OnSpineAnimEvent(eventName, intParam, floatParam, stringParam);
                }
                catch (Exception e) { GameCore.LogErr("Error in OnSpineAnimEvent method: {0}", e.ToString()); }
                // Passes the event to every child, in reverse list order, whether or not the child
                // shares this object's Spine renderer.
                if (ChildObjectListFront != null)
                    for (int i = ChildObjectListFront.Count - 1; i >= 0; i--)
                        ChildObjectListFront[i].DoOnSpineAnimEvent(eventName, intParam, floatParam, stringParam);
                if (ChildObjectListBack != null)
                    for (int i = ChildObjectListBack.Count - 1; i >= 0; i--)
                        ChildObjectListBack[i].DoOnSpineAnimEvent(eventName, intParam, floatParam, stringParam);
            }
        }
        /// <summary>
        /// Picks the source of the bounds in priority order: edge body vertices, then the PartData
        /// visibility rectangle under the world transform, then the frame corners without
        /// translation.
        /// </summary>
        public void UpdateVisibilityRect()
        {
            if (HasEdge && RigidBody != null)
            {
                List<Vector2> verList = RigidBody.GetEdgeVertexList();
                BuildVisibilityRectByVertexList(verList);
                // The vertex list belongs to the allocator and is returned once the bounds are
                // built.
                GameCore.Allocator.DeleteVector2List(verList);
                return;
            }
            if (HasDefinedVisibilityRect)
            {
                Vector2[] vertices = Utils.GetRectangleVertices(ref PartData.VisibilityRect, WorldTransformation);
                // Takes the bounding box of the four transformed corners and truncates to int: a
                // centered 64x64 frame rotated by 45 degrees has corners near ±45.25, which gives
                // x1 -45, x2 45 and width 90.
                int x1 = (int)Math.Min(vertices[0].X, Math.Min(vertices[1].X, Math.Min(vertices[2].X, vertices[3].X)));
                int x2 = (int)Math.Max(vertices[0].X, Math.Max(vertices[1].X, Math.Max(vertices[2].X, vertices[3].X)));
                int y1 = (int)Math.Min(vertices[0].Y, Math.Min(vertices[1].Y, Math.Min(vertices[2].Y, vertices[3].Y)));
                int y2 = (int)Math.Max(vertices[0].Y, Math.Max(vertices[1].Y, Math.Max(vertices[2].Y, vertices[3].Y)));
                VisibilityRect = new Rectangle(x1, y1, x2 - x1, y2 - y1);
                GameCore.Allocator.DeleteRectangleVertices(vertices);
            }
            else
            {
                ResetPrecalculations();
                Vector2[] vertices = GetFrameVerices(false);
                int x1 = (int)Math.Min(vertices[0].X, Math.Min(vertices[1].X, Math.Min(vertices[2].X, vertices[3].X)));
                int x2 = (int)Math.Max(vertices[0].X, Math.Max(vertices[1].X, Math.Max(vertices[2].X, vertices[3].X)));
                int y1 = (int)Math.Min(vertices[0].Y, Math.Min(vertices[1].Y, Math.Min(vertices[2].Y, vertices[3].Y)));
                int y2 = (int)Math.Max(vertices[0].Y, Math.Max(vertices[1].Y, Math.Max(vertices[2].Y, vertices[3].Y)));
                VisibilityRect = new Rectangle(x1, y1, x2 - x1, y2 - y1);
                // The corner array is returned to the allocator once the rectangle is stored.
                GameCore.Allocator.DeleteRectangleVertices(vertices);
            }
        }
        /// <summary>
        /// Bounds are stored relative to the world position; the extremes start at the float limits
        /// so the first vertex sets them.
        /// </summary>
        public void BuildVisibilityRectByVertexList(List<Vector2> vertexList)
        {
            float left = float.MaxValue;
            float top = float.MaxValue;
            float right = float.MinValue;
            float bottom = float.MinValue;
            foreach (Vector2 v in vertexList)
            {
                left = Math.Min(left, v.X - WorldTransformation.Position.X);
                top = Math.Min(top, v.Y - WorldTransformation.Position.Y);
                right = Math.Max(right, v.X - WorldTransformation.Position.X);
                bottom = Math.Max(bottom, v.Y - WorldTransformation.Position.Y);
            }
            VisibilityRect = new Rectangle((int)left, (int)top, (int)(right - left), (int)(bottom - top));
        }
        /// <summary>
        /// True while a Motion instance exists.
        /// </summary>
        public bool IsMovable
        {
            get
            {
                if (Motion != null)
                    return true;
                return false;
            }
            // Setting true creates a fresh Motion, so any previous velocity, acceleration or
            // rotation speed in it is lost.
            set
            {
                if (value)
                    Motion = new Motion();
                else
                    Motion = null;
            }
        }
        private bool _isActivated;
        /// <summary>
        /// An object counts as activated when its own flag or any ancestor's flag is set.
        /// </summary>
        public bool IsActivated { get { return _isActivated || (ParentObject != null && ParentObject.IsActivated); } }
        public void Activate()
        {
            // Outside the level of detail the body is destroyed and the flags reset so a later
            // activation rebuilds it; children are not visited in that case.
            if (!IsInLOD)
            {
                if (RigidBody != null)
                {
                    DestroyRigidBody();
                    _isPhysBodyInitDone = false;
                    _isActivated = false;
                }
                return;
            }
            if (!_isActivated)
            {
                _isActivated = true;
                ResetPrecalculations();
                // An enabled emitter with a prewarm count runs its prewarm once on activation.
                if (IsEnabled && Emitter != null && Emitter.Data.PrewarmRepeatCount > 0 && !Emitter.IsPrewarmed)
                    Emitter.Prewarm();

                // The body is built on first activation unless the main part still waits on a
                // trigger point in a mode other than Normal; UpdateTriggerPoint builds it later.
                if (!_isPhysBodyInitDone && PartData != null && PartData.UsePhysData)
                {
                    if (GameCore.IsEditorEnabled || GetMainPart().IsTriggerFree || GetMainPart().TriggerPointMode
                        == TriggerPointModeEnum.Normal)
                    {
                        CreateRigidBodyByData();
                    }
                }
                if (RigidBody != null && !RigidBody.IsStatic)
                {
                    // Non-static bodies are enabled on the first activation; later activations
                    // re-enable them only in the editor or when edge destruction is ignored.
                    if (!_wasActivated || GameCore.IsEditorEnabled || GameCore.IgnoreDestroyOnEdge)
                        RigidBody.IsEnabled = true;
                }
                if (CurrentState != null)
                    PlayStateSound();
                if (!_wasActivated)
                {
                    _wasActivated = true;
                    if (IsMainPart)
                    {
                        // A main part is counted as available for kill achievements once, provided
                        // it has no layer, its layer does not loop, or it lies before the loop
                        // point.
                        if (MyLayer == null || MyLayer.LoopX < 0 || Position.X < (MyLayer.LoopX + MyLayer.LoopOffsetX))
                        {
                            var achType = SyreVel.JnG.AchievementManager.GetAchievementKillCountType(this);
                            if (achType != AchievementCountTypeEnum.Unknown)
                                GameJnG.AchievementManager.RaiseLevelAvailableCount(achType);
                        }
                    }
                }
                try { if (OnActivate != null) OnActivate(); }
                catch (Exception e) { GameCore.LogErr("Error in behavior script - OnActivate event: {0}", e.ToString()); }
                // Runs path and timeline events whose time is zero or less right after activation.
                DoZeroEvents();
            }
            // Children are activated even when this object was already active.
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    ChildObjectListFront[ind].Activate();
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    ChildObjectListBack[ind].Activate();
        }
        /// <summary>
        /// Clears the flag first; the object is destroyed instead of deactivated when its data asks
        /// for destruction out of action outside the editor, or when it is a bodiless main part not
        /// placed in the level.
        /// </summary>
        public void Deactivate()
        {
            _isActivated = false;
            if (PartData != null && (PartData.DestroyOutOfAction && !GameCore.IsEditorEnabled || (!IsLevelObject && RigidBody == null && IsMainPart)))
            {
                Destroy();
                return;
            }
            if (RigidBody != null)
            {
                // Bodies on parallax layers are destroyed and rebuilt on the next activation; on
                // the main layer a body that left on the left side is made static outside the
                // editor.
                if (MyLayer != null && MyLayer.ScrollFactor != Vector2.One)
                {
                    DestroyRigidBody();
                    _isPhysBodyInitDone = false;
                }
                else if ((OutOfView & OutOfFrame.OnLeft) != 0 && !GameCore.IsEditorEnabled)
                    RigidBody.IsStatic = true;
            }
            // Stops looped sounds and drops the tracked sound list.
            StopSound(true);
            try { if (OnDeactivate != null) OnDeactivate(); }
            catch (Exception e) { GameCore.LogErr("Error in behavior script - OnDectivate event: {0}", e.ToString()); }
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    ChildObjectListFront[ind].Deactivate();
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    ChildObjectListBack[ind].Deactivate();
        }
        /// <summary>
        /// Updatable means not destroyed, enabled, activated, within the level of detail, and
        /// either in trigger mode 0 or with a trigger-free main part.
        /// </summary>
        public bool IsUpdatable
        {
            get
            {
                return !IsDestroyed && IsEnabled && IsActivated && IsInLOD
                    && (TriggerPointMode == 0 || GetMainPart().IsTriggerFree);
            }
        }
        /// <summary>
        /// Alive means neither killed nor destroyed.
        /// </summary>
        public bool IsAlive { get { return !IsKilled && !IsDestroyed; } }
        /// <summary>
        /// Normal objects deactivate when off screen; AlwaysActive ones activate at level begin;
        /// NotActivateByLink ones are not activated by DoOnLink.
        /// </summary>
        public ActiveModeEnum ActiveMode;
        public bool IsOnScreenX { get; private set; }
        /// <summary>
        /// Flags of the screen sides the visibility bounds lie beyond, recomputed by
        /// UpdateInActionState.
        /// </summary>
        public OutOfFrame OutOfView { get; internal set; }
        public OutOfFrame OutOfLevel { get; internal set; }
        /// <summary>
        /// Dynamic means a body exists and is not static.
        /// </summary>
        public bool IsDynamic
        {
            get
            {
                if (RigidBody != null && !RigidBody.IsStatic)
                    return true;
                return false;
            }
            // Without a body the assignment has no effect.
            set
            {
                if (RigidBody != null)
                    RigidBody.IsStatic = !value;
            }
        }
        /// <summary>
        /// A part is the main part when it has no parent.
        /// </summary>
        public bool IsMainPart { get { return ParentObject == null; } }
        public Rectangle FrameRectangle
        {
            get
            {
                // Priority: the PartData frame, then the sprite frame shifted so the pivot sits at
                // the origin, then the stored default; a 100x50 sprite frame with pivot (50,25)
                // gives (-50,-25,100,50).
                if (!HasDefinedFrameRectangle)
                {
                    if (SpriteRenderer != null)
                    {
                        Rectangle rect = SpriteRenderer.FrameRectangle;
                        Vector2 pivot = SpriteRenderer.FramePivot;
                        rect.X = -(int)pivot.X;
                        rect.Y = -(int)pivot.Y;
                        return rect;
                    }
                }
                else if (PartData != null)
                    return PartData.FrameRect;
                return _frameRect;
            }
        }
        public Rectangle FxRectangle
        {
            get
            {
                // Falls back to the frame rectangle when PartData defines no effect rectangle.
                if (!HasDefinedFxRectangle)
                    return FrameRectangle;
                if (PartData != null)
                    return PartData.FxRect;
                return _frameRect;
            }
        }
        public void SetFrameRectangle(int width, int height, float pivotX, float pivotY)
        {
            // Centers the frame on the pivot with integer halves: width 64, height 64 and pivot
            // (0,0) give (-32,-32,64,64).
            _frameRect = new Rectangle((int)(pivotX - width / 2), (int)(pivotY - height / 2), width, height);
            _framePivot = new Vector2(pivotX, pivotY);
        }
        public Vector2 FramePivot
        {
            get
            {
                // The sprite pivot is used only while PartData defines no frame.
                if (!HasDefinedFrameRectangle && SpriteRenderer != null)
                    return SpriteRenderer.FramePivot;
                return _framePivot;
            }
        }
        public int Frame
        {
            get
            {
                // Returns -1 without a sprite renderer; the setter does nothing in that case.
                if (SpriteRenderer != null)
                    return SpriteRenderer.Frame;
                return -1;
            }
            set
            {
                if (SpriteRenderer != null)
                    SpriteRenderer.Frame = value;
            }
        }
        public string FrameId
        {
            set
            {
                if (SpriteRenderer != null)
                    SpriteRenderer.FrameId = value;
            }
        }
        public int FrameCount
        {
            get
            {
                // Zero without a sprite renderer or atlas.
                if (SpriteRenderer != null && SpriteRenderer.Atlas != null)
                    return SpriteRenderer.Atlas.FrameCount;
                return 0;
            }
        }
        public float HPPercent
        {
            get
            {
                // Immortal objects report full health; MaxHP of zero, below zero or NaN reports 0,
                // since the negated comparison also catches NaN.
                if (IsImmortal)
                    return 1f;
                if (!(MaxHP > 0f))
                    return 0f;
                return CurrentHP / MaxHP;
            }
        }
        public SpriteRenderer SpriteRenderer { get; private set; }

        /// <summary>
        /// The default frame is 64x64 around the origin, and the difficulty range 0..999.
        /// </summary>
        public GameObject()
        {
            IsDestroyed = false;
            ZOrder = 0;
            Color = Color.White;
            SetFrameRectangle(64, 64, 0f, 0f);
            IsVisible = true;
            Environment = EnvironmentEnum.Air;
            DifficultyRange = new IntRange(0, 999);
        }
        /// <summary>
        /// Called once per object, normally from the first Update after Init; it binds the current
        /// state's script handlers and sets up screen data.
        /// </summary>
        internal void LevelInit()
        {
            IsLevelInitDone = true;
            UpdateVirtualScreenPostion();
            ReRegisterEvents();
            // Only main parts compute bounds and horizontal on-screen state; a child's body is put
            // to sleep.
            if (IsMainPart)
            {
                UpdateVisibilityRect();
                UpdateOnScreenState();
            }
            else if (RigidBody != null)
                RigidBody.Sleep();
            ResetPrecalculations();
            if (ChildObjectListFront != null)
            {
                // Destroyed children are removed before recursing so they are not initialized;
                // they are not returned to the allocator here.
                ChildObjectListFront.RemoveAll(go => go.IsDestroyed);
                foreach (GameObject o in ChildObjectListFront)
                    o.LevelInit();
            }
            if (ChildObjectListBack != null)
            {
                ChildObjectListBack.RemoveAll(go => go.IsDestroyed);
                foreach (GameObject o in ChildObjectListBack)
                    o.LevelInit();
            }
        }
        /// <summary>
        /// Runs once before the first update: it prepares renderers, the path, the timeline, the
        /// hit part, behavior scripts and children, then scales HP and damage and sets IsInitDone.
        /// </summary>
        internal virtual void Init()
        {
            if (SpineRenderer != null)
            {
                // One zero-length update puts the skeleton in its setup pose before the first
                // draw.
                SpineRenderer.Init();
                SpineRenderer.UpdateBegin(0f);
                SpineRenderer.UpdateEnd();
            }
            if (MyPath != null)
                MyPath.CalculateLength();
            SetCurrentTimeLine(MyTimeLine);
            // HitPart rules: "none" leaves it unset, "parent" uses the parent, "spine" uses the
            // nearest part with its own Spine renderer, another id is searched in the main part's
            // tree, and no id at all uses the main part.
            if (PartData != null && PartData.HitPartId != null)
            {
                if (!PartData.HitPartId.Equals("none"))
                {
                    if (PartData.HitPartId.Equals("parent"))
                        HitPart = ParentObject;
                    else if (PartData.HitPartId.Equals("spine"))
                    {
                        HitPart = GetParentSpineRendererPart();
                        if (HitPart == null)
                            HitPart = this;
                    }
                    else
                        HitPart = GetMainPart().GetChildByIdDeep(PartData.HitPartId);
                }
            }
            else
                HitPart = GetMainPart();
            // A part never forwards hits to itself, so the main part has no hit part by default.
            if (HitPart == this)
                HitPart = null;
            if (_behaviorList != null)
            {
                // Scripts are initialized in reverse order; a failing script is logged only when
                // it has behavior data and the loop goes on.
                for (int i = _behaviorList.Count - 1; i >= 0; i--)
                {
                    BehaviorScript script = null;
                    try
                    {
                        script = _behaviorList[i];
                        script.Init();
                    }
                    catch (Exception e)
                    {
                        if (script != null && script.BehaviorData != null)
                            GameCore.LogErr("Error in behavior class {0} - Init method: {1}", script.ClassName, e.ToString());
                    }
                }
                // Scripts that finished during Init are dropped from the list.
                _behaviorList.RemoveAll(s => s.IsDone);
            }
            // Non-physics motion borrows the linear damping from data, scaled by 100.
            if (Motion != null && PartData != null)
                Motion.Damping = PartData.PhysLinearDamping * 100f;
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    ChildObjectListFront[ind].Init();
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    ChildObjectListBack[ind].Init();
            if (IsMainPart)
                UpdateVisibilityRect();
            // Non-hero, non-bonus objects get the global HP factor: with a factor of 1.5, MaxHP
            // 100 and CurrentHP 100 both become 150.
            if ((TargetClass & TargetClass.AllHero) == 0 && (TargetClass & TargetClass.Bonus) == 0)
            {
                float hpFactor = FactorManager.HPFactor;
                MaxHP *= hpFactor;
                CurrentHP *= hpFactor;
            }
            if (PartData != null && PartData.UseDamageFactor)
                Damage *= FactorManager.DamageFactor;
            // Set last so WorldTransformation caching and visibility updates in setters start only
            // after setup is complete.
            IsInitDone = true;
        }
        /// <summary>
        /// Owning lists destroy their children, particles and strip lines through the allocator;
        /// the linked-object list only aliases, so the linked objects survive.
        /// </summary>
        internal void ClearResources()
        {
            ChildObjectListFront = GameCore.Allocator.DeleteOwningGameObjectList(ChildObjectListFront);
            ChildObjectListBack = GameCore.Allocator.DeleteOwningGameObjectList(ChildObjectListBack);
            LinkedObjectList = GameCore.Allocator.DeleteAliasingGameObjectList(LinkedObjectList);
            ParticleListFront = GameCore.Allocator.DeleteOwningParticleList(ParticleListFront);
            ParticleListBack = GameCore.Allocator.DeleteOwningParticleList(ParticleListBack);
            GameCore.Allocator.DeletePolygonRenderer(PolygonRenderer);
            PolygonRenderer = null;
            GameCore.Allocator.DeleteSpriteRenderer(SpriteRenderer);
            SpriteRenderer = null;
            _stripLineListBack = GameCore.Allocator.DeleteOwningStripLineList(_stripLineListBack);
            _stripLineListFront = GameCore.Allocator.DeleteOwningStripLineList(_stripLineListFront);
        }
        /// <summary>
        /// Returns the object to the state the allocator hands out: resources released, every event
        /// cleared, flags and timers back to their defaults.
        /// </summary>
        internal void ClearGameObject()
        {
            ClearResources();
            Pk = 0;
            CreateTime = 0f;
            ZOrder = 0;
            MyLayer = null;
            TriggerPoint = Vector2.Zero;
            WasTriggerPointActivated = false;
            OldRotation = 0f;
            OldPosition = Vector2.Zero;
            _velocity = Vector2.Zero;
            Motion = null;
            Environment = EnvironmentEnum.Air;
            DestroyOutOfView = OutOfFrame.None;
            DestroyOutOfLevel = OutOfFrame.None;
            MyPath = null;
            Emitter = null;
            LifeTime = float.MaxValue;
            Timer = 0f;
            HitEffectTimer = 0f;
            KillTimer = float.MaxValue;
            PathSpeed = 0f;
            IgnoreCollisionMode = 0;
            TriggerPointMode = TriggerPointModeEnum.Normal;
            PathFollowMode = PathFollowModeEnum.FreeRotation;
            SpeedKeyValue = null;
            AngleKeyValue = null;
            PathOscilation = Vector2.Zero;
            CreatePhysBody = true;
            MyTimeLine = null;
            MyItem = null;
            SpineConnector = null;
            SpineRenderer = null;
            BehaviorData = null;
            TargetPart = null;
            DifficultyRange = new IntRange(0, 999);
            GameModeList = null;
            ForPlayerCount = 0;
            MaxHP = 0f;
            CurrentHP = 0f;
            Damage = 0f;
            DamageType = DamageTypeEnum.Unknown;
            LastDamageType = DamageTypeEnum.Unknown;
            LastHittingObject = null;
            HitOnCollision = true;
            ShareHits = true;
            IsImmortal = false;
            ScreenPosition = Vector2.Zero;
            VirtualScreenPosition = Vector2.Zero;
            TargetVirtualScreenPosition = Vector2.Zero;
            RemconText = null;
            RemconedByHero = null;
            RemconedCancelByHero = null;
            IsRemconable = false;
            IsLevelObject = false;
            IsInitDone = false;
            IsLevelInitDone = false;
            IsPathPaused = false;
            IsInLevelStats = false;
            HitPart = null;
            _sendedLinkCount = 0;
            OnLevelBegin = null;
            OnTrigger = null;
            OnLink = null;
            OnDestroy = null;
            OnDisable = null;
            OnUnregisterEvents = null;
            OnKill = null;
            OnUpdateBegin = null;
            OnUpdate = null;
            OnUpdateEnd = null;
            OnDraw = null;
            OnEditorUpdate = null;
            OnReRegisterEvents = null;
            OnActivate = null;
            OnDeactivate = null;
            OnEditorUpdateBegin = null;
            OnEditorUpdateEnd = null;
            OnHitBegin = null;
            OnHit = null;
            OnShockHit = null;
            OnBeforeCollision = null;
            OnCollision = null;
            OnAfterCollision = null;
            OnSeparation = null;
            OnPathEnd = null;
            OnPathChanged = null;
            OnSpineAnimStart = null;
            OnSpineAnimEnd = null;
            OnSpineAnimEvent = null;
            OnSpineAnimCompleted = null;
            OnAnimEnd = null;
            OnEnvironmentChanged = null;
            OnTimeLineChanged = null;
            CurrentState = null;
            LastState = null;
            PartStateId = null;
            PartData = null;
            CurrAtlasAnimId = null;
            ChildZOder = 0;
            HasEdge = false;
            IsKilled = false;
            IsDestroyed = false;
            IsDetached = false;
            ResetSpineTrackOnDestroy = true;
            HasScreenRelativePath = false;
            SetFrameRectangle(64, 64, 0f, 0f);
            _isPhysBodyInitDone = false;
            _wasStateChanged = false;
            _isUpdateInEditorEnabled = false;
            _isEnabled = true;
            _isVisible = true;
            MyHero = null;
            IsHero = false;
            _mainPart = null;
            DestroyOnCollision = false;
            DestroyOnEndPath = 0;
            _destroyOnKill = false;
            _physClass = PhysClass.None;
            TargetClass = TargetClass.None;
            VisibilityRect = Rectangle.Empty;
            _wasActivated = false;
            _isActivated = false;
            ActiveMode = ActiveModeEnum.Normal;
            IsOnScreenX = false;
            OutOfView = OutOfFrame.None;
            OutOfLevel = OutOfFrame.None;
            _parentObject = null;
            _behaviorList = null;
            _soundList = null;
            PathTime = 0f;
            TimeLineTime = 0f;
            CurrentTimeLine = null;
            _currentTimeNodeIndex = 0;
            _currentPathEventNodeIndex = 0;
        }
        #endregion
        #region OnEvents callbacks
        public void DoOnLevelBegin()
        {
            // Lets activation at level start repeat first-activation work and restarts path events
            // from the first node.
            _wasActivated = false;
            _currentPathEventNodeIndex = 0;
            // Always-active objects and jointed bodies activate at level start regardless of the
            // camera.
            if (ActiveMode == ActiveModeEnum.AlwaysActive || (RigidBody != null && RigidBody.HasJoints()))
                Activate();
            // Placed bodies start the level without leftover motion.
            if (RigidBody != null && IsLevelObject)
                RigidBody.ResetDynamics();
            try { if (OnLevelBegin != null) OnLevelBegin(); }
            catch (Exception e) { GameCore.LogErr("OnTimeLineChanged script exception: {0} in object '{1}'", e, Id); }
        }
        #endregion

        #region Timeline
        /// <summary>Timeline is suspended when object has trigger point</summary>
        public float PathTime;
        /// <summary>
        /// Seconds elapsed on the current timeline; it advances only while the object is trigger
        /// free.
        /// </summary>
        public float TimeLineTime;
        /// <summary>Timeline of current state</summary>
        public BehaviorTimeLine CurrentTimeLine { get; private set; }
        /// <summary>
        /// Index of the next timeline node to run; nodes before it have already executed.
        /// </summary>
        private int _currentTimeNodeIndex = 0;
        /// <summary>
        /// Index of the next path event node; ChangePath and DoOnLevelBegin reset it to 0.
        /// </summary>
        private int _currentPathEventNodeIndex = 0;
        public void SetCurrentTimeLine(BehaviorTimeLine timeLine)
        {
            // Passing the current timeline again is a no-op; a different one, including null,
            // restarts time and index and raises OnTimeLineChanged.
            if (timeLine != CurrentTimeLine)
            {
                CurrentTimeLine = timeLine;
                TimeLineTime = 0f;
                _currentTimeNodeIndex = 0;
                try { if (OnTimeLineChanged != null) OnTimeLineChanged(); }
                catch (Exception e) { GameCore.LogErr("OnTimeLineChanged script exception: {0} in object '{1}'", e, Id); }
            }
        }
        private void UpdateTimeLine(float elapsedTime)
        {
            if (CurrentTimeLine.EventNodeList != null)
            {
                // Every remaining node whose time has passed runs, and the index moves past the
                // last one that ran; with nodes at 0.5 and 1.0 and TimeLineTime 0.6, the first
                // runs and the index becomes 1.
                for (int i = _currentTimeNodeIndex; i < CurrentTimeLine.EventNodeList.Count; i++)
                {
                    BehaviorEventNode n = CurrentTimeLine.EventNodeList[i];
                    if (n.Time <= TimeLineTime)
                    {
                        n.Execute(CurrentTimeLine);
                        _currentTimeNodeIndex = i + 1;
                    }
                }
            }
            // A timeline without nodes, or with every node run, is cleared; otherwise time
            // advances only after the check, so a node runs on the update after its time is
            // reached.
            if (CurrentTimeLine.EventNodeList == null || _currentTimeNodeIndex >= CurrentTimeLine.EventNodeList.Count)
                SetCurrentTimeLine(null);
            else if (IsTriggerFree)
                TimeLineTime += elapsedTime;
        }
        #endregion
        #region Structure
        public GameObject SwitchToObject(string id, bool bAssumeChildren, Vector2 offset, SwitchObjectKillModeEnum killMode = SwitchObjectKillModeEnum.None)
        {
            // Returns null when no part data exists for the id.
            PartData data = GameCore.GetPartData(id, true);
            if (data != null)
                return SwitchToObject(data, bAssumeChildren, offset, killMode);
            return null;
        }
        public GameObject SwitchToObject(PartData partData, bool bAssumeChildren, Vector2 offset, SwitchObjectKillModeEnum killMode = SwitchObjectKillModeEnum.None)
        {
            // The new object is placed at the offset transformed by this object's world matrix and
            // takes its world scale, world rotation and z-order.
            Vector2 newPosition = Vector2.Transform(offset, WorldMatrix);
            var newObject = MyLayer.CreateObjectByPartData(partData, newPosition, WorldScale, WorldRotation, ZOrder, true);
            if (newObject != null)
            {
                // Children marked as shared move to the new object, which also takes over this
                // object's velocity.
                SwitchSharedChildren(newObject);
                newObject.SetVelocity(Velocity);
            }
            // The old object is killed or destroyed only after the replacement exists, and only
            // when the kill mode asks for it.
            if (killMode == SwitchObjectKillModeEnum.Kill)
                Kill();
            else if (killMode == SwitchObjectKillModeEnum.Destroy)
                Destroy();
            return newObject;
        }

        public void AddChildRelative(GameObject childObject, float offsetX = 0, float offsetY = 0, int zorder = 0)
        {
            // Null children and adding an object to itself are logged and refused.
            if (childObject == null)
            {
                GameCore.LogErr("Unable to add child to object {0} - Child is null", Id);
                return;
            }
            if (childObject == this)
            {
                GameCore.LogErr("Unable to add child as myself {0} at position {1} in layer {2}", Id, WorldPosition,
                    MyLayer?.Id);
                return;
            }
            // A child taken from another parent is removed from that parent's lists at once.
            if (childObject.ParentObject != null)
                childObject.ParentObject.RemoveChildImediately(childObject);
            childObject.SetLayer(MyLayer);
            // Converts the offset and the child's transform into this object's local space using
            // its local rotation and scale: with scale 2 and no rotation, offset (10,0) becomes
            // (5,0) and a child scale of 1 becomes 0.5.
            Vector2 offset = Vector2.Transform(new Vector2(offsetX, offsetY),
                Matrix.CreateRotationZ(-Rotation) * Matrix.CreateScale(1f / Scale.X, 1f / Scale.Y, 1f));
            childObject.SetPosition(offset);
            childObject.SetRotation(childObject.Rotation - Rotation);
            childObject.SetScale(childObject.Scale / Scale);
            childObject.ParentObject = this;
            childObject.ChildZOder = zorder;
            childObject.IsDetached = false;
            // The sign of zorder picks the list: zero or more goes to the front list, negative to
            // the back list.
            if (zorder >= 0)
            {
                if (ChildObjectListFront == null)
                    ChildObjectListFront = GameCore.Allocator.GetGameObjectList();
                ChildObjectListFront.Add(childObject);
            }
            else
            {
                if (ChildObjectListBack == null)
                    ChildObjectListBack = GameCore.Allocator.GetGameObjectList();
                ChildObjectListBack.Add(childObject);
            }
        }
        /// <summary>
        /// Unlike AddChildRelative, the child's local transform is kept as it is, so its world
        /// placement becomes relative to this object.
        /// </summary>
        public void AddChild(GameObject childObject, int zorder = 0)
        {
            if (childObject == null)
            {
                GameCore.LogErr("Unable to add child to object {0} - Child is null", Id);
                return;
            }
            if (childObject.ParentObject != null)
                childObject.ParentObject.RemoveChildImediately(childObject);
            childObject.SetLayer(MyLayer);
            childObject.ParentObject = this;
            childObject.ChildZOder = zorder;
            childObject.IsDetached = false;
            if (zorder >= 0)
            {
                if (ChildObjectListFront == null)
                    ChildObjectListFront = GameCore.Allocator.GetGameObjectList();
                ChildObjectListFront.Add(childObject);
            }
            else
            {
                if (ChildObjectListBack == null)
                    ChildObjectListBack = GameCore.Allocator.GetGameObjectList();
                ChildObjectListBack.Add(childObject);
            }
        }
        public List<GameObject> GetPartList()
        {
            // Depth-first list that starts with this object and visits front children before back
            // children; the list comes from the allocator.
            List<GameObject> list = GameCore.Allocator.GetGameObjectList();
            AddPartsToList(this, list);
            return list;
        }
        private static void AddPartsToList(GameObject go, List<GameObject> partList)
        {
            partList.Add(go);
            if (go.ChildObjectListFront != null)
                for (int i = go.ChildObjectListFront.Count, ind2 = 0; ind2 < i; ind2++)
                    AddPartsToList(go.ChildObjectListFront[ind2], partList);
            if (go.ChildObjectListBack != null)
                for (int i = go.ChildObjectListBack.Count, ind2 = 0; ind2 < i; ind2++)
                    AddPartsToList(go.ChildObjectListBack[ind2], partList);
        }
        /// <summary>
        /// Get direct child part by id. If id not found return null.
        /// </summary>
        /// <param name="childId"></param>
        /// <returns></returns>
        public GameObject GetChildByIdFlat(string childId)
        {
            // Searches direct children only, front list first, comparing ids without regard to
            // case.
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    if (ChildObjectListFront[ind].Id.Equals(childId, StringComparison.OrdinalIgnoreCase))
                        return ChildObjectListFront[ind];
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    if (ChildObjectListBack[ind].Id.Equals(childId, StringComparison.OrdinalIgnoreCase))
                        return ChildObjectListBack[ind];
            return null;
        }
        /// <summary>
        /// Get direct child part by PartData. If PartData not found return null.
        /// </summary>
        /// <param name="partData"></param>
        /// <returns></returns>
        public GameObject GetChildByPartDataFlat(PartData partData)
        {
            // Compares PartData by reference, so parts built from the same data instance match.
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    if (ChildObjectListFront[ind].PartData == partData)
                        return ChildObjectListFront[ind];
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    if (ChildObjectListBack[ind].PartData == partData)
                        return ChildObjectListBack[ind];
            return null;
        }
        /// <summary>
        /// Get child part with id in all hierarchy of his children. If id not found return null.
        /// </summary>
        /// <param name="childId"></param>
        /// <returns></returns>
        public GameObject GetChildByIdDeep(string childId)
        {
            // The search includes this object, and "root" matches the main part; children are
            // searched depth-first, front list before back list.
            if (Utils.Equals(Id, childId) || (IsMainPart && Utils.Equals(childId, "root")))
                return this;
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                {
                    GameObject part = ChildObjectListFront[ind].GetChildByIdDeep(childId);
                    if (part != null)
                        return part;
                }
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                {
                    GameObject part = ChildObjectListBack[ind].GetChildByIdDeep(childId);
                    if (part != null)
                        return part;
                }
            return null;
        }
        public void ChangeChildZOrder(GameObject childObject, int zorder)
        {
            // A negative zorder moves a child out of the front list into the back list, at index
            // 0; a non-negative one moves it the other way. When the sign keeps the child in its
            // list, nothing changes, not even ChildZOder.
            if (zorder < 0) // change to back list
            {
                if (ChildObjectListFront != null && ChildObjectListFront.Contains(childObject))
                {
                    ChildObjectListFront.Remove(childObject);
                    if (ChildObjectListBack == null)
                        ChildObjectListBack = GameCore.Allocator.GetGameObjectList();
                    ChildObjectListBack.Insert(0, childObject);
                    childObject.ChildZOder = zorder;
                }
            } // change to front list
            else if (ChildObjectListBack != null && ChildObjectListBack.Contains(childObject))
            {
                ChildObjectListBack.Remove(childObject);
                if (ChildObjectListFront == null)
                    ChildObjectListFront = GameCore.Allocator.GetGameObjectList();
                ChildObjectListFront.Insert(0, childObject);
                childObject.ChildZOder = zorder;
            }
        }
        public GameObject CreateChildByPartData(string partDataId, bool createPhysBody = true)
        {
            // Looks up the data by id; a missing id is passed on as null.
            return CreateChildByPartData(GameCore.GetPartData(partDataId, true), createPhysBody);
        }
        public GameObject CreateChildByPartData(PartData data, bool createPhysBody = true)
        {
            // The new part is created with this object as parent, so its layer and transform chain
            // are already set.
            GameObject newPart = CreateByPartDataSimple(data, createPhysBody, this, null);
            if (newPart != null)
            {
                // The list is chosen from the sign of the default state's z-order.
                if (data.DefaultPartState.ZOrder >= 0)
                {
                    if (ChildObjectListFront == null)
                        ChildObjectListFront = GameCore.Allocator.GetGameObjectList();
                    ChildObjectListFront.Add(newPart);
                }
                else
                {
                    if (ChildObjectListBack == null)
                        ChildObjectListBack = GameCore.Allocator.GetGameObjectList();
                    ChildObjectListBack.Add(newPart);
                }
                newPart.ChildZOder = data.DefaultPartState.ZOrder;
                // When this object does not destroy on kill, the child is set the same way, except
                // where its own data defines the flag.
                if (!_destroyOnKill)
                    newPart.SetDestroyOnKill(_destroyOnKill, true);
                // Undefined classes inherit the main part's physics and target classes.
                if (newPart.PhysClass == PhysClass.Undefined)
                    newPart.PhysClass = GetMainPart().PhysClass;
                if (newPart.TargetClass == TargetClass.Undefined)
                    newPart.TargetClass = GetMainPart().TargetClass;
                // A part marked as target part becomes the main part's aim point.
                if (newPart.PartData.IsTargetPart)
                    GetMainPart().TargetPart = newPart;
                newPart.SetEnvironment(Environment);
            }
            return newPart;
        }
        /// <summary>
        /// Deferred removal: the child stays in the list marked detached, and the parent's Update
        /// drops it on its next pass; its Spine connection is cut.
        /// </summary>
        public void RemoveChild(GameObject go)
        {
            go.ParentObject = null;
            if (ChildObjectListFront != null && ChildObjectListFront.Contains(go))
            {
                go.IsDetached = true;
            }
            if (ChildObjectListBack != null && ChildObjectListBack.Contains(go))
            {
                go.IsDetached = true;
            }
            go.SpineConnector = null;
        }
        /// <summary>
        /// Removes the child from both lists at once and cuts its parent link and Spine connection.
        /// </summary>
        public void RemoveChildImediately(GameObject go)
        {
            go.ParentObject = null;
            if (ChildObjectListFront != null && ChildObjectListFront.Contains(go))
            {
                ChildObjectListFront.Remove(go);
            }
            if (ChildObjectListBack != null && ChildObjectListBack.Contains(go))
            {
                ChildObjectListBack.Remove(go);
            }
            go.SpineConnector = null;
        }

        /// <summary>
        /// Destroys every descendant that uses go's PartData except go itself, searching the whole
        /// subtree.
        /// </summary>
        public void DestroySameChildren(GameObject go)
        {
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                {
                    GameObject o = ChildObjectListFront[ind];
                    if (o != go && o.PartData == go.PartData)
                        o.Destroy();
                    o.DestroySameChildren(go);
                }
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                {
                    GameObject o = ChildObjectListBack[ind];
                    if (o != go && o.PartData == go.PartData)
                        o.Destroy();
                    o.DestroySameChildren(go);
                }
        }
        /// <summary>
        /// Adds the object once; duplicates are ignored.
        /// </summary>
        public void AddLinkedObject(GameObject go)
        {
            if (LinkedObjectList == null)
                LinkedObjectList = GameCore.Allocator.GetGameObjectList();
            if (!LinkedObjectList.Contains(go))
                LinkedObjectList.Add(go);
        }
        /// <summary>
        /// Removes the first occurrence only.
        /// </summary>
        public void RemoveLinkedObject(GameObject go)
        {
            if (LinkedObjectList != null)
                for (int i = LinkedObjectList.Count, ind = 0; ind < i; ind++)
                    if (LinkedObjectList[ind] == go)
                    {
                        LinkedObjectList.RemoveAt(ind);
                        return;
                    }
        }
        public SpineConnector ConnectObjectToSpineSlot(GameObject go, string slotName)
        {
            // Without a Spine renderer nothing is connected and null is returned.
            if (SpineRenderer == null)
            {
                GameCore.LogErr("Unable to connect object '{2}' to spine slot '{0}' - Spine renderer not created for object '{1}'.",
                    slotName, Id, go.Id);
                return null;
            }
            go.SpineConnector = new SyreVel.Spine.SpineConnector(go, this);
            // The connector stays assigned even when the slot is not found; the miss is only
            // logged.
            if (go.SpineConnector.ConnectToSlot(slotName) < 0)
                GameCore.LogErr("Spine slot '{0}' not found in object '{1}'", slotName, Id);
            return go.SpineConnector;
        }
        public SpineConnector ConnectObjectToSpineBone(GameObject go, string boneName)
        {
            // The connector stays assigned even when the bone is not found; the miss is only
            // logged.
            go.SpineConnector = new SyreVel.Spine.SpineConnector(go, this);
            if (go.SpineConnector.ConnectToBone(boneName) == null)
                GameCore.LogErr("Spine bone '{0}' not found in object '{1}'", boneName, Id);
            return go.SpineConnector;
        }
        public void DefaultSprite(string atlasId, int frame = 0)
        {
            CreateSpriteRenderer(atlasId);
            // Sets the frame through the sprite renderer just created; nothing happens when the
            // atlas is missing.
            Frame = frame;
        }
        public void DestroySpineRenderer()
        {
            // Drops the renderer and the Spine connections of this object and its direct children.
            SpineRenderer = null;
            SpineConnector = null;
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    ChildObjectListFront[ind].SpineConnector = null;
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    ChildObjectListBack[ind].SpineConnector = null;
        }
        public void DestroySpriteRenderer()
        {
            // Returns the renderer to the allocator before dropping the reference.
            GameCore.Allocator.DeleteSpriteRenderer(SpriteRenderer);
            SpriteRenderer = null;
        }
        public void AddAvailableEventType(GameObject go, string name, BehaviorEventTypeEnum type)
        {
            // Writes to this object's PartData, so the registered type is shared by every object
            // built from the same data.
            if (PartData.AvailableEventTypes == null)
                PartData.AvailableEventTypes = new Dictionary<string, BehaviorEventType>();
            string n;
            // Events of child parts are keyed "childId/name", those of the main part by name
            // alone.
            if (go.IsMainPart)
                n = name;
            else
                n = string.Format("{0}/{1}", go.Id, name);
            if (!PartData.AvailableEventTypes.ContainsKey(n))
                PartData.AvailableEventTypes.Add(n, new BehaviorEventType(n, type));
        }
        #endregion

        #region Transformation

        /// <summary>
        /// Applies position, rotation and scale in that order; each setter also syncs the body.
        /// </summary>
        public void SetPhysicsTransformation(Transformation transformation)
        {
            SetPosition(transformation.Position);
            SetRotation(transformation.Rotation);
            SetScale(transformation.Scale);
        }

        public void SetPhysicsTransformationInt(Transformation transformation)
        {
            // Position is truncated toward zero to whole units: (10.7, -3.2) becomes (10, -3).
            SetPosition(new Vector2((int)transformation.Position.X, (int)transformation.Position.Y));
            SetRotation(transformation.Rotation);
            SetScale(transformation.Scale);
        }
        public override Transformation GetComplexWorldTransformation()
        {
            // Spine-connected parts compose their transform from the bone, the root object's world
            // transform and their own values; the result is cached until it is cleared, except
            // before Init, when it is rebuilt on every call.
            if (SpineConnector != null && SpineConnector.RootObject != this && !float.IsNaN(WorldMatrix.Left.X))
            {
                if (_precalculatedWorldTransformation == null || !IsInitDone)
                {
                    _precalculatedWorldTransformation = GameCore.Allocator.GetTransformation();
                    Transformation connectorTr = SpineConnector.WorldTransformation;
                    Matrix myMat = WorldMatrix;
                    Transformation parentTr = ParentTransformation.WorldTransformation;

                    // Fixed-rotation parts keep their local rotation; otherwise the connector's
                    // rotation is added.
                    if (IsRotationFixed)
                        _precalculatedWorldTransformation.Rotation = Rotation;
                    else
                    {
                        _precalculatedWorldTransformation.Rotation = Rotation + connectorTr.Rotation;
                        // Each negative root scale axis mirrors the angle as 2π minus it: 0.5 rad
                        // becomes about 5.78 rad, and with both axes negative the two mirrors
                        // cancel.
                        if (SpineConnector.RootObject.WorldScale.X < 0)
                            _precalculatedWorldTransformation.Rotation = MathHelper.TwoPi - _precalculatedWorldTransformation.Rotation;
                        if (SpineConnector.RootObject.WorldScale.Y < 0)
                            _precalculatedWorldTransformation.Rotation = MathHelper.TwoPi - _precalculatedWorldTransformation.Rotation;
                        _precalculatedWorldTransformation.Rotation += SpineConnector.RootObject.WorldRotation;
                    }
                    // Position comes from the translation of WorldMatrix, which already includes
                    // the bone and root transforms.
                    _precalculatedWorldTransformation.Position.X = myMat.Translation.X;
                    _precalculatedWorldTransformation.Position.Y = myMat.Translation.Y;
                    _precalculatedWorldTransformation.Scale = Scale * connectorTr.Scale * SpineConnector.RootObject.WorldScale;
                    // The connector's transformation belongs to the allocator and is returned
                    // after use.
                    GameCore.Allocator.DeleteTransformation(connectorTr);
                }
                return _precalculatedWorldTransformation;
            }
            return base.GetComplexWorldTransformation();
        }
        public override void SetTransformation(Transformation transformation)
        {
            // Applies position, scale and rotation in that order.
            SetPosition(transformation.Position);
            SetScale(transformation.Scale);
            SetRotation(transformation.Rotation);
        }
        public override Matrix WorldMatrix
        {
            get
            {
                // Spine-connected parts multiply local, bone and root matrices instead of using
                // the parent chain.
                if (SpineConnector != null && SpineConnector.RootObject != this)
                    return GetLocalMatrix() * SpineConnector.WorldMatrix * SpineConnector.RootObject.WorldMatrix;
                return base.WorldMatrix;
            }
        }
        #endregion

        #region Sounds
        private void PlayStateSound()
        {
            // Plays only for active objects whose state defines sounds, and in the editor only
            // when the data allows it.
            if (CurrentState.UseSound && !Utils.IsNullOrEmpty(CurrentState.SoundIdArray) && IsActivated)
                if (PartData.PlaySoundInEditor || !GameCore.IsEditorEnabled)
                {
                    // Stops the looped and tracked sounds of the previous state first.
                    StopSound(false);
                    string id = Utils.GetRandomItem(CurrentState.SoundIdArray, "");
                    // Sound update mode 9 plays through GameCore at full volume with zero pan and
                    // is not tracked by this object.
                    if (PartData.SoundUpdateMode == 9)
                    {
                        GameCore.PlaySound(id, 100f, 0, CurrentState.IsSoundLooped);
                    }
                    else
                    {
                        PlaySound(id, 100, CurrentState.IsSoundLooped);
                    }
                }
        }
        private List<ISound2D> _soundList;
        public ISound2D PlaySound(string id, int volume = 100, bool looped = false)
        {
            // Returns null in the shop menu, for an empty id and for "none".
            if (GameCore.IsShopMenuEnabled || string.IsNullOrEmpty(id))
                return null;
            if (Utils.Equals(id, "none"))
                return null;
            // Volume and pan follow the object's position on screen; with volume 100 and a
            // positional factor of 0.5 the sound starts at 50.
            float volPerc = SoundUtils.GetVolumePercentageByVirtualScreePosition(VirtualScreenPosition);
            float pan = SoundUtils.GetPaningByVirtualScreePosition(VirtualScreenPosition);
            ISound2D sound = GameCore.PlaySound(id, volume * volPerc, pan, looped);
            if (sound != null)
            {
                // The unscaled volume is kept so UpdateSound can rescale it as the object moves.
                sound.StartVolume = volume;
                // Looped sounds and sounds of objects with a non-zero update mode are tracked in
                // the list.
                if (sound.IsLooped || PartData?.SoundUpdateMode != 0)
                {
                    if (_soundList == null)
                        _soundList = new List<ISound2D>();
                    _soundList.Add(sound);
                }
            }
            return sound;
        }
        public void UpdateSound()
        {
            // Runs only when Update has seen a list; finished sounds are removed walking backwards
            // so indexes stay valid.
            for (int i = _soundList.Count - 1; i >= 0; i--)
            {
                ISound2D sound = _soundList[i];
                if (sound != null)
                {
                    if (sound.IsFinished)
                        _soundList.RemoveAt(i);
                    else
                    {
                        sound.SetPan(SoundUtils.GetPaningByVirtualScreePosition(VirtualScreenPosition));
                        // Update mode 2 keeps the start volume and only follows pan; other modes
                        // rescale volume by position.
                        if (PartData?.SoundUpdateMode != 2)
                            sound.SetVolume(sound.StartVolume *
                                SoundUtils.GetVolumePercentageByVirtualScreePosition(VirtualScreenPosition));
                        else
                            sound.SetVolume(sound.StartVolume);
                    }
                }
            }
        }
        public void StopSound(bool bLoopedOnly)
        {
            if (_soundList != null)
            {
                // With bLoopedOnly set, looped sounds stop, as do all tracked sounds when there is
                // no data or the update mode is non-zero.
                foreach (ISound2D s in _soundList)
                    if (s != null)
                        if (!bLoopedOnly || s.IsLooped || PartData == null || PartData.SoundUpdateMode
                                != 0)
                            s.Stop();
                // The list is dropped in any case, so sounds that were not stopped keep playing
                // but are no longer tracked.
                _soundList = null;
            }
        }
        #endregion
        #region Graphics

        public bool CreatePolygonRenderer(PolygonData data)
        {
            try
            {
                PolygonRenderer = GameCore.Allocator.GetPolygonRenderer(data, this);
                // Uses the data's vertices or, when there are none, its default vertices.
                PolygonRenderer.SetVertices(data.VertextArray ?? data.GetDefaultVertices());
            }
            catch (Exception e)
            {
                GameCore.LogErr(string.Format("Unable to create PolygonRenderer for object [{0}]: {1}", Id, e));
                return false;
            }
            return true;
        }

        public SpineRenderer CreateSpineRenderer(SpineData skeleton)
        {
            try
            {
                // On failure the error is logged and the previous SpineRenderer value is returned
                // unchanged.
                SpineRenderer = new SpineRenderer(this, skeleton);
            }
            catch (Exception e)
            {
                GameCore.LogErr(string.Format("Unable to create SpineRenderer for object [{0}]: {1}", Id, e));
            }
            return SpineRenderer;
        }
        public SpineRenderer CreateSpineRenderer(string skeletonId)
        {
            SpineData skeleton = GameCore.GetSpineData(skeletonId);
            // A missing skeleton is logged and returns null without touching the current renderer.
            if (skeleton == null)
            {
                GameCore.LogErr("Unable to find Spine skeleton '{0}' for SpriteRenderer in object '{1}'.", skeletonId, Id);
                return null;
            }
            return CreateSpineRenderer(skeleton);
        }

        internal SyreVel.Spine.SpineRenderer GetCurrentSpineRenderer()
        {
            // Resolves the renderer that drives this part: its own, then its connector's, then the
            // nearest ancestor's.
            if (SpineRenderer != null)
                return SpineRenderer;
            if (SpineConnector != null)
                return SpineConnector.SpineRenderer;
            if (ParentObject != null)
                return ParentObject.GetCurrentSpineRenderer();
            return null;
        }
        internal GameObject GetParentSpineRendererPart()
        {
            // Finds the nearest part, this one included, that owns a Spine renderer; connectors
            // are ignored.
            if (SpineRenderer != null)
                return this;
            if (ParentObject != null)
                return ParentObject.GetParentSpineRendererPart();
            return null;
        }
        public void LockSpineAnim(bool isLocked)
        {
            SpineRenderer rend = GetCurrentSpineRenderer();
            if (rend != null)
                rend.IsAnimLocked = isLocked;
        }
        public void ResetSpineAnim()
        {
            SpineRenderer rend = GetCurrentSpineRenderer();
            if (rend != null)
                rend.ResetTracks();
        }
        public void ResetSpineTrack(int trackNumber)
        {
            SpineRenderer rend = GetCurrentSpineRenderer();
            if (rend != null)
                rend.ResetAnimation(trackNumber);
        }
        public bool SetSpineAnimation(int track, string animName, bool bLooped)
        {
            SpineRenderer rend = GetCurrentSpineRenderer();
            if (rend != null)
            {
                // A null name resets the track and returns false; an unknown animation name also
                // returns false.
                if (animName == null)
                    rend.ResetAnimation(track);
                else
                {
                    global::Spine.Animation anim = rend.FindAnimation(animName);
                    if (anim != null)
                    {
                        rend.SetAnimation(track, anim, bLooped);
                        return true;
                    }
                }
            }
            return false;
        }
        public void CreateAnimator(string atlasFramesId, float duration, bool isLooped)
        {
            // Needs a sprite renderer whose atlas has animation frames; otherwise the id is
            // cleared and the error logged.
            if (SpriteRenderer != null && SpriteRenderer.Atlas.AnimFrames != null)
            {
                int[] animArr = null;
                SpriteRenderer.Atlas.AnimFrames.TryGetValue(atlasFramesId, out animArr);
                if (animArr != null)
                    SpriteRenderer.CreateAnimator(animArr, duration, isLooped);
                // The id is stored even when the atlas has no frames under it, in which case no
                // animator is created.
                CurrAtlasAnimId = atlasFramesId;
            }
            else
            {
                GameCore.LogErr("Unable to create atlas animator '{0}' for object id '{1}'.", atlasFramesId, Id);
                CurrAtlasAnimId = null;
            }
        }
        public SpriteRenderer CreateSpriteRenderer(SpriteAtlas atlas, string skinSuffix = null)
        {
            // The renderer comes from the allocator and replaces the reference without deleting a
            // previous one.
            SpriteRenderer = GameCore.Allocator.GetSpriteRenderer(atlas, skinSuffix);
            return SpriteRenderer;
        }
        public SpriteRenderer CreateSpriteRenderer(string atlasId, string skinSuffix = null)
        {
            // A missing atlas is logged and returns null without touching the current renderer.
            SpriteAtlas atlas = GameCore.GetSpriteAtlas(atlasId, false);
            if (atlas == null)
            {
                GameCore.LogErr("Unable to find SpriteAtlas '{0}' for SpriteRenderer in object '{1}'.",
                    atlasId, Id);
                return null;
            }
            return CreateSpriteRenderer(atlas, skinSuffix);
        }
        public Microsoft.Xna.Framework.Graphics.Texture2D GetTexture()
        {
            // Null when no sprite renderer exists; SetTexture does nothing then.
            if (SpriteRenderer != null)
                return SpriteRenderer.Texture;
            return null;
        }
        public void SetTexture(Microsoft.Xna.Framework.Graphics.Texture2D texture)
        {
            if (SpriteRenderer != null)
                SpriteRenderer.Texture = texture;
        }
        public void AddParticle(Particle particle, bool bAddToBack, SortModeEnum sortMode)
        {
            if (bAddToBack)
            {
                if (ParticleListBack == null)
                    ParticleListBack = GameCore.Allocator.GetParticleList();
                // AsFirst inserts at index 0 so the particle is drawn first in its list; Random
                // does so when Utils.GetRandom(1) returns 1, otherwise the particle is appended.
                if (sortMode == SortModeEnum.AsFirst || (sortMode == SortModeEnum.Random && Utils.GetRandom(1) == 1))
                    ParticleListBack.Insert(0, particle);
                else
                    ParticleListBack.Add(particle);
            }
            else
            {
                if (ParticleListFront == null)
                    ParticleListFront = GameCore.Allocator.GetParticleList();
                if (sortMode == SortModeEnum.AsFirst || (sortMode == SortModeEnum.Random && Utils.GetRandom(1) == 1))
                    ParticleListFront.Insert(0, particle);
                else
                    ParticleListFront.Add(particle);
            }
        }
        private List<StripLine> _stripLineListBack;
        private List<StripLine> _stripLineListFront;
        public void AddStripLine(StripLine sl, ParticleSpace space)
        {
            // World-space and main-part-back strip lines are drawn behind the object; every other
            // space goes in front.
            if (space == ParticleSpace.World || space == ParticleSpace.MainPartBack)
            {
                if (_stripLineListBack == null)
                    _stripLineListBack = GameCore.Allocator.GetStripLineList();
                _stripLineListBack.Add(sl);
            }
            else
            {
                if (_stripLineListFront == null)
                    _stripLineListFront = GameCore.Allocator.GetStripLineList();
                _stripLineListFront.Add(sl);
            }
        }
        public ParticleEmitter CreateEmitter(string dataId)
        {
            // A missing data id is logged before the emitter is created.
            ParticleEmitterData data = GameCore.GetParticleEmitterData(dataId, true);
            if (data == null)
                GameCore.LogErr(string.Format("Unable to find EmitterData '{0}' for emitter in object '{1}'.", dataId, Id));
            var res = CreateEmitter(data);
            // A space defined in data overrides the emitter's default space.
            if (res != null && PartData.EmitterParticleSpace != ParticleSpace.Undefined)
                res.Space = PartData.EmitterParticleSpace;
            return res;
        }
        public ParticleEmitter CreateEmitter(ParticleEmitterData emitterData)
        {
            // Replaces any current emitter reference without destroying the old one.
            Emitter = new ParticleEmitter(this, emitterData);
            return Emitter;
        }
        #endregion

        #region Physics

        // LocalCenter must be same as in editor
        public RigidBody CreateRigidBody()
        {
            // Creates a bare sleeping body at the world position with local scale and rotation;
            // callers add the fixtures.
            Transformation t = WorldTransformation;
            RigidBody = new RigidBody(t.Position, this);
            RigidBody.ChangeScale(Scale);
            RigidBody.Rotation = Rotation;
            RigidBody.Sleep();
            return RigidBody;
        }
        public void CreateRigidBodyByData()
        {
            // Any existing body is destroyed first, and the init flag is set even when no body is
            // built, so Activate does not retry.
            DestroyRigidBody();
            _isPhysBodyInitDone = true;
            // CurrentState must already be applied, since its PhysEnabled flag is read here; the
            // layer must use physics as well.
            if (CreatePhysBody && CurrentState.PhysEnabled && PartData != null
                && MyLayer != null && MyLayer.UsePhysics && PartData.UsePhysData)
            {
                if (RigidBody == null)
                {
                    Transformation t = WorldTransformation;
                    RigidBody = new RigidBody(t.Position, this);
                }
                // Physics type 1 makes the body dynamic.
                if (PartData.PhysType == 1)
                    RigidBody.BodyType = FarseerPhysics.Dynamics.BodyType.Dynamic;
                RigidBody.Mass = PartData.PhysMass;
                RigidBody.Friction = PartData.PhysFriction;
                RigidBody.Restitution = PartData.PhysRestitution;
                RigidBody.LinearDamping = PartData.PhysLinearDamping;
                RigidBody.AngularDamping = PartData.PhysAngularDamping;
                RigidBody.FixedRotation = PartData.PhysFixedRotation;
                RigidBody.IsSensor = PartData.PhysIsSensor;
                RigidBody.IsBullet = PartData.IsBullet;
                RigidBody.SleepingAllowed = PartData.PhysSleepingAllowed;
                // A negative setting enables collision callbacks exactly when behavior scripts
                // exist; otherwise any non-zero value enables them.
                if (PartData.PhysOnCollisionEnabled < 0)
                    RigidBody.OnCollisionEnabled = _behaviorList != null;
                else
                    RigidBody.OnCollisionEnabled = PartData.PhysOnCollisionEnabled != 0;
                // A gravity scale of zero turns gravity off instead of being stored as a scale.
                if (PartData.PhysGravityScale == 0f)
                    RigidBody.IgnoreGravity = true;
                else
                    RigidBody.GravityScale = PartData.PhysGravityScale;
                // Rectangle shapes pass their Z, W, X and Y components in that order; circles pass
                // Z, X and Y.
                if (PartData.PhysRectangleList != null)
                    foreach (Vector4 v in PartData.PhysRectangleList)
                        RigidBody.AddRectangle(v.Z, v.W, v.X, v.Y);
                if (PartData.PhysCircleList != null)
                    foreach (Vector3 v in PartData.PhysCircleList)
                        RigidBody.AddCircle(v.Z, v.X, v.Y);
                if (PartData.PhysPolygonList != null)
                    foreach (float[] arr in PartData.PhysPolygonList)
                        RigidBody.AddPolygon(arr, Matrix.Identity);
                // Local center comes from data so the body pivots where it was placed in the
                // editor.
                RigidBody.LocalCenter = PartData.PhysLocalCenter;
                // Fixed-scale bodies ignore the object's scale.
                if (!PartData.PhysFixedScale)
                    RigidBody.ChangeScale(Scale);
                RigidBody.Rotation = Rotation;
                if (RigidBody.PhysBody != null)
                {
                    // Bodies that may sleep start asleep; the physics class is set once the body
                    // exists.
                    if (RigidBody.SleepingAllowed)
                        RigidBody.Sleep();
                    RigidBody.SetPhysClass(PhysClass);
                }
            }
        }
        private bool _isPhysBodyInitDone = false;
        #endregion

        #region Path
        /// <summary>Creates new path for object by children changing</summary>
        public BezierPath CreatePath()
        {
            // The new path starts with one point at the current local position.
            MyPath = new BezierPath(Id + " path", this);
            MyPath.AddPoint(Position);
            return MyPath;
        }
        /// <summary>
        /// Additional event.
        /// </summary>
        /// <param name="path"></param>
        public void ChangePath(BezierPath path)
        {
            MyPath = path;
            // Restarts path events from the first node before raising OnPathChanged.
            _currentPathEventNodeIndex = 0;
            if (OnPathChanged != null)
                OnPathChanged();
        }
        #endregion

        #region Behaviors
        /// <summary>
        /// Behavior scripts in execution order; Init removes the ones that finish.
        /// </summary>
        private List<BehaviorScript> _behaviorList;
        /// <summary>
        /// Attach behavior to game object.
        /// </summary>
        /// <param name="data">Parameters</param>
        /// <returns></returns>
        public BehaviorScript AddBehaviorScript(BehaviorData data, bool bAsFirst = false)
        {
            // Returns null when the script cannot be created from the data, and nothing is added
            // then.
            BehaviorScript behavior = BehaviorScript.CreateFromBehaviorData(this, data);
            if (behavior != null)
            {
                if (_behaviorList == null)
                    _behaviorList = new List<BehaviorScript>();
                if (bAsFirst)
                    _behaviorList.Insert(0, behavior);
                else
                    _behaviorList.Add(behavior);
            }
            return behavior;
        }
        #endregion

        #region Motion

        public float VelocityX
        {
            get { return Velocity.X; }
            // Sets one component and keeps the other from the current Velocity.
            set { SetVelocity(value, Velocity.Y); }
        }
        public float VelocityY
        {
            get { return Velocity.Y; }
            set { SetVelocity(Velocity.X, value); }
        }
        public Vector2 Velocity
        {
            get
            {
                // Main parts pick velocity by priority: path, then dynamic body, then Motion, then
                // the stored value; children report the main part's velocity.
                if (IsMainPart)
                {
                    if (MyPath != null)
                    {
                        // Screen-relative paths add the layer's scroll speed; while paused they
                        // report the scroll speed alone.
                        if (HasScreenRelativePath)
                        {
                            if (IsPathPaused)
                                return MyLayer.ScrollSpeed;
                            return Utils.GetVelocityVector2(PathSpeed, MyPath.GetDirection(PathTime)) + MyLayer.ScrollSpeed;
                        }
                        else
                        {
                            if (IsPathPaused)
                                return Vector2.Zero;
                            return Utils.GetVelocityVector2(PathSpeed, MyPath.GetDirection(PathTime));
                        }
                    }
                    // Body velocity is converted from simulation to display units.
                    if (RigidBody != null && !RigidBody.IsStatic)
                        return FarseerPhysics.ConvertUnits.ToDisplayUnits(RigidBody.Velocity);
                    if (IsMovable)
                        return Motion.Velocity;
                }
                else
                    return GetMainPart().Velocity;
                return _velocity;
            }
        }
        /// <summary>Velocity vector without level scroll speed</summary>
        public Vector2 VelocityNoScroll
        {
            get
            {
                // Same priority as Velocity, but the path value ignores pausing and scroll speed.
                if (IsMainPart)
                {
                    if (MyPath != null)
                    {
                        return Utils.GetVelocityVector2(PathSpeed, MyPath.GetDirection(PathTime));
                    }
                    if (RigidBody != null && !RigidBody.IsStatic)
                        return FarseerPhysics.ConvertUnits.ToDisplayUnits(RigidBody.Velocity);
                    if (IsMovable)
                        return Motion.Velocity;
                }
                else
                    return GetMainPart().VelocityNoScroll;
                return _velocity;
            }
        }
        public void ApplyForce(Vector2 force)
        {
            // Does nothing without a body.
            if (RigidBody != null)
                RigidBody.ApplyForce(force);
        }

        /// <summary>
        /// Apply force given by its coordinates.
        /// </summary>
        /// <param name="x">x coordinate of target force direction</param>
        /// <param name="y">y coordinate of target force direction</param>
        public void ApplyForce(float x, float y)
        {
            ApplyForce(new Vector2(x, y));
        }
        public void ApplyLinearImpulse(float x, float y)
        {
            if (RigidBody != null)
                RigidBody.ApplyLinearImpulse(x, y);
        }
        public void ApplyLinearImpulse(Vector2 impulse)
        {
            if (RigidBody != null)
                RigidBody.ApplyLinearImpulse(impulse);
        }
        public void ApplyAngularImpulse(float impulse)
        {
            if (RigidBody != null)
                RigidBody.ApplyAngularImpulse(impulse);
        }

        /// <summary>
        /// Acceleration will be applyed several next updates.
        /// </summary>
        /// <param name="acceleration"></param>
        public void SetAcceleration(Vector2 acceleration)
        {
            // Does nothing unless the object is movable.
            if (IsMovable)
                Motion.Acceleration = acceleration;
        }
        public void SetAlphaPercent(float alphaPercent)
        {
            // Maps 0..1 to a byte alpha: 0.5 gives 127.
            Alpha = (byte)(alphaPercent * 255);
        }
        public void SetFadeAlpha(float alphaFactor, bool bAffectChildren)
        {
            // Alpha is relative to the current state's color, so CurrentState must be set; with
            // state alpha 200 and factor 0.5 the alpha becomes 100.
            Alpha = (byte)(CurrentState.Color.A * alphaFactor);
            if (bAffectChildren)
            {
                if (ChildObjectListFront != null)
                    for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                        ChildObjectListFront[ind].SetFadeAlpha(alphaFactor, true);
                if (ChildObjectListBack != null)
                    for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                        ChildObjectListBack[ind].SetFadeAlpha(alphaFactor, true);
            }
        }
        public float RotationSpeed
        {
            get
            {
                // A body takes precedence over Motion when reading and writing rotation speed;
                // without either it reads 0.
                if (RigidBody != null)
                    return RigidBody.RotationSpeed;
                if (IsMovable)
                    return Motion.RotationSpeed;
                return 0;
            }
            set
            {
                if (RigidBody != null)
                    RigidBody.RotationSpeed = value;
                else if (IsMovable)
                    Motion.RotationSpeed = value;
            }
        }
        public void SetRotationSpeedInDeg(float speed)
        {
            // Converts degrees per second to radians before assigning.
            RotationSpeed = Utils.DegToRad(speed);
        }
        public void SetVelocity(float x, float y)
        {
            SetVelocity(new Vector2(x, y));
        }
        public void SetVelocity(Vector2 velocity)
        {
            // A NaN X component resets the whole velocity to zero.
            if (float.IsNaN(velocity.X))
                velocity = Vector2.Zero;
            // Dynamic bodies receive the velocity in simulation units; otherwise Motion takes it;
            // the value is also stored as the fallback.
            if (RigidBody != null && !RigidBody.IsStatic)
                RigidBody.Velocity = FarseerPhysics.ConvertUnits.ToSimUnits(velocity);
            else if (IsMovable)
                Motion.Velocity = velocity;
            _velocity = velocity;
        }
        /// <summary>
        /// Velocity with given speed and rotation.
        /// </summary>
        /// <param name="speed"></param>
        /// <param name="rotation"></param>
        /// <param name="forceVelocity">Addtional velocity vector</param>
        public void SetRotationVelocity(float speed, float rotation, Vector2 forceVelocity)
        {
            // Builds a velocity of the given speed along the rotation and adds the extra vector.
            SetVelocity(Utils.GetVelocityVector2(speed, rotation) + forceVelocity);
        }
        /// <summary>
        /// Same as above without forceVelocity vector.
        /// </summary>
        /// <param name="velocity"></param>
        /// <param name="rotation"></param>
        public void SetRotationVelocity(float velocity, float rotation)
        {
            SetRotationVelocity(velocity, rotation, Vector2.Zero);
        }
        public float GetPathRotation()
        {
            // Direction of the path at the current PathTime, or 0 without a path.
            if (MyPath != null)
                return MyPath.GetDirection(PathTime);
            return 0;
        }
        /// <summary>
        /// Returns behavior attached to object in the time in future after current PathTime.
        /// </summary>
        /// <param name="time">Current path time.</param>
        /// <param name="eventName">Name of action.</param>
        /// <returns></returns>
        public BehaviorEvent GetNextPathEvent(float time, string eventName)
        {
            // Searches the main part's path for nodes strictly after the given time that hold
            // events, and returns the first event for this object with the given name.
            GameObject main = GetMainPart();
            if (main.MyPath != null)
            {
                List<BehaviorEventNode> nodeList = main.MyPath.EventNodeList.FindAll(o => o.Time > time && o.EventList.Count > 0);
                foreach (BehaviorEventNode n in nodeList)
                {
                    BehaviorEvent ev = n.EventList.Find(o => o.MyObject == this && Utils.Equals(o.Name, eventName));
                    if (ev != null) // target time is new and next event found
                        return ev;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns behavior attached to object in the exact input time in path behavior list.
        /// </summary>
        /// <param name="time">Target path time.</param>
        /// <param name="eventName">Name of action.</param>
        /// <returns></returns>
        public BehaviorEvent GetPathEventForTime(float time, string eventName)
        {
            GameObject main = GetMainPart();
            if (main.MyPath != null)
            {
                // Path times are compared for exact float equality.
                List<BehaviorEventNode> nodeList = main.MyPath.EventNodeList.FindAll(o => o.Time == time && o.EventList.Count > 0);
                foreach (BehaviorEventNode n in nodeList)
                {
                    BehaviorEvent ev = n.EventList.Find(o => o.MyObject == this && Utils.Equals(o.Name, eventName));
                    if (ev != null)
                        return ev;
                }
            }
            return null;
        }
        #endregion

        #region Set position parameters

        private void UpdateMotion(float elapsedTime)
        {
            // Motion updates its own velocity first; its velocity and rotation speed are then
            // integrated into the local transform.
            Motion.Update(elapsedTime);
            // Child motion is divided by the parent's world scale so it moves in world units:
            // parent scale 2, velocity (10,0) and one second move the child 5 local units, which
            // is 10 in the world.
            if (ParentObject != null) // Transformation must stay intact for children
                Position += Motion.Velocity * elapsedTime / ParentObject.WorldScale;
            else
                Position += Motion.Velocity * elapsedTime;
            Rotation += Motion.RotationSpeed * elapsedTime;
        }

        public void SetScale(Vector2 scale)
        {
            // Scale is clamped to ±100 per axis and zero axes become 0.001, so the transform stays
            // invertible.
            scale = Utils.Clamp(scale, new Vector2(-100f, -100f), new Vector2(100f, 100f));
            if (scale.X == 0f)
                scale.X = 0.001f;
            if (scale.Y == 0f)
                scale.Y = 0.001f;
            // An unchanged scale returns early without touching the body or bounds.
            if (Scale == scale)
                return;
            Scale = scale;
            // Bodies take relative scale changes, so the new world scale is divided by the body's
            // current one: body scale 1 and new world scale 2 give ChangeScale(2).
            if (RigidBody != null && !PartData.PhysFixedScale)
            {
                if (ParentObject != null)
                    scale *= ParentObject.WorldTransformation.Scale;
                Vector2 res = scale / RigidBody.Scale;
                RigidBody.ChangeScale(res);
            }
            // Bounds are refreshed only after Init.
            if (IsInitDone)
                UpdateVisibilityRect();
        }
        public void SetScale(float x, float y)
        {
            SetScale(new Vector2(x, y));
        }
        public void SetScale(float scale)
        {
            SetScale(new Vector2(scale, scale));
        }
        public void SetRotation(float rotation)
        {
            // The body receives the world rotation, which adds the parent's world rotation to the
            // local one.
            Rotation = rotation;
            if (RigidBody != null)
            {
                if (ParentObject != null)
                    rotation += ParentObject.WorldTransformation.Rotation;
                RigidBody.WorldRotation = rotation;
            }
            if (IsInitDone)
                UpdateVisibilityRect();
        }
        public void SetPosition(float x, float y)
        {
            SetPosition(new Vector2(x, y));
        }
        public void SetPosition(Vector2 pos)
        {
            Position = pos;
            // Moves the body to the new world transform as well.
            UpdateRigidBodyTransformation();
        }
        public void SetScreenPosition(Vector2 pos)
        {
            // Converts a screen position into the current layer's coordinates before placing the
            // object.
            Vector2 posInLayer = MyLayer.MyLevel.Camera.ScreenPosToCurrentLayer(pos);
            SetPosition(posInLayer);
        }
        private void UpdateRigidBodyTransformation()
        {
            if (RigidBody != null)
            {
                Transformation t = WorldTransformation;
                // Body position and rotation follow the world transform; scale follows by ratio
                // unless the data fixes it.
                RigidBody.SetWorldTransform(t.Position, t.Rotation);
                if (!PartData.PhysFixedScale)
                {
                    Vector2 res = t.Scale / RigidBody.Scale;
                    RigidBody.ChangeScale(res);
                }
            }
        }
        #endregion

        #region Destroying
        public void SetDestroyOnKill(bool value, bool bOnlyUndefined)
        {
            // With bOnlyUndefined set, parts whose data defines destroy-on-kill keep their own
            // value; the subtree is visited either way.
            if (!bOnlyUndefined || !PartData.IsDestroyOnKillDefined)
                _destroyOnKill = value;
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    ChildObjectListFront[ind].SetDestroyOnKill(value, bOnlyUndefined);
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    ChildObjectListBack[ind].SetDestroyOnKill(value, bOnlyUndefined);
        }
        #endregion

        #region Heroes
        public GameObject FindNearestTarget(TargetClass targetClasses, float maxDistance = 2000,
            float minDistace = 0, List<GameObject> ignoreList = null, bool bOnlyHittable = false)
        {
            GameObject res = null;
            // Candidates come from the level's visible objects in range; the list belongs to the
            // allocator and is returned before exiting.
            List<GameObject> targetList = MyLevel.GetVisibleObjectsInRangeInAllPhysLayers(WorldPosition, targetClasses,
                maxDistance, ignoreList, bOnlyHittable);
            // Distances are compared squared: a maximum of 2000 becomes 4,000,000.
            float maxDist = maxDistance * maxDistance;
            float minDist = minDistace * minDistace;
            foreach (GameObject o in targetList)
                if (o != this)
                {
                    GameObject o2;
                    // A candidate's live target part stands in for it, so the returned object may
                    // be that part rather than the object itself.
                    if (o.TargetPart != null && !o.TargetPart.IsDestroyed && !o.TargetPart.IsKilled)
                        o2 = o.TargetPart;
                    else
                        o2 = o;
                    float f = Vector2.DistanceSquared(WorldPosition, o2.GetTargetWorldPosition());
                    // Accepts distances from the minimum up to just below the current best, so the
                    // best shrinks as closer targets appear.
                    if (f < maxDist && f >= minDist)
                    {
                        maxDist = f;
                        res = o2;
                    }
                }
            GameCore.Allocator.DeleteAliasingGameObjectList(targetList);
            return res;
        }
        public List<GameObject> FindAllTargets(TargetClass targetClasses, float maxDistance,
            List<GameObject> ignoreList = null, bool bOnlyHittable = false)
        {
            // The caller receives the allocator's list and returns it when finished.
            List<GameObject> targetList = MyLevel.GetVisibleObjectsInRangeInAllPhysLayers(WorldPosition, targetClasses,
                maxDistance, ignoreList, bOnlyHittable);
            return targetList;
        }
        public GameObject FindNearestHeroObject(int jetPackMode)
        {
            GameObject target = null;
            // With one hero, the jet pack object is chosen when it is active and either mode 1 is
            // asked or the hero is destroyed; otherwise the hero's object is returned.
            if (GameJnG.HeroList.Count == 1)
            {
                if ((jetPackMode == 1 || GameJnG.HeroList[0].IsDestroyed)
                    && GameJnG.HeroList[0].IsJetPackActive)
                    target = GameJnG.HeroList[0].JetPackObject;
                else
                    target = GameJnG.HeroList[0].MyObject;
            }
            else
            {
                float distance = float.MaxValue;
                foreach (Hero h in GameJnG.HeroList)
                {
                    GameObject ho;
                    // With several heroes, destroyed ones count only through an active jet pack;
                    // distance is measured in virtual screen space.
                    if (h.IsDestroyed)
                    {
                        if (!h.IsJetPackActive)
                            continue;
                        ho = h.JetPackObject;
                    }
                    else
                        ho = h.MyObject;
                    float dist = Vector2.Distance(ho.VirtualScreenPosition, VirtualScreenPosition);
                    if (dist < distance)
                    {
                        distance = dist;
                        target = ho;
                    }
                }
            }
            return target;
        }
        public Hero FindNearestHero()
        {
            // A single hero is returned even when destroyed; with several, destroyed heroes are
            // skipped and null is returned when none remain.
            if (GameJnG.HeroList.Count == 1)
                return GameJnG.HeroList[0];
            float distance = float.MaxValue;
            Hero target = null;
            foreach (Hero h in GameJnG.HeroList)
            {
                if (h.IsDestroyed)
                    continue;
                float dist = Vector2.Distance(h.MyObject.VirtualScreenPosition, VirtualScreenPosition);
                if (dist < distance)
                {
                    distance = dist;
                    target = h;
                }
            }
            return target;
        }
        public float GetRotationToTarget(GameObject targetObject, float defaultAngle = 0)
        {
            // Aims from this object's virtual screen position at the target's aim point.
            if (targetObject == null)
                return defaultAngle;
            else
                return Utils.GetRotationTo(VirtualScreenPosition, targetObject.TargetVirtualScreenPosition, 0);
        }
        public float GetSpineAngleTo(int slotIndex, GameObject targetObject, float defaultAngle = 0)
        {
            if (targetObject == null || SpineRenderer == null)
                return defaultAngle;
            global::Spine.Slot slot = SpineRenderer.GetSlot(slotIndex);
            if (slot == null)
                return defaultAngle;
            // The slot's bone position is moved to world space through WorldMatrix and aimed at
            // the target's local Position.
            return Utils.GetRotationTo(Vector2.Transform(new Vector2(slot.Bone.WorldX, slot.Bone.WorldY), WorldMatrix),
                targetObject.Position, 0);
        }
        public float GetRotationToHero(int heroNumber)
        {
            // An out-of-range hero number returns 0.
            if (heroNumber >= 0 && heroNumber < GameJnG.HeroList.Count)
                return GetRotationToHero(GameJnG.HeroList[heroNumber]);
            return 0;
        }
        public float GetRotationToHero(Hero hero)
        {
            if (hero != null)
                return GetRotationToTarget(hero.MyObject, 0f);
            return 0;
        }
        public float GetRotationToNearestHero()
        {
            return GetRotationToTarget(FindNearestHeroObject(0), 0);
        }
        public float GetSpineAngleToHero(int slotIndex, int heroNumber)
        {
            if (heroNumber >= 0 && heroNumber < GameJnG.HeroList.Count)
                return GetSpineAngleTo(slotIndex, GameJnG.HeroList[heroNumber].MyObject, 0);
            return 0;
        }

        #endregion

        #region Updating
        public void AwakePhysics(bool resetDynamics)
        {
            // Wakes the body, optionally clearing its motion.
            if (RigidBody != null)
                RigidBody.WakeUp(resetDynamics);
        }
        public void HardDestroy()
        {
            // Tears down without raising OnDestroy or resetting Spine tracks; children are torn
            // down too but stay in the lists.
            IsDestroyed = true;
            UnregisterEvents();
            DestroyEmitter();
            DestroyRigidBody();
            StopSound(true);
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    ChildObjectListFront[ind].HardDestroy();
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    ChildObjectListBack[ind].HardDestroy();
        }
        public void Destroy()
        {
            // Destroying twice is a no-op, and in the editor the emitter tool keeps the object
            // tree it is editing alive.
            if (IsDestroyed || (GameCore.IsEditorEnabled && GameCore.Editor.CurrentTool == EditorToolEnum.Emiter
                && GameCore.Editor.CurrentObject != null && GetMainPart() == GameCore.Editor.CurrentObject.GetMainPart()))
                return;
            // OnDestroy runs while the object still counts as alive.
            if (OnDestroy != null)
                OnDestroy();
            IsDestroyed = true;
            UnregisterEvents();
            DestroyEmitter();
            DestroyRigidBody();
            StopSound(true);
            // Spine-connected main parts reset their Spine track unless ResetSpineTrackOnDestroy
            // is cleared.
            if (PartData != null && ResetSpineTrackOnDestroy && SpineConnector != null && IsMainPart)
                ResetSpineTrack(PartData.SpineTrack);
            // Clears the hit flash and pushes the change to the Spine connection.
            HitEffectTimer = 0f;
            if (SpineConnector != null)
                SpineConnector.UpdateHitFactor();
            DestroyChildren();
        }
        public void DestroyRigidBody()
        {
            if (RigidBody != null)
            {
                // Keeps the body's velocity as the fallback value before destroying it.
                _velocity = RigidBody.Velocity;
                RigidBody.Destroy();
                RigidBody = null;
            }
        }
        /// <summary>
        /// Hard destroy of rigid body of object and its' all children
        /// </summary>
        /// <param name="go">Master game object</param>
        public static void DestroyRigidBodyWithChildren(GameObject go)
        {
            // Removes the bodies of the whole subtree.
            go.DestroyRigidBody();
            if (go.ChildObjectListFront != null)
                for (int i = go.ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    DestroyRigidBodyWithChildren(go.ChildObjectListFront[ind]);
            if (go.ChildObjectListBack != null)
                for (int i = go.ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    DestroyRigidBodyWithChildren(go.ChildObjectListBack[ind]);
        }
        public void DestroyEmitter()
        {
            if (Emitter != null)
            {
                // The emitter is destroyed and the reference dropped.
                Emitter.Destroy();
                Emitter = null;
            }
        }
        public void DestroyChildren()
        {
            // Children are visited backwards; those whose data asks to detach on parent destroy
            // move to the layer instead of being destroyed.
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count - 1; i >= 0; i--)
                {
                    GameObject o = ChildObjectListFront[i];
                    if (o.PartData != null && o.PartData.DetachOnParentDestroy)
                        DetachChild(o, MyLayer, true);
                    else
                        o.Destroy();
                }
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count - 1; i >= 0; i--)
                {
                    GameObject o = ChildObjectListBack[i];
                    if (o.PartData != null && o.PartData.DetachOnParentDestroy)
                        DetachChild(o, MyLayer, true);
                    else
                        o.Destroy();
                }
        }
        public void DestroyMain()
        {
            // Destroys the whole tree through its root.
            GameObject main = GetMainPart();
            main?.Destroy();
        }
        protected void UnregisterEvents()
        {
            // Clears the handlers that behavior scripts bind per state; OnDisable, OnPathChanged,
            // OnTimeLineChanged and OnReRegisterEvents are left in place.
            OnLevelBegin = null;
            OnActivate = null;
            OnDeactivate = null;
            OnDraw = null;
            OnBeforeCollision = null;
            OnCollision = null;
            OnAfterCollision = null;
            OnDestroy = null;
            OnEnvironmentChanged = null;
            OnHit = null;
            OnHitBegin = null;
            OnKill = null;
            OnLink = null;
            OnPathEnd = null;
            OnShockHit = null;
            OnSeparation = null;
            OnAnimEnd = null;
            OnSpineAnimEnd = null;
            OnSpineAnimEvent = null;
            OnSpineAnimStart = null;
            OnSpineAnimCompleted = null;
            OnTrigger = null;
            OnUpdateBegin = null;
            OnUpdate = null;
            OnUpdateEnd = null;
            OnEditorUpdate = null;
            OnEditorUpdateBegin = null;
            OnEditorUpdateEnd = null;
            try
            {
                // Lets scripts clean up after their handlers are gone; the hook itself is then
                // cleared, so it fires once.
                if (OnUnregisterEvents != null) OnUnregisterEvents();
            }
            catch (Exception e) { GameCore.LogErr("Exception in OnUnregisterEvents: {0}", e); }
            OnUnregisterEvents = null;
        }

        /// <summary>
        /// Apply new part state to object.
        /// </summary>
        /// <param name="partState"></param>
        internal void ApplyPartState(PartState partState)
        {
            // Without data or state nothing is applied.
            if (PartData == null || partState == null)
                return;
            // The state sound is deferred to the next Update.
            _wasStateChanged = true;
            ResetPrecalculations();
            LastState = CurrentState;
            CurrentState = partState;
            PartStateId = partState.Id;
            if (CurrentState.UseScale)
                SetScale(CurrentState.Scale);
            // Rotation and offset from the state apply only to child parts, so a main part keeps
            // its level placement.
            if (!IsMainPart)
            {
                if (CurrentState.UseRotation)
                    SetRotation(CurrentState.Rotation);
                if (CurrentState.UseOffset)
                    SetPosition(CurrentState.Offset);
            }
            if (CurrentState.UseVelocity)
                SetVelocity(CurrentState.Velocity);
            if (CurrentState.UseRemconText)
                GetMainPart().RemconText = CurrentState.RemconText;
            if (CurrentState.UseAtlas)
            {
                // A state with a null atlas removes the sprite renderer; otherwise the renderer is
                // created or switched to the state's atlas.
                if (CurrentState.Atlas == null)
                    DestroySpriteRenderer();
                else
                {
                    if (SpriteRenderer == null)
                        CreateSpriteRenderer(CurrentState.Atlas, PartData.SkinId);
                    if (SpriteRenderer.Atlas != CurrentState.Atlas)
                    {
                        SpriteRenderer.SetAtlas(CurrentState.Atlas, PartData.SkinId);
                        // After an atlas switch the running atlas animation is rebuilt under the
                        // same id, unless the state brings its own animation.
                        if (CurrAtlasAnimId != null && !CurrentState.UseAnim)
                        {
                            CreateAnimator(CurrAtlasAnimId, SpriteRenderer.Animator.Duration,
                                SpriteRenderer.Animator.IsLooped);
                        }
                        else
                            CurrAtlasAnimId = null;
                    }
                }
            }
            // A state animation replaces the animator only when its id differs from the current
            // one.
            if (CurrentState.UseAnim && !CurrentState.AnimId.Equals(CurrAtlasAnimId))
            {
                CreateAnimator(CurrentState.AnimId, CurrentState.AnimDuration, CurrentState.IsAnimLooped);
            }
            if (CurrentState.UseFrame)
                Frame = CurrentState.Frame;
            if (CurrentState.UseEnabled)
                IsEnabled = CurrentState.IsEnabled;
            if (CurrentState.UseVisible)
                IsVisible = CurrentState.IsVisible;
            if (CurrentState.UseImmortal)
                IsImmortal = CurrentState.IsImmortal;
            if (CurrentState.UseEmitterReset && Emitter != null)
                Emitter.Reset();
            if (CurrentState.UseColor)
                SetColor(CurrentState.Color);

            // A z-order whose sign changes moves the part between the parent's lists before the
            // value is stored.
            if (ParentObject != null && ChildZOder != CurrentState.ZOrder && CurrentState.UseZOrder)
                ParentObject.ChangeChildZOrder(this, CurrentState.ZOrder);
            if (CurrentState.UseZOrder)
                ZOrder = CurrentState.ZOrder;
            if (CurrentState.UsePathPaused)
                IsPathPaused = CurrentState.PathPaused;

            // Before Init, handlers are bound later by LevelInit; after it, they are rebound so
            // state-specific scripts follow the new state.
            if (IsInitDone)
                ReRegisterEvents();
            if (CurrentState.UseSpineAnim)
            {
                // Runs the state's Spine animation on the data's track and poses the skeleton at
                // once.
                SetSpineAnimation(PartData.SpineTrack, CurrentState.SpineAnimId, CurrentState.IsAnimLooped);
                if (SpineRenderer != null)
                    SpineRenderer.UpdateBegin(0f);
            }
            // The body is rebuilt when the state asks for it or none has been built yet, provided
            // the object is active or on a full-speed physics layer without activation-only
            // physics, and the trigger point allows it.
            if (CurrentState.UsePhysEnabled || !_isPhysBodyInitDone)
                if (IsActivated || MyLayer == null || (MyLayer.UsePhysics && MyLayer.ScrollFactor == Vector2.One
                    && !GetMainPart().PartData.PhysOnActivate))
                    if (GameCore.IsEditorEnabled || GetMainPart().WasTriggerPointActivated ||
                        GetMainPart().TriggerPointMode == TriggerPointModeEnum.Normal)
                        CreateRigidBodyByData();
        }

        private void ReRegisterEvents()
        {
            // Handlers are cleared and rebound from scripts that apply to the current state; out
            // of the level of detail none are bound.
            OnGameObjectEventHandler evs = OnReRegisterEvents;
            UnregisterEvents();
            if (IsInLOD)
            {
                if (_behaviorList != null)
                    for (int i = 0; i < _behaviorList.Count(); i++)
                    {
                        BehaviorScript s = _behaviorList[i];
                        if (s.IsForState(CurrentState))
                        {
                            try { s.RegisterEvents(); }
                            catch (Exception e) { GameCore.LogErr("ReRegister events exception: {0}", e); }
                        }
                    }
                // The saved re-registration hook runs after the scripts have bound their handlers.
                try { if (evs != null) evs(this); }
                catch (Exception e) { GameCore.LogErr("OnReReregisterEvents script exception: {0} in object '{1}'", e, Id); }
            }
        }

        /// <summary>
        /// Change current part state.
        /// </summary>
        /// <param name="state"></param>
        public void ChangePartState(PartState state)
        {
            // Destroyed objects, null states and the current state are ignored.
            if (!IsDestroyed && state != null && state != CurrentState)
                ApplyPartState(state);
        }

        public void ChangePartStateToAll(string stateId)
        {
            // Children without data, and children whose data ignores the parent state, are skipped
            // together with their subtrees.
            ChangePartState(stateId);
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count - 1; i >= 0; i--)
                {
                    if (ChildObjectListFront[i].PartData != null && !ChildObjectListFront[i].PartData.IgnoreParentState)
                        ChildObjectListFront[i].ChangePartStateToAll(stateId);
                }
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count - 1; i >= 0; i--)
                {
                    if (ChildObjectListBack[i].PartData != null && !ChildObjectListBack[i].PartData.IgnoreParentState)
                        ChildObjectListBack[i].ChangePartStateToAll(stateId);
                }
        }

        /// <summary>
        /// Change part state by state id.
        /// </summary>
        /// <param name="stateId"></param>
        public void ChangePartState(string stateId)
        {
            if (!IsDestroyed && stateId != null)
            {
                // "last" returns to the previous state; ids are lowercased before lookup and
                // unknown ids are ignored.
                if (LastState != null && Utils.Equals(stateId, "last"))
                    stateId = LastState.Id;
                PartState state;
                if (PartData != null && PartData.PartStates.TryGetValue(Utils.ToLowerLazy(stateId), out state))
                    ChangePartState(state);
            }
        }
        public BehaviorScript GetBehaviorScriptById(string id)
        {
            // Null when the object has no scripts or none matches.
            return _behaviorList?.Find(b => Utils.Equals(b.Id, id));
        }
        private void UpdatePathMotion(float elapsedTime)
        {
            if (SpeedKeyValue != null)
                PathSpeed = SpeedKeyValue.CurrentValue;
            // In the editor, placed objects that do not update and objects still waiting on their
            // trigger point stay at path start.
            if ((GameCore.IsEditorEnabled && IsLevelObject && !IsUpdateInEditorEnabled) || !IsTriggerFree)
                PathTime = 0;
            else
                PathTime = MyPath.GetNextPositionTime(PathTime, PathSpeed * elapsedTime);
            // In Physical mode a dynamic body drives position and rotation instead of the path.
            if (IsDynamic && PathFollowMode == PathFollowModeEnum.Physical)
            {
                Position = RigidBody.WorldPosition;
                Rotation = RigidBody.WorldRotation;
            }
            else
            {
                // Otherwise the path position plus the oscillation offset becomes the local
                // position.
                Vector2 nextPos = MyPath.GetPosition(PathTime) + PathOscilation;
                SetPosition(nextPos);
            }
            // Path events run only outside the editor and only for the path's owner; if an event
            // switches paths, the loop stops so nodes of the old path are not run.
            if (!GameCore.IsEditorEnabled && MyPath.MyObject == this)
            {
                BezierPath path = MyPath;
                for (int i = _currentPathEventNodeIndex; i < path.EventNodeList.Count; i++)
                {
                    BehaviorEventNode n = path.EventNodeList[i];
                    if (n.Time <= PathTime)
                    {
                        _currentPathEventNodeIndex = i + 1;
                        n.Execute(null);
                        if (path != MyPath)
                            break;
                    }
                }
            }
            // Path end is raised on every update while PathTime is 1 or more and the object is not
            // destroyed.
            if (PathTime >= 1f && !IsDestroyed)
            {
                if (OnPathEnd != null)
                {
                    try { OnPathEnd(); }
                    catch (Exception e) { GameCore.LogErr("Error in OnPathEnd method: {0}", e.ToString()); }
                }
                // FreeMotion captures the velocity while the path still exists, drops the path and
                // keeps moving with that velocity; FreeMotionWithScroll also adds the level's
                // scroll speed.
                switch ((DestroyOnPathEndModeEnum)PartData.DestroyOnPathEndMode)
                {
                    case DestroyOnPathEndModeEnum.Destroy: Destroy(); break;
                    case DestroyOnPathEndModeEnum.Kill: Kill(); break;
                    case DestroyOnPathEndModeEnum.FreeMotion:
                        {
                            Vector2 velocity = Velocity;
                            MyPath = null;
                            SetVelocity(velocity);
                        }
                        break;
                    case DestroyOnPathEndModeEnum.FreeMotionWithScroll:
                        {
                            Vector2 velocity = Velocity;
                            MyPath = null;
                            SetVelocity(velocity + MyLevel.ScrollSpeed);
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Update position of object and childs without depending on game time variables
        /// </summary>
        /// <param name="elapsedTime"></param>
        internal void UpdatePosition(float elapsedTime)
        {
            // Keyframed values advance here before they are read.
            if (SpeedKeyValue != null)
                SpeedKeyValue.UpdateCurrentValue();
            if (PartData != null && AngleKeyValue != null && !GameCore.IsEditorEnabled)
            {
                AngleKeyValue.UpdateCurrentValue();
                // Child parts apply the angle through their Spine connector when they have one,
                // otherwise as local rotation in radians.
                if (!IsMainPart)
                {
                    if (SpineConnector != null)
                        SpineConnector.SetAngle(AngleKeyValue.CurrentValue, false);
                    else
                        SetRotation(Utils.DegToRad(AngleKeyValue.CurrentValue));
                }
                else if (PathFollowMode == PathFollowModeEnum.FreeRotation || MyPath == null)
                    SetRotation(Utils.DegToRad(AngleKeyValue.CurrentValue) - PartData.PathFront);
                else
                    SetRotation(MyPath.GetDirection(PathTime) - PartData.PathFront);
            } // if angle is not property defined but mypath is, then:
            else if (MyPath != null && PathFollowMode == PathFollowModeEnum.FreeRotation)
            {
                // Without an angle key, FreeRotation objects face along the path.
                SetRotation(MyPath.GetDirection(PathTime) - PartData.PathFront);
            }
            // Path motion runs for main parts that are alive, or killed when the data lets them
            // move on.
            if (MyPath != null && IsMainPart && (!IsKilled || PartData.MoveOnKill))
            {
                // NoMove paths update with zero time, only in the editor or when oscillating.
                if (PartData.PathFollowMode == PathFollowModeEnum.NoMove)
                {
                    if (GameCore.IsEditorEnabled || PathOscilation != Vector2.Zero)
                        UpdatePathMotion(0f);
                }
                else if (IsPathPaused)
                    UpdatePathMotion(0f);
                else
                    UpdatePathMotion(elapsedTime);
            }
            else if (RigidBody != null && IsMainPart)
            {
                // Dynamic bodies drive the object: the keyframed speed sets velocity along the
                // world rotation, and position is read back into layer coordinates.
                if (!RigidBody.IsStatic)
                {
                    if (SpeedKeyValue != null)
                        SetRotationVelocity(SpeedKeyValue.CurrentValue, WorldRotation);
                    Position = GetMyLayerPositionInMainLayer(RigidBody.WorldPosition);
                    Rotation = RigidBody.WorldRotation;
                }
                else if (MyLayer.ScrollFactor != Vector2.One)
                {
                    // Static bodies on parallax layers follow the object in main-layer
                    // coordinates.
                    RigidBody.WorldPosition = GetMainLayerPosition(Position);
                    Rotation = RigidBody.WorldRotation;
                }
                else if (IsMovable && (!GameCore.IsEditorEnabled || GameCore.Editor.IsUpdateBehaviorsEnabled))
                {
                    UpdateMotion(elapsedTime);
                }
            }
            else if (IsMovable)
            {
                if (!GameCore.IsEditorEnabled || GameCore.Editor.IsUpdateBehaviorsEnabled)
                    UpdateMotion(elapsedTime);
            }
            // Child parts and movable objects with bodies take the main part's velocity and resync
            // the body transform.
            if (!IsMainPart || IsMovable)
                if (RigidBody != null)
                {
                    SetVelocity(GetMainPart().Velocity);
                    UpdateRigidBodyTransformation();
                }
            UpdateVirtualScreenPostion();
        }
        public void UpdateVirtualScreenPostion()
        {
            // Virtual position is the screen position relative to the view corner, divided by
            // aspect ratio and zoom: screen (960,540), corner (0,0), ratio 1 and zoom 1 give
            // (960,540).
            ScreenPosition = MyCamera.CurrentLayerPosToScreen(WorldPosition);
            VirtualScreenPosition = (ScreenPosition - MyCamera.ViewTopLeftOnScreen)
                / GameCore.VirtualAspectRatio / MyLayer.MyLevel.Camera.Zoom;
            if (TargetPart != null)
            {
                // The target offset is rotated by the target part's world rotation when that
                // rotation is non-zero.
                Vector2 offset = TargetPart.WorldRotation != 0 ? Utils.RotateVector2(TargetPart.PartData.TargetOffset, TargetPart.WorldRotation) : TargetPart.PartData.TargetOffset;
                TargetVirtualScreenPosition = (MyCamera.CurrentLayerPosToScreen(TargetPart.WorldPosition + offset)
                    - MyCamera.ViewTopLeftOnScreen) / GameCore.VirtualAspectRatio /
                    TargetPart.MyLayer.MyLevel.Camera.Zoom;
            }
            else if (PartData !=null && PartData.TargetOffset != Vector2.Zero)
            {
                // Without a target part, the data's offset, rotated by this object's world
                // rotation, gives the aim point; without an offset it equals
                // VirtualScreenPosition.
                Vector2 offset = WorldRotation != 0 ? Utils.RotateVector2(PartData.TargetOffset, WorldRotation) : PartData.TargetOffset;
                TargetVirtualScreenPosition = (MyCamera.CurrentLayerPosToScreen(WorldPosition + offset)
                    - MyCamera.ViewTopLeftOnScreen) / GameCore.VirtualAspectRatio /
                    MyLayer.MyLevel.Camera.Zoom;
            }
            else
                TargetVirtualScreenPosition = VirtualScreenPosition;
        }
        public void AddLightOrShadowToRender()
        {
            // Positive LightOrShadow adds the object to a light map and negative to a shadow map,
            // with map indexes from 0 to 2.
            if (PartData == null)
                return;
            if (GameCore.UseShopLightMaps) // use 3 lightmaps for skinned screenshots of hero
            {
                // Shop screenshots route lights into the shop menu's light maps and skip shadows.
                if (Options.IsLightsOn && PartData.LightOrShadow > 0 && MyLayer.ShadowToMapNumber >= 0 &&
                    MyLayer.ShadowToMapNumber < 3 && MyLayer.LightToMapNumber >= 0)
                    GameJnG.ShopMenu.LightMapArray[MyLayer.LightToMapNumber].LightObjectList.Add(this);
            }
            else
            {
                if (Options.IsShadowsOn && PartData.LightOrShadow < 0 && MyLayer.ShadowToMapNumber >= 0 &&
                    MyLayer.ShadowToMapNumber < 3)
                    GameCore.ShadowMapArray[MyLayer.ShadowToMapNumber].LightObjectList.Add(this);
                else if (Options.IsLightsOn && MyLayer.LightToMapNumber >= 0 &&
                    MyLayer.LightToMapNumber < 3 && PartData.LightOrShadow > 0)
                    GameCore.LightMapArray[MyLayer.LightToMapNumber].LightObjectList.Add(this);
            }
        }
        public Vector2 GetMainLayerPosition(Vector2 position)
        {
            // Converts parallax layer positions to the main layer: camera X 1000 and scroll factor
            // 0.5 add 500 to X.
            if (MyLayer == null || MyLayer.ScrollFactor == Vector2.One)
                return position;
            return position + MyCamera.Position * (Vector2.One - MyLayer.ScrollFactor);
        }
        public Vector2 GetMainLayerPosition()
        {
            if (MyLayer == null || MyLayer.ScrollFactor == Vector2.One)
                return WorldPosition;
            return WorldPosition + MyCamera.Position * (Vector2.One - MyLayer.ScrollFactor);
        }
        public Vector2 GetMyLayerPositionInMainLayer(Vector2 position)
        {
            // Inverse of GetMainLayerPosition.
            if (MyLayer == null || MyLayer.ScrollFactor == Vector2.One)
                return position;
            return position - MyCamera.Position * (Vector2.One - MyLayer.ScrollFactor);
        }
        public static void SetHitEffectWithChildren(GameObject go, float hitEffectTimer)
        {
            // The timer only rises, so a weaker hit never shortens a stronger flash.
            if (go.HitEffectTimer < hitEffectTimer)
                go.HitEffectTimer = hitEffectTimer;
            if (go.ChildObjectListFront != null)
                for (int i = go.ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                {
                    GameObject go2 = go.ChildObjectListFront[ind];
                    // Children whose data ignores the parent's hit effect are skipped together
                    // with their subtrees.
                    if (go2.PartData != null && !go2.PartData.IgnoreParentHitEffect)
                        SetHitEffectWithChildren(go2, hitEffectTimer);
                }
            if (go.ChildObjectListBack != null)
                for (int i = go.ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                {
                    GameObject go2 = go.ChildObjectListBack[ind];
                    if (go2.PartData != null && !go2.PartData.IgnoreParentHitEffect)
                        SetHitEffectWithChildren(go2, hitEffectTimer);
                }
        }
        public static void CancelHitEffectWithChildren(GameObject go)
        {
            // Clears the hit flash on the whole subtree and updates Spine connections.
            go.HitEffectTimer = 0f;
            if (go.SpineConnector != null)
                go.SpineConnector.UpdateHitFactor();
            if (go.ChildObjectListFront != null)
                for (int i = go.ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    CancelHitEffectWithChildren(go.ChildObjectListFront[ind]);
            if (go.ChildObjectListBack != null)
                for (int i = go.ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    CancelHitEffectWithChildren(go.ChildObjectListBack[ind]);
        }
        public void EditorUpdateBegin(Editor.Editor editor, float elapsedTime)
        {
            // Script exceptions are logged instead of propagating.
            try { if (OnEditorUpdateBegin != null) OnEditorUpdateBegin(editor, elapsedTime); }
            catch (Exception e) { GameCore.LogErr("Error in behavior script - EditorUpdateBegin method: {0}", e.ToString()); }
        }

        public void EditorUpdateEnd(Editor.Editor editor, float elapsedTime)
        {
            try { if (OnEditorUpdateEnd != null) OnEditorUpdateEnd(editor, elapsedTime); }
            catch (Exception e) { GameCore.LogErr("Error in behavior script - EditorUpdateEnd method: {0}", e.ToString()); }
        }
        public void DoZeroEvents()
        {
            // Runs path nodes at time zero or less from the start, stopping at the first later
            // node; a node carrying a timeline makes it current.
            if (MyPath != null)
            {
                for (int i = 0; i < MyPath.EventNodeList.Count; i++)
                {
                    BehaviorEventNode n = MyPath.EventNodeList[i];
                    if (n.Time > 0)
                        break;
                    n.Execute(null);
                    _currentPathEventNodeIndex = i + 1;
                    if (n.TimeLine != null)
                        SetCurrentTimeLine(n.TimeLine);
                }
                // In the editor the timeline is cleared after the zero events ran.
                if (GameCore.IsEditorEnabled)
                    SetCurrentTimeLine(null);
            }
            // Zero-time nodes of the main part's current timeline run here too, and the index is
            // set past them.
            BehaviorTimeLine tl = GetMainPart().CurrentTimeLine;
            if (tl != null && !Utils.IsNullOrEmpty(tl.EventNodeList))
                for (int i = 0; i < tl.EventNodeList.Count; i++)
                {
                    BehaviorEventNode n = tl.EventNodeList[i];
                    if (n.Time > 0)
                        break;
                    n.Execute(tl);
                    _currentTimeNodeIndex = i + 1;
                }
        }
        private void UpdateEnd(float elapsedTime)
        {
            // Scripts receive zero elapsed time while the trigger point still holds the object.
            float timeToAdd = IsTriggerFree ? elapsedTime : 0f;
            try
            {
                if (OnUpdateEnd != null)
                    OnUpdateEnd(timeToAdd);
            }
            catch (Exception e)
            {
                GameCore.LogErr("Error in behavior script - UpdateEnd method in object '{0}': {1}",
                    Id, e.ToString());
            }
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    ChildObjectListFront[ind].UpdateEnd(elapsedTime);
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    ChildObjectListBack[ind].UpdateEnd(elapsedTime);
            // The cancelling hero is cleared once per update, so the cancel state lasts one frame.
            RemconedCancelByHero = null;
        }
        public virtual void Update(float elapsedTime)
        {
            // Objects that cannot update still keep child bodies aligned while active, and play a
            // pending state sound.
            if (!IsUpdatable)
            {
                if (!IsDestroyed && IsActivated && IsInLOD)
                {
                    if (!IsMainPart && RigidBody != null)
                    {
                        ResetPrecalculations();
                        UpdatePosition(elapsedTime);
                    }
                    if (ChildObjectListFront != null)
                        for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                        {
                            GameObject o = ChildObjectListFront[ind];
                            if (o.RigidBody != null)
                            {
                                o.ResetPrecalculations();
                                o.UpdatePosition(elapsedTime);
                            }
                        }
                    if (ChildObjectListBack != null)
                        for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                        {
                            GameObject o = ChildObjectListBack[ind];
                            if (o.RigidBody != null)
                            {
                                o.ResetPrecalculations();
                                o.UpdatePosition(elapsedTime);
                            }
                        }
                }
                if (_wasStateChanged)
                {
                    PlayStateSound();
                    _wasStateChanged = false;
                }
                return;
            }
            // Link delivery counting restarts each frame.
            _sendedLinkCount = 0;
            // Init and LevelInit run on the first update.
            if (!IsInitDone)
            {
                Init();
                LevelInit();
            }
            if (_wasStateChanged)
            {
                PlayStateSound();
                _wasStateChanged = false;
            }
            // An object created this frame advances with zero time.
            if (MyLevel != null && CreateTime == MyLevel.Timer)
                elapsedTime = 0f;
            Timer += elapsedTime;
            // The kill countdown runs only while the object is alive and a timer is set.
            if (!IsKilled && KillTimer < float.MaxValue)
            {
                KillTimer -= elapsedTime;
                if (KillTimer <= 0f)
                    Kill();
            }
            #region Update start
            ResetPrecalculations();
            float timeToAdd = IsTriggerFree ? elapsedTime : 0f;
            if (!IsInEditorMode)
            {
                try
                {
                    if (OnUpdateBegin != null)
                        OnUpdateBegin(timeToAdd);
                }
                catch (Exception e)
                {
                    GameCore.LogErr("Error in behavior script - OnUpdateBegin method in object '{0}': {1}",
                        Id, e.ToString());
                }
            }
            // Spine animation advances before position so bones are ready for connected parts.
            if (SpineRenderer != null)
                SpineRenderer.UpdateBegin(elapsedTime);
            if (SpineConnector != null)
                SpineConnector.UpdateHitFactor();
            #endregion
            UpdatePosition(elapsedTime);
            // A destroyed or killed target part stops being the aim point.
            if (TargetPart != null)
            {
                if (TargetPart.IsDestroyed || TargetPart.IsKilled)
                    TargetPart = null;
            }
            if (!IsInEditorMode)
            {
                // The timeline advances before OnUpdate so scripts see events from this frame.
                if (CurrentTimeLine != null)
                    UpdateTimeLine(timeToAdd);
                try { if (OnUpdate != null) OnUpdate(timeToAdd); }
                catch (Exception e)
                {
                    GameCore.LogErr("Error in behavior script - OnUpdate method in object '{0}': {1}",
                        Id, e.ToString());
                }
            } 
            else
            {
                try { if (OnEditorUpdate != null) OnEditorUpdate(elapsedTime); }
                catch (Exception e) { GameCore.LogErr("Error in behavior script - OnEditorUpdate method: {0}", e.ToString()); }
            }
            #region Update children
            // Children are updated backwards so removing destroyed or detached ones keeps indexes
            // valid; destroyed ones return to the allocator.
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count - 1; i >= 0; i--)
                {
                    GameObject o = ChildObjectListFront[i];
                    o.Update(elapsedTime);
                    if (o.IsDestroyed || o.IsDetached)
                    {
                        ChildObjectListFront.RemoveAt(i);
                        if (o.IsDestroyed)
                            GameCore.Allocator.DeleteGameObject(o);
                    }
                }
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count - 1; i >= 0; i--)
                {
                    GameObject o = ChildObjectListBack[i];
                    o.Update(elapsedTime);
                    if (o.IsDestroyed || o.IsDetached)
                    {
                        ChildObjectListBack.RemoveAt(i);
                        if (o.IsDestroyed)
                            GameCore.Allocator.DeleteGameObject(o);
                    }
                }
            #endregion
            #region Update structure
            if (LinkedObjectList != null)
            {
                // Destroyed linked objects are pruned when the data asks for it or in the editor,
                // and an empty list is released.
                if (PartData == null || PartData.DoLinkedListCheck || GameCore.IsEditorEnabled)
                {
                    for (int i = LinkedObjectList.Count - 1; i >= 0; i--)
                        if (LinkedObjectList[i].IsDestroyed)
                            LinkedObjectList.RemoveAt(i);
                    if (LinkedObjectList.Count == 0)
                        LinkedObjectList = GameCore.Allocator.DeleteAliasingGameObjectList(LinkedObjectList);
                }
            }
            #endregion
            #region Update graphics
            // Visible objects register their light or shadow every frame while lights are on.
            if (IsVisible && Options.IsLightsOn)
                AddLightOrShadowToRender();
            // SpriteRenderer.Update returns true when the atlas animation ends.
            if (SpriteRenderer != null && SpriteRenderer.Update(elapsedTime))
            {
                // Avanced animation end
                if (OnAnimEnd != null)
                    OnAnimEnd();
            }
            if (SpineRenderer != null)
                SpineRenderer.UpdateEnd();
            // Dynamic objects may rotate, so their bounds are rebuilt every frame.
            if (IsDynamic) // update bounding box if it's rotating
                UpdateVisibilityRect();
            #endregion
            #region Update particles
            // Emitters advance only while the object is visible.
            if (Emitter != null && IsVisible)
            {
                Emitter.Update(elapsedTime);
                if (Emitter.IsDestroyed)
                    Emitter = null;
            }
            // Particles and strip lines advance, and destroyed ones are removed and returned to
            // the allocator; the remaining counts feed the debug statistics.
            if (ParticleListBack != null)
            {
                for (int i = ParticleListBack.Count - 1; i >= 0; i--)
                {
                    Particle p = ParticleListBack[i];
                    p.Update(elapsedTime);
                    if (p.IsDestroyed)
                    {
                        GameCore.Allocator.DeleteParticle(p);
                        ParticleListBack.RemoveAt(i);
                    }
                }
                Debug.DebugInfo.ObjectParticleCountBack += ParticleListBack.Count;
            }
            if (ParticleListFront != null)
            {
                for (int i = ParticleListFront.Count - 1; i >= 0; i--)
                {
                    Particle p = ParticleListFront[i];
                    p.Update(elapsedTime);
                    if (p.IsDestroyed)
                    {
                        GameCore.Allocator.DeleteParticle(p);
                        ParticleListFront.RemoveAt(i);
                    }
                }
                Debug.DebugInfo.ObjectParticleCountFront += ParticleListFront.Count;
            }
            if (_stripLineListFront != null)
            {
                for (int i = _stripLineListFront.Count - 1; i >= 0; i--)
                {
                    StripLine p = _stripLineListFront[i];
                    p.Update(elapsedTime);
                    if (p.IsDestroyed)
                    {
                        GameCore.Allocator.DeleteStripLine(p);
                        _stripLineListFront.RemoveAt(i);
                    }
                }
                Debug.DebugInfo.ObjectStripLineCountFront += _stripLineListFront.Count;
            }
            if (_stripLineListBack != null)
            {
                for (int i = _stripLineListBack.Count - 1; i >= 0; i--)
                {
                    StripLine p = _stripLineListBack[i];
                    p.Update(elapsedTime);
                    if (p.IsDestroyed)
                    {
                        GameCore.Allocator.DeleteStripLine(p);
                        _stripLineListBack.RemoveAt(i);
                    }
                }
                Debug.DebugInfo.ObjectStripLineCountBack += _stripLineListBack.Count;
            }
            #endregion
            if (_soundList != null)
                UpdateSound();
            // Expired lifetime destroys the object and skips UpdateEnd for this frame.
            if (LifeTime < float.MaxValue)
            {
                LifeTime -= elapsedTime;
                if (LifeTime <= 0)
                {
                    Destroy();
                    return;
                }
            }
            // The hit flash fades at 10 per second: 0.5 reaches zero after 0.05 seconds.
            Utils.ChangeValueToTarget(ref HitEffectTimer, 0f, elapsedTime * 10f);
            // End-of-frame handlers run only for active objects.
            if (IsActivated)
                UpdateEnd(elapsedTime);
        }
        #endregion

        #region Drawing

        /// <summary>
        /// Moves the emitter timer to x = 0 with all of the emitter childs.
        /// </summary>
        public void ZeroEmiterTimer()
        {
            // Resets the timers of emitters across the subtree.
            if (Emitter != null)
                Emitter.ZeroTimer();
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    ChildObjectListFront[ind].ZeroEmiterTimer();
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    ChildObjectListBack[ind].ZeroEmiterTimer();
        }
        private void DoOnTrigger()
        {
            // Raises the trigger on this object and its subtree, logging script exceptions.
            try { if (OnTrigger != null) OnTrigger(); }
            catch (Exception e) { GameCore.LogErr("OnTrigger script exception: {0} in object '{1}'", e, Id); }
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    ChildObjectListFront[ind].DoOnTrigger();
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    ChildObjectListBack[ind].DoOnTrigger();
        }
        private void CreateRigidBodyWithChildren()
        {
            // Builds bodies from data across the subtree.
            CreateRigidBodyByData();
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    ChildObjectListFront[ind].CreateRigidBodyWithChildren();
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    ChildObjectListBack[ind].CreateRigidBodyWithChildren();
        }

        internal void UpdateTriggerPoint()
        {
            // Fires once, when the camera's right edge in world coordinates passes the trigger
            // point's X.
            if (!IsTriggerFree && TriggerPoint.X < MyLayer.MyLevel.Camera.ViewBottomRightInWorld.X)
            {
                WasTriggerPointActivated = true;
                // Inactive objects activate, which also builds bodies; active ones without built
                // bodies get them now.
                if (!_isActivated)
                    Activate();
                else if (!_isPhysBodyInitDone && PartData != null)
                    CreateRigidBodyWithChildren();
                DoOnTrigger();
            }
        }
        internal void UpdateInActionState()
        {
            // Visibility bounds are moved to world coordinates before testing them against the
            // view and the level.
            Transformation wTrans = WorldTransformation;
            Vector2 topLeft = wTrans.Position + new Vector2(VisibilityRect.Left, VisibilityRect.Top);
            Vector2 bottomRight = wTrans.Position + new Vector2(VisibilityRect.Right, VisibilityRect.Bottom);
            OutOfView = OutOfFrame.None;
            OutOfLevel = OutOfFrame.None;
            // Each axis sets at most one side flag for the view.
            if (bottomRight.X < MyLevel.Camera.ViewTopLeftInWorld.X)
                OutOfView |= OutOfFrame.OnLeft;
            else if (topLeft.X > MyLevel.Camera.ViewBottomRightInWorld.X)
                OutOfView |= OutOfFrame.OnRight;
            if (bottomRight.Y < MyLevel.Camera.ViewTopLeftInWorld.Y)
                OutOfView |= OutOfFrame.OnTop;
            else if (topLeft.Y > MyLevel.Camera.ViewBottomRightInWorld.Y)
                OutOfView |= OutOfFrame.OnBottom;
            // Level bounds have a margin of 100 units on every side.
            if (bottomRight.X < -100)
                OutOfLevel |= OutOfFrame.OnLeft;
            else if (topLeft.X > MyLevel.Size.X + 100)
                OutOfLevel |= OutOfFrame.OnRight;
            if (bottomRight.Y < -100)
                OutOfLevel |= OutOfFrame.OnTop;
            else if (topLeft.Y > MyLevel.Size.Y + 100)
                OutOfLevel |= OutOfFrame.OnBottom;
            // Activation needs horizontal overlap with the view; vertical position is ignored.
            if (!IsActivated && (OutOfView & OutOfFrame.OnLeftAndRight) == 0)
            {
                Activate();
                return;
            }
            if (!GameCore.IsEditorEnabled)
            {
                // Outside the editor, objects leave when out of view on a side marked for
                // destruction, or when dynamic objects leave the level and no view rule is
                // defined.
                if ((DestroyOutOfView & OutOfView) != 0 || ((IsDynamic && OutOfLevel != 0) &&
                    DestroyOutOfView == OutOfFrame.Undefined))
                {
                    Destroy();
                    return;
                }
            }
            // Dynamic main parts without a view rule are destroyed once off the right side, unless
            // that is disabled globally.
            if (ParentObject == null && !GameCore.IgnoreDestroyOnRightEdge && DestroyOutOfView == OutOfFrame.Undefined
                && IsDynamic && (OutOfView & OutOfFrame.OnRight) != 0)
                Destroy();
            else if (!GameCore.IsEditorEnabled && (DestroyOutOfLevel & OutOfLevel) != 0)
                Destroy();
            else if (ActiveMode == ActiveModeEnum.Normal && IsActivated && (OutOfView & OutOfFrame.OnLeftAndRight) != 0)
            {
                // Normal objects horizontally off view deactivate once their path is done, or in
                // the editor.
                if (MyPath == null || PathTime >= 1 || GameCore.IsEditorEnabled)
                {
                    if (GameCore.Editor.CurrentObject != this)
                        if (RigidBody == null || !RigidBody.HasJoints() || bottomRight.X < (MyLevel.Camera.ScreenTopLeftInWorld.X - 1920f))
                            Deactivate();
                }
            }
        }
        internal void UpdateOnScreenState()
        {
            Vector2 pos = WorldPosition;
            // With scissors mode the bounds must straddle the view's right edge; otherwise, or in
            // the editor, they must overlap the screen horizontally.
            if ((Options.ScissorsMode > 0 && pos.X + VisibilityRect.Left < MyLevel.Camera.ViewBottomRightInWorld.X
                    && pos.X + VisibilityRect.Right > MyLevel.Camera.ViewBottomRightInWorld.X)
                || ((Options.ScissorsMode == 0 || GameCore.IsEditorEnabled) && pos.X + VisibilityRect.Left
                    < MyLevel.Camera.ScreenBottomRightInWorld.X && pos.X + VisibilityRect.Right
                    > MyLevel.Camera.ScreenTopLeftInWorld.X))
                IsOnScreenX = true;
            else
                IsOnScreenX = false;
        }
        public void DoOnRemcon(Hero hero)
        {
            // Destroyed objects ignore remote control; the hero is set on the subtree and any
            // pending cancel is cleared.
            if (IsDestroyed)
                return;
            RemconedByHero = hero;
            RemconedCancelByHero = null;
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    ChildObjectListFront[ind].DoOnRemcon(hero);
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    ChildObjectListBack[ind].DoOnRemcon(hero);
        }
        public void DoOnRemconCancel(Hero hero)
        {
            // Clears control on the subtree and remembers which hero cancelled it.
            if (IsDestroyed)
                return;
            RemconedByHero = null;
            RemconedCancelByHero = hero;
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    ChildObjectListFront[ind].DoOnRemconCancel(hero);
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    ChildObjectListBack[ind].DoOnRemconCancel(hero);
        }

        public void InvokeOnCollision(GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
        {
            // Script exceptions are logged instead of propagating.
            try { if (OnCollision != null) OnCollision(this, collisionObject, contactPoint, normal); }
            catch (Exception e) { GameCore.LogErr("OnCollision script exception: {0} in object '{1}'", e, Id); }
        }
        public void DoBeforeCollision(GameObject collisionObject)
        {
            // Destroyed objects receive no collision notifications.
            if (IsDestroyed)
                return;
            try { if (OnBeforeCollision != null) OnBeforeCollision(collisionObject); }
            catch (Exception e) { GameCore.LogErr("OnBeforeCollision script exception: {0} in object '{1}'", e, Id); }
        }

        /// <summary>Returns false when any rigidbody collison should be ignored (for example in bullet logic).</summary>
        public bool DoOnCollision(GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
        {
            // Returns false, so the contact is ignored, for destroyed objects and for gate values
            // other than 0 and 3.
            if (IsDestroyed || (IgnoreCollisionMode != 0 && IgnoreCollisionMode != 3))
                return false;
            // The gate is reset before OnCollision so a handler can set it for the rest of this
            // collision.
            IgnoreCollisionMode = 0;
            InvokeOnCollision(collisionObject, contactPoint, normal);
            if (collisionObject != null)
            {
                // Sensors accept the contact without being hit and without destroying this object.
                if (collisionObject.RigidBody != null && collisionObject.RigidBody.IsSensor)
                    return true;
                else if (HitOnCollision && Damage != 0 && IgnoreCollisionMode < 2)
                    collisionObject.Hit(Damage, DamageType, this);
                // The contact is ignored when a handler set the gate to 1 or 2, or when this
                // object, at least as hard, just killed or destroyed a damageable object that is
                // not ground or platform: hardness 5 against 3 passes through.
                if ((IgnoreCollisionMode > 0 && IgnoreCollisionMode < 3) ||
                    ((collisionObject.PhysClass != PhysClass.Ground && collisionObject.PhysClass
                    != PhysClass.Platform) &&
                    !collisionObject.IsImmortal && collisionObject.MaxHP > 0 && PartData.Hardness
                    >= collisionObject.PartData.Hardness && (collisionObject.IsDestroyed || collisionObject.IsKilled)))
                    return false;
            }
            // Objects with HP are killed before being destroyed so kill events and scoring run.
            if (DestroyOnCollision)
            {
                if (!IsKilled && MaxHP > 0)
                    Kill();
                Destroy();
            }
            else
            {
                try 
                {
                    // A gate of 3 set by a handler suppresses OnAfterCollision.
                    if (IgnoreCollisionMode < 3 && OnAfterCollision != null)
                        OnAfterCollision(this, collisionObject, contactPoint, normal);
                }
                catch (Exception e) { GameCore.LogErr("OnAfterCollision script exception: {0} in object '{1}'", e, Id); }
            }
            return true;
        }
        internal void DoOnSeparation(GameObject gameObject)
        {
            if (IsDestroyed)
                return;
            try { if (OnSeparation != null) OnSeparation(gameObject); }
            catch (Exception e) { GameCore.LogErr("OnSeparation script exception: {0} in object '{1}'", e, Id); }
        }
        
        /// <summary>
        /// Counts link deliveries this frame; past 30 links are logged and not delivered.
        /// </summary>
        private int _sendedLinkCount = 0;
        public void DoOnLink(GameObject senderObject, string eventName, int value = 0, bool bApplyChildren = false)
        {
            if (IsDestroyed)
                return;
            // Links can reach objects that were never updated, so level init and activation run
            // first, unless the object must not be activated by links.
            if (!IsLevelInitDone)
                LevelInit();
            if (!_isActivated && ActiveMode != ActiveModeEnum.NotActivateByLink)
                Activate();
            try
            {
                _sendedLinkCount++;
                if (_sendedLinkCount > 30)
                    GameCore.LogErr("Link circle between '{0}' and '{1}' at ({2}, {3})",
                        Id, senderObject.Id, (int)WorldPosition.X, (int)WorldPosition.Y);
                else
                    if (OnLink != null)
                       OnLink(senderObject, eventName, value);
            }
            catch (Exception e) { GameCore.LogErr("OnLink script exception: {0} in object '{1}'", e, Id); }
            if (bApplyChildren)
            {
                if (ChildObjectListFront != null)
                    for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                        ChildObjectListFront[ind].DoOnLink(senderObject, eventName, value, true);
                if (ChildObjectListBack != null)
                    for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                        ChildObjectListBack[ind].DoOnLink(senderObject, eventName, value, true);
            }
        }
        public void SendLinkToAll(GameObject senderObject, List<GameObject> objectList,
            string eventName, int value, bool bApplyToChildren = true)
        {
            if (objectList == null)
                return;
            foreach (GameObject o in objectList)
                try { o.DoOnLink(senderObject ?? this, eventName, value, bApplyToChildren); }
                catch (Exception e) { GameCore.LogErr("OnLink script exception: {0} in object '{1}'", e, o.Id); }
        }
        public void SendLinkToAll(GameObject senderObject, string eventName, int value = 0, bool bApplyToChildren = true)
        {
            SendLinkToAll(senderObject, LinkedObjectList, eventName, value, bApplyToChildren);
        }

        private float ApplyHeroDamageFactors(float damage, DamageTypeEnum damageType, GameObject hittingObject)
        {
            // Requires the hitting object's hero; Hit checks it before calling.
            return hittingObject.MyHero.ApplyHeroDamageFactors(damage, damageType);
        }
        public float Hit(float damage, DamageTypeEnum damageType, GameObject hittingObject)
        {
            float oldHP = CurrentHP;
            float resDamage = 0f;
            // Unknown damage types and negative damage do nothing and return 0.
            if (damageType == DamageTypeEnum.Unknown || damage < 0)
                return resDamage;
            // Destroyed and killed objects and objects in the editor take no HP loss.
            if (!IsDestroyed && !IsKilled && !GameCore.IsEditorEnabled)
            {
                if (hittingObject != null && hittingObject.MyHero != null)
                    damage = ApplyHeroDamageFactors(damage, damageType, hittingObject);
                try
                {
                    if (OnHitBegin != null)
                        OnHitBegin(ref damage, damageType, hittingObject);
                    // HP is clamped at zero: CurrentHP 30 and damage 50 leave 0 and return 30.
                    if (MaxHP > 0 && !IsImmortal)
                    {
                        CurrentHP -= damage;
                        if (CurrentHP < 0)
                            CurrentHP = 0f;
                    }
                    if (OnHit != null)
                        OnHit(damage, damageType, hittingObject);
                }
                catch (Exception e) { GameCore.LogErr("OnHit script exception: {0} in object '{1}'", e, Id); }
                resDamage = oldHP - CurrentHP;
                if (resDamage > 0)
                {
                    LastDamageType = damageType;
                    LastHittingObject = hittingObject;
                    // Fire hits flash at a quarter strength.
                    if (damageType == DamageTypeEnum.Fire)
                        SetHitEffectWithChildren(this, PartData.HitEffectFactor / 4);
                    else
                        SetHitEffectWithChildren(this, PartData.HitEffectFactor);
                    // Damage to barriers, rocks and environment counts toward achievements.
                    if ((PartData.TargetClass & (TargetClass.Barrier | TargetClass.Rock | TargetClass.Environment)) != 0)
                        GameJnG.AchievementManager.DamageCaused += resDamage;
                }
                // Hit parts receive the HP actually lost when this object has HP, otherwise the
                // raw damage.
                if (HitPart != null && !IsImmortal && damage > 0)
                    HitPart.Hit(MaxHP > 0 ? resDamage : damage, damageType, hittingObject);
            }
            // The kill check runs even when the damage block was skipped.
            if (!IsImmortal && MaxHP > 0 && CurrentHP <= 0f && !IsKilled)
                Kill();
            return resDamage;
        }

        internal void DoOnSpineAnimStart(int trackIndex)
        {
            if (!IsDestroyed)
            {
                // Ignored on destroyed objects; the start is passed to every child.
                try { if (OnSpineAnimStart != null) OnSpineAnimStart(trackIndex); }
                catch (Exception e) { GameCore.LogErr("OnSpineAnimStart script exception: {0} in object '{1}'", e, Id); }
                if (ChildObjectListFront != null)
                    for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                        ChildObjectListFront[ind].DoOnSpineAnimStart(trackIndex);
                if (ChildObjectListBack != null)
                    for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                        ChildObjectListBack[ind].DoOnSpineAnimStart(trackIndex);
            }
        }

        internal void DoOnSpineAnimEnd(int trackIndex)
        {
            if (!IsDestroyed)
            {
                try { if (OnSpineAnimEnd != null) OnSpineAnimEnd(trackIndex); }
                catch (Exception e) { GameCore.LogErr("OnSpineAnimEnd script exception: {0} in object '{1}'", e, Id); }
                if (ChildObjectListFront != null)
                    for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                        ChildObjectListFront[ind].DoOnSpineAnimEnd(trackIndex);
                if (ChildObjectListBack != null)
                    for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                        ChildObjectListBack[ind].DoOnSpineAnimEnd(trackIndex);
            }
        }
        internal void DoOnSpineAnimCompleted(int trackIndex, int loopCount)
        {
            if (!IsDestroyed)
            {
                // Completion is passed only to children driven by the same Spine renderer.
                try { if (OnSpineAnimCompleted != null) OnSpineAnimCompleted(trackIndex, loopCount) ; }
                catch (Exception e) { GameCore.LogErr("OnSpineAnimCompleted script exception: {0} in object '{1}'", e, Id); }
                if (ChildObjectListFront != null)
                    for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    {
                        GameObject o = ChildObjectListFront[ind];
                        if (o.GetCurrentSpineRenderer() == GetCurrentSpineRenderer())
                            o.DoOnSpineAnimCompleted(trackIndex, loopCount);
                    }
                if (ChildObjectListBack != null)
                    for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    {
                        GameObject o = ChildObjectListBack[ind];
                        if (o.GetCurrentSpineRenderer() == GetCurrentSpineRenderer())
                            o.DoOnSpineAnimCompleted(trackIndex, loopCount);
                    }
            }
        }
        public void AddScore(int addScore = -1)
        {
            // -1 uses the data's score; the result is scaled by the score factor and truncated.
            if (addScore == -1)
                addScore = PartData.Score;
            int s = (int)(addScore * FactorManager.ScoreFactor);
            if (s != 0)
            {
                GameJnG.LevelScore += s;
                // Small scores show no particle; parallax layers place the particle in main-layer
                // coordinates, and large scores show a warning text instead.
                if (addScore >= (10f * FactorManager.ScoreFactor))
                {
                    if (MyLayer.ScrollFactor != Vector2.One)
                        MyLevel.AddScoreParticle(s, Position + MyCamera.Position * (Vector2.One - MyLayer.ScrollFactor));
                    else if (s < (2000f * FactorManager.ScoreFactor))
                        MyLevel.AddScoreParticle(s, Position);
                    else
                    {
                        string text = TextBundle.GetText("hud_warning_score");
                        text = text.Replace("@score", Utils.FormatBigNumber(s));
                        MyLevel.AddWarningText(text, new Color(255, 255, 0), true);
                    }
                }
            }
        }
        public void IncreaseLevelStatsAsKill()
        {
            GameObject main = GetMainPart();
            // Scoring applies while the main part still counts; only the main part raises
            // achievements and clears the flag.
            if (main.IsInLevelStats)
            {
                AddScore();
                if (IsMainPart)
                {
                    AchievementCountTypeEnum achType = AchievementManager.GetAchievementKillCountType(main);
                    if (achType != AchievementCountTypeEnum.Unknown)
                        GameJnG.AchievementManager.RaiseLevelAchievedCount(achType);
                    IsInLevelStats = false;
                }
            }
        }
        public void Kill()
        {
            if (!IsDestroyed && !IsKilled)
            {
                // Kill flags and zeroes HP before scripts run, so handlers see a killed object.
                IsKilled = true;
                CurrentHP = 0;
                IncreaseLevelStatsAsKill();
                try { if (OnKill != null) OnKill(); }
                catch (Exception e) { GameCore.LogErr("OnKill script exception: {0} in object '{1}'", e, Id); }
                MyLevel.DoOnObjectKill(this);
                // If a handler gave a child part HP back, that HP is forwarded to the main part as
                // damage.
                if (CurrentHP > 0 && !IsMainPart)
                    GetMainPart().Hit(CurrentHP, LastDamageType, LastHittingObject);
                // Children are killed only while this part is attached and its data asks for it.
                if (!IsDetached && PartData.KillChildren)
                    KillChildren();
                CancelHitEffectWithChildren(this);
                if (LastHittingObject != null && LastHittingObject.MyHero != null)
                    LastHittingObject.MyHero.AddMana(1, LastHittingObject.WorldPosition, false);
                // Destruction comes last, after scoring, scripts and mana.
                if (_destroyOnKill)
                    Destroy();
            }
        }
        public void KillChildren()
        {
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count - 1; i >= 0; i--)
                {
                    GameObject o = ChildObjectListFront[i];
                    // Children without data are killed; others only when they stay attached on
                    // parent destroy and their data asks to die with the parent.
                    if (o.PartData == null || (!o.PartData.DetachOnParentDestroy && o.PartData.KillWithParent))
                        o.Kill();
                }
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count - 1; i >= 0; i--)
                {
                    GameObject o = ChildObjectListBack[i];
                    if (o.PartData == null || (!o.PartData.DetachOnParentDestroy && o.PartData.KillWithParent))
                        o.Kill();
                }
        }
        #region Drawing
        private void DrawRestore(SpriteBatch spriteBatch)
        {
            // Restores shader parameters and restarts the sprite batch after another batch was
            // used.
            GameCore.EffectLight.SetLightFactor(MyLayer, PartData.LightFactor);
            GameCore.EffectLight.SetHitFactor(HitEffectTimer * Options.HitEffectFactor);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, GameCore.RasterizerState,
                GameCore.GetRenderEffect(MyLayer), DrawMatrix);
        }
        public virtual void Draw(SpriteBatch spriteBatch)
        {
            // Disabled, hidden and out-of-level-of-detail objects draw nothing; hidden trigger
            // objects wait until triggered.
            if (!IsEnabled || !IsVisible || !IsInLOD ||
                (!GameCore.IsEditorEnabled && !IsTriggerFree && TriggerPointMode == TriggerPointModeEnum.Hidden))
                return;
            Debug.DebugInfo.CurrentLayer.ObjectDraws++;
            // Back strip lines, back particles and back children draw first, behind the object.
            if (_stripLineListBack != null && _stripLineListBack.Count > 0)
            {
                GameCore.TriangleBatchTextured.Begin(BlendState.AlphaBlend, DrawMatrix, SamplerState.LinearWrap);
                for (int i = _stripLineListBack.Count - 1; i >= 0; i--)
                {
                    StripLine sl = _stripLineListBack[i];
                    if (!sl.IsDestroyed)
                    {
                        sl.Draw(GameCore.TriangleBatchTextured);
                        Debug.DebugInfo.CurrentLayer.ObjectStrips++;
                    }
                    else
                    {
                        GameCore.Allocator.DeleteStripLine(sl);
                        _stripLineListBack.RemoveAt(i);
                    }
                }
                GameCore.TriangleBatchTextured.End();
            }
            if (ParticleListBack != null)
            {
                Particle.DrawParticleList(MyLayer, ParticleListBack);
                Debug.DebugInfo.CurrentLayer.ObjectParticleLists++;
                if (PartData != null)
                    GameCore.EffectLight.SetLightFactor(MyLayer, PartData.LightFactor);
            }
            if (ChildObjectListBack != null)
                foreach (GameObject o in ChildObjectListBack)
                    o.Draw(spriteBatch);
            // Polygons need their own batch, so the sprite batch is ended and restored afterwards.
            if (PolygonRenderer != null)
            {
                spriteBatch.End();
                GameCore.TriangleBatchTextured.End();
                GameCore.TriangleBatchTextured.Begin(DataUtils.BlendMode2State(PartData.BlendMode), DrawMatrix,
                    PolygonRenderer.Data.SamplerState, PartData.LightFactor);
                GameCore.EffectLightBasic.SetHitFactor(HitEffectTimer * Options.HitEffectFactor);
                // In the editor, disabled editor sets are drawn at a third of their color.
                if (GameCore.IsEditorEnabled && GameCore.Editor.DarkDisabledEditorSets && PartData != null &&
                    !GameCore.Editor.IsEditorSetEnabled(PartData.EditorSet))
                    PolygonRenderer.SetColor(Color.R / 3, Color.G / 3, Color.B / 3, Color.A);
                else
                    PolygonRenderer.SetColor(Color.R, Color.G, Color.B, Color.A);
                PolygonRenderer.Draw(GameCore.TriangleBatchTextured);
                Debug.DebugInfo.CurrentLayer.ObjectPolygons++;
                GameCore.TriangleBatchTextured.End();
                DrawRestore(spriteBatch);
            }
            // Spine skeletons draw outside the sprite batch with the world matrix.
            if (SpineRenderer != null)
            {
                spriteBatch.End();
                if (GameCore.IsEditorEnabled && GameCore.Editor.DarkDisabledEditorSets && PartData != null &&
                    !GameCore.Editor.IsEditorSetEnabled(PartData.EditorSet))
                    SpineRenderer.SetColor(Color.R / 3, Color.G / 3, Color.B / 3, Color.A);
                else
                    SpineRenderer.SetColor(Color.R, Color.G, Color.B, Color.A);
                SpineRenderer.Draw(WorldMatrix, PartData.LightFactor);
                Debug.DebugInfo.CurrentLayer.ObjectSpines++;
                DrawRestore(spriteBatch);
            }
            // Sprites draw only when the object is neither a light nor a shadow.
            if (PartData != null && PartData.LightOrShadow == 0 && SpriteRenderer != null)
            {
                if (GameCore.IsEditorEnabled && GameCore.Editor.DarkDisabledEditorSets && !GameCore.Editor.IsEditorSetEnabled(PartData.EditorSet))
                    SpriteRenderer.Color = new Color(Color.R / 3, Color.G / 3, Color.B / 3, Color.A);
                else
                    SpriteRenderer.Color = Color;
                // The batch restarts when shader parameters change, except for additive blending.
                if (HitEffectTimer != GameCore.EffectLight.HitFactor ||
                    PartData.LightFactor != GameCore.EffectLight.LightFactor ||
                    GameCore.EffectLight.ShadowFactor != MyLayer.ShadowMapFactor * GameCore.EffectLight.LightFactor)
                    if (SpriteRenderer.Atlas.GetCurentBlendMode(spriteBatch, PartData.BlendMode) != BlendModeEnum.Additive)
                    {
                        spriteBatch.End();
                        DrawRestore(spriteBatch);
                    }
                SpriteRenderer.Draw(WorldTransformation, spriteBatch, PartData.BlendMode);
                Debug.DebugInfo.CurrentLayer.ObjectSprites++;
            }
            if (OnDraw != null)
                OnDraw(spriteBatch);
            // Main parts draw front children before their front strip lines and particles; child
            // parts draw theirs after.
            if (IsMainPart && ChildObjectListFront != null)
                foreach (GameObject o in ChildObjectListFront)
                    o.Draw(spriteBatch);
            if (_stripLineListFront != null && _stripLineListFront.Count > 0)
            {
                GameCore.TriangleBatchTextured.Begin(BlendState.AlphaBlend, DrawMatrix, SamplerState.LinearWrap);
                for (int i = _stripLineListFront.Count - 1; i >= 0; i--)
                {
                    StripLine sl = _stripLineListFront[i];
                    if (!sl.IsDestroyed)
                    {
                        sl.Draw(GameCore.TriangleBatchTextured);
                        Debug.DebugInfo.CurrentLayer.ObjectStrips++;
                    }
                    else
                    {
                        GameCore.Allocator.DeleteStripLine(sl);
                        _stripLineListFront.RemoveAt(i);
                    }
                }
                GameCore.TriangleBatchTextured.End();
            }
            if (ParticleListFront != null && ParticleListFront.Count > 0)
            {
                spriteBatch.End();
                // Front particles draw in a fresh batch.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null,
                    GameCore.RasterizerState, GameCore.GetRenderEffect(MyLayer), DrawMatrix);
                Particle.DrawParticleList(MyLayer, ParticleListFront);
                Debug.DebugInfo.CurrentLayer.ObjectParticleLists++;
            }
            if (!IsMainPart && ChildObjectListFront != null)
                foreach (GameObject o in ChildObjectListFront)
                    o.Draw(spriteBatch);
        }
        #endregion

        #endregion

        #region Misc
        public void IgnoreCollisionWith(GameObject go)
        {
            // Needs bodies on both objects.
            if (RigidBody != null && go != null && go.RigidBody != null)
                RigidBody.IgnoreCollisionWith(go);
        }
        public void RestoreCollisionWith(GameObject go)
        {
            if (RigidBody != null && go != null && go.RigidBody != null)
                RigidBody.RestoreCollisionWith(go);
        }
        public void RestoreCollisionWithAll()
        {
            if (RigidBody != null)
                RigidBody.RestoreCollisionWithAll();
        }
        public void SetColor(int r, int g, int b, int a = 255)
        {
            SetColor(new Color(r, g, b, a));
        }
        public void SetColor(Color color)
        {
            // The Spine renderer follows the color.
            Color = color;
            if (SpineRenderer != null)
                SpineRenderer.SetColor(Color.R, Color.G, Color.B, Color.A);
        }
        public void SetColor(Color color, int alpha)
        {
            Color = new Color(color, alpha);
            if (SpineRenderer != null)
                SpineRenderer.SetColor(Color.R, Color.G, Color.B, alpha);
        }
        public void SetAlphaToAll(byte a)
        {
            SetColor(new Color(Color.R, Color.G, Color.B, a));
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    ChildObjectListFront[ind].SetAlphaToAll(a);
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    ChildObjectListBack[ind].SetAlphaToAll(a);
        }
        public void SetColorToAll(int? r, int? g, int? b, int? a = null)
        {
            // Null components keep their current values.
            SetColor(r ?? Color.R, g ?? Color.G, b ?? Color.B, a ?? Color.A);
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    ChildObjectListFront[ind].SetColorToAll(r, g, b, a);
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    ChildObjectListBack[ind].SetColorToAll(r, g, b, a);
        }
        public void SetColor(int? r, int? g = null, int? b = null, int? a = null)
        {
            SetColor(r ?? Color.R, g ?? Color.G, b ?? Color.B, a ?? Color.A);
        }
        public void ChangeColor(int deltaR, int deltaG = 0, int deltaB = 0, int deltaA = 0)
        {
            // Components are clamped: R 250 plus 10 gives 255.
            SetColor((byte)Utils.Clamp(Color.R + deltaR, 0, 255),
                (byte)Utils.Clamp(Color.G + deltaG, 0, 255),
                (byte)Utils.Clamp(Color.B + deltaB, 0, 255),
                (byte)Utils.Clamp(Color.A + deltaA, 0, 255));
        }

        /// <summary>
        /// Get world position of offset (x,y) given in object space.
        /// </summary>
        /// <param name="x">distance from center of object</param>
        /// <param name="y">distance from center of object</param>
        /// <returns></returns>
        public Vector2 GetWorldOffset(float x, float y)
        {
            // Transforms an object-space offset into the world.
            return Vector2.Transform(new Vector2(x, y), WorldMatrix);
        }
        /// <summary>
        /// Get world position of target object. This is usefull for behaviors aiming
        /// and weaponing.
        /// </summary>
        /// <returns></returns>
        public Vector2 GetTargetWorldPosition()
        {
            // Aim point of this part in the world.
            return Vector2.Transform(PartData.TargetOffset, WorldMatrix);
        }

        public string GetHierarchyId()
        {
            // Builds ids from the root down, skipping parents without data: "body/arm/hand".
            string res = Id;
            GameObject parent = ParentObject;
            while (parent != null)
            {
                if (parent.PartData != null)
                    res = parent.Id + "/" + res;
                parent = parent.ParentObject;
            }
            return res;
        }
        public void SwapFlip(bool horizontal, bool vertical)
        {
            // SwapFlip negates the chosen axes; SetFlip sets their sign absolutely: scale (-2,1)
            // with SetFlip(false,false) becomes (2,1).
            SetScale(Scale.X * (horizontal ? -1 : 1), Scale.Y * (vertical ? -1 : 1));
        }
        public void SetFlip(bool horizontal, bool vertical)
        {
            SetScale(Math.Abs(Scale.X) * (horizontal ? -1 : 1), Math.Abs(Scale.Y) * (vertical ? -1 : 1));
        }
        public void UpdateFrameRectByPolygon()
        {
        }
        /// <summary>
        /// Set by data or if empty set to 100% of main part.
        /// </summary>
        public void SetMaxHPByData()
        {
            // Without its own MaxHP a part takes a share of the main part's, truncated: main 200
            // at 0.25 gives 50.
            if (PartData.MaxHP <= 0)
                MaxHP = (int)(GetMainPart().MaxHP * PartData.HPMainPercentage);
            else
                MaxHP = PartData.MaxHP;
        }
        public void SetLayer(Layer layer)
        {
            // The layer is set on the whole subtree.
            MyLayer = layer;
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count, ind = 0; ind < i; ind++)
                    ChildObjectListFront[ind].SetLayer(layer);
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count, ind = 0; ind < i; ind++)
                    ChildObjectListBack[ind].SetLayer(layer);
        }
        public void ConnectBySpineData(global::Spine.BoneData spineBoneData)
        {
            // The search starts at the parent when this part owns a renderer and is not the main
            // part, then climbs to the first part with a Spine renderer.
            GameObject whre = SpineRenderer != null && !IsMainPart ? ParentObject : this;
            while (whre != null && whre.SpineRenderer == null)
                whre = whre.ParentObject;
            if (whre != null)
                whre.ConnectObjectToSpineBone(this, spineBoneData.Name);
            else if (SpineRenderer != null)
                ConnectObjectToSpineBone(this, spineBoneData.Name);
            else
                GameCore.LogErr("Unable to connect to Spine bone '{0}'", spineBoneData.Name);
        }
        #endregion
        #region PartData
        /// <summary>
        /// Creating object without children
        /// </summary>
        /// <param name="data">Object data</param>
        /// <param name="bCreateRigidBody">Create rigid body</param>
        /// <param name="parentObject">Object to be child as</param>
        /// <param name="baseId">Alternative ID if data is generic. Example: PartPointer class</param>
        /// <returns></returns>
        public static GameObject CreateByPartDataSimple(PartData data, bool bCreateRigidBody = true,
            GameObject parentObject = null, string baseId = null)
        {
            // Creates at the origin with unit scale and no rotation.
            return CreateByPartData(data, parentObject, baseId, Vector2.Zero, Vector2.One, 0, 0, null, bCreateRigidBody, null);
        }
        public static GameObject CreateByPartData(PartData data, GameObject parentObject, string baseId,
            Vector2 pos, Vector2 scale, float rotation, int zorder = 0,
            PartMap creatorMap = null, bool bCreateRigidBody = true, Layer layer = null)
        {
            // Null data is logged and returns null.
            GameObject res = null;
            if (data != null)
                res = GameCore.Allocator.GetGameObject();
            else
            {
                GameCore.LogErr("Unable to create object by part data - data is null");
                return null;
            }
            res.PartData = data;
            res.IsRotationFixed = data.IsRotationFixed;
            if (data.SpineData != null)
                res.CreateSpineRenderer(data.SpineData);
            // The layer comes from the parent, the given layer, or the current level's layer.
            if (parentObject != null)
            {
                res.MyLayer = parentObject.MyLayer;
                res.ParentObject = parentObject;
            }
            else if (layer != null)
                res.MyLayer = layer;
            else
                res.MyLayer = GameCore.CurrentLevel.CurrentLayer;
            // Data lifetimes with a non-negative start get a random lifetime from their range.
            if (data.LifeTime.From >= 0)
                res.LifeTime = data.LifeTime.GetRandom();
            res.DifficultyRange = data.DifficultyRange;
            res.DestroyOnCollision = data.DestroyOnCollision;
            res.SetDestroyOnKill(data.DestroyOnKill, false);
            res.PathSpeed = data.PathSpeed;
            res.PathFollowMode = data.PathFollowMode;
            res.ActiveMode = data.ActiveMode;
            res.ColorMode = data.PartColorMode;
            // HP is set after the parent, so shared HP uses the main part.
            res.SetMaxHPByData();
            if (!res.IsImmortal)
                res.CurrentHP = res.MaxHP;
            res.Damage = data.Damage;
            res.DamageType = data.DamageType;
            res.HitOnCollision = data.HitOnCollision;
            if (data.EmitterData != null)
            {
                ParticleEmitter emi = res.CreateEmitter(data.EmitterData);
                if (emi != null && data.EmitterParticleSpace != ParticleSpace.Undefined)
                    emi.Space = data.EmitterParticleSpace;
            }
            // Behaviors without a type are skipped; failures are logged.
            if (data.BehaviorDataList != null)
                foreach (BehaviorData b in data.BehaviorDataList)
                    if (b.MyType != null)
                        if (res.AddBehaviorScript(b) == null)
                            GameCore.LogErr(string.Format("Unable to add behavior '{0}' for object '{1}'",
                                data.Id, res.Id));
            if (data.PolygonData != null)
                res.CreatePolygonRenderer(data.PolygonData);
            if (data.SpineBoneData != null)
                res.ConnectBySpineData(data.SpineBoneData);
            res.IsMovable = data.IsMovable;
            res.PathSpeed = data.PathSpeed;
            res.CreatePhysBody = bCreateRigidBody;
            res.PhysClass = data.PhysClass;
            res.TargetClass = data.TargetClass;
            res.DestroyOutOfView = data.DestroyOutOfView;
            res.DestroyOutOfLevel = data.DestroyOutOfLevel;
            // Data frames set the pivot at half their size.
            if (data.FrameRect.Width > 0) // backward compatibility
                res._framePivot = new Vector2(data.FrameRect.Width / 2, data.FrameRect.Height / 2);
            res.SetPosition(pos);
            res.SetScale(scale);
            res.SetRotation(rotation);
            res.ZOrder = zorder;
            // Children are built before this object's state, so their states apply first.
            foreach (PartData c in data.ChildList)
                res.CreateChildByPartData(c, bCreateRigidBody);
            PartState partState;
            // In the editor the editor state wins; otherwise the init state, falling back to the
            // default state with a logged error.
            if (GameCore.IsEditorEnabled && res.PartData.EditorStateId != null &&
                res.PartData.PartStates.TryGetValue(res.PartData.EditorStateId, out partState))
                res.ApplyPartState(partState);
            else if (res.PartData.PartStates.TryGetValue(res.PartData.InitStateId, out partState))
                res.ApplyPartState(partState);
            else
            {
                GameCore.LogErr("Unable to find init state '{0}' for object '{1}'", res.PartData.InitStateId, res.Id);
                res.ApplyPartState(res.PartData.DefaultPartState);
            }
            res.UpdateVisibilityRect();
            return res;
        }
        public void CreateRigidBodyByPoygonRenderer()
        {
            // Needs a polygon renderer whose data asks for a body, and a physics layer.
            if (PolygonRenderer == null || PartData.PolygonData == null || !PartData.PolygonData.CreatePhysBody ||
                !CreatePhysBody || MyLayer == null || !MyLayer.UsePhysics)
                return;
            if (RigidBody != null)
                RigidBody.RemoveFixtures();
            else
                CreateRigidBody();
            // Vertices form a strip; each step of 2 builds a quad from four vertices: six vertices
            // give quads 0-3 and 2-5.
            for (int i = 0; i < PolygonRenderer.VertexList.Count - 3; i += 2)
            {
                FarseerPhysics.Common.Vertices vertices = new FarseerPhysics.Common.Vertices();
                vertices.Add(FarseerPhysics.ConvertUnits.ToSimUnits(PolygonRenderer.VertexList[i].Position) * WorldScale);
                vertices.Add(FarseerPhysics.ConvertUnits.ToSimUnits(PolygonRenderer.VertexList[i + 1].Position) * WorldScale);
                vertices.Add(FarseerPhysics.ConvertUnits.ToSimUnits(PolygonRenderer.VertexList[i + 2].Position) * WorldScale);
                vertices.Add(FarseerPhysics.ConvertUnits.ToSimUnits(PolygonRenderer.VertexList[i + 3].Position) * WorldScale);
                RigidBody.AddPolygon(vertices);
            }
        }
        public void SwitchSharedChildren(GameObject toObject)
        {
            // Shared children move backwards so removal keeps indexes valid; back children keep
            // negative z-order.
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count - 1; i >= 0; i--)
                {
                    GameObject child = ChildObjectListFront[i];
                    if (child.PartData.IsSharedOnSwitch)
                        toObject.AddChildRelative(child);
                }
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count - 1; i >= 0; i--)
                {
                    GameObject child = ChildObjectListBack[i];
                    if (child.PartData.IsSharedOnSwitch)
                        toObject.AddChildRelative(child, 0, 0, -1);
                }
        }
        /// <summary>
        /// Detach child toLayer
        /// </summary>
        /// <param name="child"></param>
        /// <param name="toLayer"></param>
        /// <param name="bRestoreClass"></param>
        public void DetachChild(GameObject child, Layer toLayer, bool bRestoreClass)
        {
            // The child's world transform becomes its new parentless transform.
            child.ResetPrecalculations();
            Transformation tr = child.WorldTransformation;
            RemoveChild(child);
            child.SetPhysicsTransformation(tr);
            // Optionally restores data classes, then revives the child and adds it to the layer's
            // lists.
            if (bRestoreClass)
                child.SetHitAndTargetClass(child.PartData.PhysClass, child.PartData.TargetClass);
            child.IsKilled = false;
            if (toLayer != null)
            {
                toLayer.AddGameObject(child, -1);
                toLayer.VisibleGameObjectList.Add(child);
            }
        }
        private void DetachChildInEditor(GameObject child)
        {
            child.ResetPrecalculations();
            // Copies the world transform before the child leaves the tree, then removes it at
            // once.
            Transformation tr = new Transformation(child.WorldTransformation);
            RemoveChildImediately(child);
            child.SetPhysicsTransformation(tr);
            child.SetHitAndTargetClass(child.PartData.PhysClass, child.PartData.TargetClass);
        }
        public void DetachChildrenInEditor()
        {
            // Children are detached backwards so removal keeps indexes valid.
            if (ChildObjectListBack != null)
                for (int i = ChildObjectListBack.Count - 1; i >= 0; i--)
                    DetachChildInEditor(ChildObjectListBack[i]);
            if (ChildObjectListFront != null)
                for (int i = ChildObjectListFront.Count - 1; i >= 0; i--)
                    DetachChildInEditor(ChildObjectListFront[i]);
        }
        #endregion

        #region Debug
        public void LogErr(string message, params object[] args)
        {
            // Prefixes the message with id, layer and main part position.
            GameCore.LogErr(string.Format("Error in object '{0}' in layer '{1}' at {2}, {3}: {4}", Id, MyLayer != null
                ? MyLayer.Id : "none", GetMainPart().Position.X, GetMainPart().Position.Y, message), args);
        }
        public static GameObject CreateSimilarObject(GameObject go, PartData partData, Layer layer, Vector2 newPosition)
        {
            GameObject newO = null;
            // Only objects with data are copied, with local scale and rotation.
            if (go.PartData != null)
                newO = layer.CreateObjectByPartData(partData,
                    newPosition, go.Scale, go.Rotation, go.ZOrder, go.CreatePhysBody);
            if (newO != null)
            {
                newO.SetColor(go.Color);

                // Copy editor attributes:
                newO.IsLevelObject = go.IsLevelObject;
                newO.OldPosition = go.WorldPosition;
                newO.DifficultyRange = go.DifficultyRange;
                newO.ForPlayerCount = go.ForPlayerCount;
                newO.ZOrder = go.ZOrder;
                newO.TriggerPointMode = go.TriggerPointMode;
            }
            return newO;
        }
        public static GameObject CloneObject(GameObject go, Layer layer, Vector2 newPosition, bool bMovePath)
        {
            GameObject newO = CreateSimilarObject(go, go.PartData, layer, newPosition);
            if (newO != null)
            {
                if (go.MyPath != null)
                {
                    // The cloned path moves so its first control point lands on the new object.
                    newO.MyPath = go.MyPath.Clone(newO, -1);
                    if (bMovePath && go.MyPath.ControlPointList.Count > 0)
                        newO.MyPath.Move(newO.WorldTransformation.Position - go.MyPath.ControlPointList[0]);
                }
                if (go.PolygonRenderer != null && !go.PolygonRenderer.IsAutogenerated)
                    newO.PolygonRenderer = go.PolygonRenderer.Copy(newO);
                if (go.MyTimeLine != null)
                {
                    newO.MyTimeLine = go.MyTimeLine.Clone(newO, -1);
                    newO.SetCurrentTimeLine(newO.MyTimeLine);
                }
                // The trigger point moves by the same offset: old (100,0), trigger (500,0), new
                // (300,0) gives (700,0).
                if (go.TriggerPoint != Vector2.Zero)
                    newO.TriggerPoint = (go.TriggerPoint + newO.WorldPosition) - go.WorldPosition;
            }
            return newO;
        }

        public static void DebugPrint(GameObject go, int childLevel)
        {
            if (go == null)
                return;
            // Logs the tree with one space of indent per level.
            GameCore.Log("{0}{1}", new string(' ', childLevel), go.Id);
            if (go.GetCurrentSpineRenderer() != null)
                GameCore.Log("{0}  SR: {1}", new string(' ', childLevel), go.GetCurrentSpineRenderer().Skeleton.Data.Name);
            go.ChildObjectListFront?.ForEach(child => DebugPrint(child, childLevel + 1));
            go.ChildObjectListBack?.ForEach(child => DebugPrint(child, childLevel + 1));
        }
        /// <summary>
        /// Writes [main=id] or an indented [part=id], the emitter, behaviors with their parameters,
        /// children back then front, then [end].
        /// </summary>
        public List<string> SaveToLines(int childLevel)
        {
            List<string> res = new List<string>();
            string childStr = "";
            for (int i = 0; i < childLevel; i++)
                childStr += '\t';
            if (IsMainPart)
                res.Add(string.Format("[main={0}]", Id));
            else
            {
                res.Add("");
                res.Add(string.Format("{0}[part={1}]", childStr, Id));
            }
            if (Emitter != null)
                res.Add(string.Format("\t{0}emitter={1}", childStr, Emitter.Data.Id));
            if (!Utils.IsNullOrEmpty(PartData.BehaviorDataList))
            {
                res.Add("");
                for (int i = 0; i < PartData.BehaviorDataList.Count; i++)
                {
                    BehaviorData data = PartData.BehaviorDataList[i];
                    res.Add(string.Format("\t{0}behavior={1}", childStr, data.Id));
                    if (data.ParametersInternal != null)
                        foreach (var v in data.ParametersInternal)
                        {
                            string vs = "";
                            // Float and string parameters are joined with commas; parameters
                            // without values are written as "???".
                            if (v.Value._floats != null)
                                for (int i2 = 0; i2 < v.Value._floats.Length; i2++)
                                {
                                    if (i2 > 0)
                                        vs += ",";
                                    vs += v.Value._floats[i2];
                                }
                            else if (v.Value._strings != null)
                                for (int i2 = 0; i2 < v.Value._strings.Length; i2++)
                                {
                                    if (i2 > 0)
                                        vs += ",";
                                    vs += v.Value._strings[i2];
                                }
                            else
                                vs = "???";
                            res.Add(string.Format("\t\t{0}${1}={2}", childStr, v.Key, vs));
                        }
                }
            }
            if (ChildObjectListBack != null)
                for (int i = 0; i < ChildObjectListBack.Count; i++)
                    res.AddRange(ChildObjectListBack[i].SaveToLines(childLevel + 1));
            if (ChildObjectListFront != null)
                for (int i = 0; i < ChildObjectListFront.Count; i++)
                    res.AddRange(ChildObjectListFront[i].SaveToLines(childLevel + 1));
            res.Add(string.Format("{0}[end]", childStr));
            return res;
        }
        public override string ToString()
        {
            // Returns the id.
            return Id;
        }
        #endregion
    }
}
