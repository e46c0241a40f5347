namespace SyreVel
{
    /// <summary>
    /// Defines object activition mode.
    /// </summary>
    public enum ActiveModeEnum
    {
        /// <summary>
        /// Normaly activate or deactivate objects depends on their activation times.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Objects are always active, it doesn't matter of their activation times.
        /// </summary>
        AlwaysActive,

        /// <summary>
        /// Never deactivate objects, not even if they are not in the level range.
        /// </summary>
        NeverDeactivate,

        /// <summary>
        /// Objects with link never activate by fly in or move, only by link.
        /// </summary>
        NotActivateByLink,
    }

    /// <summary>
    /// Defines alignment direction of graphical objects.
    /// </summary>
    public enum Align
    {
        /// <summary>
        /// Texture start is the object center.
        /// </summary>
        Center,

        /// <summary>
        /// Texture start is the object top left corner.
        /// </summary>
        TopLeft,

        /// <summary>
        /// Texture start is the object top center side.
        /// </summary>
        TopCenter,

        /// <summary>
        /// Texture start is the object top right corner.
        /// </summary>
        TopRight,

        /// <summary>
        /// Texture start is the object right center side.
        /// </summary>
        RightCenter,

        /// <summary>
        /// Texture start is the object bottom right corner.
        /// </summary>
        BottomRight,

        /// <summary>
        /// Texture start is the object bottom center side.
        /// </summary>
        BottomCenter,

        /// <summary>
        /// Texture start is the object bottom left corner.
        /// </summary>
        BottomLeft,

        /// <summary>
        /// Texture start is the object left center side.
        /// </summary>
        LeftCenter,
    }

    /// <summary>
    /// Defines animation state of objects.
    /// </summary>
    public enum AnimStateEnum
    {
        /// <summary>
        /// Not defined.
        /// </summary>
        Unknown,

        /// <summary>
        /// Animation plays forward.
        /// </summary>
        Forward,

        /// <summary>
        /// Animation plays backward.
        /// </summary>
        Backwards,

        /// <summary>
        /// Animation is at the last frame.
        /// </summary>
        LastReached,

        /// <summary>
        /// Animation is at the start.
        /// </summary>
        Start,
    }

    /// <summary>
    /// Defines alignment of text objects.
    /// </summary>
    public enum TextAlign
    {
        /// <summary>
        /// Left.
        /// </summary>
        Left,

        /// <summary>
        /// Right.
        /// </summary>
        Right,

        /// <summary>
        /// Center.
        /// </summary>
        Center,
    }

    /// <summary>
    /// Defines blending mode used on particle rendering.
    /// </summary>
    public enum BlendModeEnum
    {
        /// <summary>
        /// Default.
        /// </summary>
        Default = -1,

        /// <summary>
        /// All particles have normal blend.
        /// </summary>
        Normal,

        /// <summary>
        /// All particles have additive blend.
        /// </summary>
        Additive,

        /// <summary>
        /// Particles have random normal or additive blend.
        /// </summary>
        Random,

        /// <summary>
        /// Particles are shown by turn with normal and additive blend.
        /// </summary>
        Alternate,
    }

    /// <summary>
    /// Determines how to change the rotation of the object along its path.
    /// </summary>
    public enum RotationMode
    {
        /// <summary>
        /// Object is rotated by its origin.
        /// </summary>
        Fixed = 0,

        /// <summary>
        /// Object is inherit rotation from parent.
        /// </summary>
        Parent = 1,

        /// <summary>
        /// Object is rotated by its own velocity.
        /// </summary>
        ByVelocity = 2,

        /// <summary>
        /// Object's rotation is computed from resulting velocity of object and it's parent.
        /// </summary>
        ByVelocityContinual = 3,

        /// <summary>
        /// Object is rotated by its parent velocity.
        /// </summary>
        ByParentVelocity = 4,
    }

    /// <summary>
    /// Defines color mode used to rendering of particles.
    /// </summary>
    public enum ColorMode
    {
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Color is set by own value.
        /// </summary>
        Local = 0,

        /// <summary>
        /// Color is set by parent color (source object).
        /// </summary>
        ParentRGBA,

        /// <summary>
        /// Color inherited by source object (same with LocalRGBA, but color is multiplied by alpha).
        /// </summary>
        ParentRGBA2,

        /// <summary>
        /// Alpha is set by parent color or the emitter will follow alpha of source object.
        /// </summary>
        ParentAlpha,

        /// <summary>
        /// Color is set by parent color (source object). Alpha is from original color.
        /// </summary>
        ParentRGB,

        /// <summary>
        /// Color is set by parent color (source object) - but only alpha channel is used from particle
        /// the color is multiplied then by main particle alpha.
        /// </summary>
        MainAlpha,
    }

    /// <summary>
    /// Defines what should happen with particles when source object is destroyed.
    /// </summary>
    public enum ParticleDestroyModeEnum
    {
        /// <summary>
        /// Nothing will happen. Particles stay active until their lives are zero.
        /// </summary>
        None = 0,

        /// <summary>
        /// Particles are destroyed same with source object if it get's destroyed.
        /// </summary>
        DestroyWithParent,

        /// <summary>
        /// Particles are stop getting new particles. Old particles live as usual.
        /// Particle emitter itself is not killed.
        /// </summary>
        StopWithParent,

    }

    /// <summary>
    /// Defines how the particle compensate position when the level is scrolling and object are inactive.
    /// </summary>
    public enum CompensateScrollingModeEnum
    {
        /// <summary>
        /// Compensate by level value mode. (old versions).
        /// </summary>
        ByLevel = 0,

        /// <summary>
        /// Normal, compensate the whole level scrolling.
        /// </summary>
        Normal = 1,

        /// <summary>
        /// Full, compensate any speed.
        /// </summary>
        Full,
        /// <summary>
        /// Do not compensate anything.
        /// </summary>
        Never,

        /// <summary>
        /// Compensate parent throw velocity.
        /// </summary>
        ParentThrowVelocity,
    }

    /// <summary>
    /// Defines shape of particle emitter.
    /// </summary>
    public enum ParticleEmitterShapeEnum
    {
        /// <summary>
        /// Emmits particles in given rectangle.
        /// </summary>
        Rectangle = 0,

        /// <summary>
        /// Emmits particles in given arc with defined radius.
        /// </summary>
        Arc = 1,
        Point = 2,
    }

    /// <summary>
    /// Defines mode of Switch object when parent is destroyed or killed.
    /// </summary>
    public enum SwitchObjectKillModeEnum
    {
        /// <summary>
        /// Nothing happen.
        /// </summary>
        None,

        /// <summary>
        /// Switch is killed.
        /// </summary>
        Kill,

        /// <summary>
        /// Switch is destroyed.
        /// </summary>
        Destroy,
    }

    /// <summary>
    /// Defines phase of game core data loading.
    /// </summary>
    public enum GCPhase
    {
        /// <summary>
        /// Indetermined.
        /// </summary>
        Undefined,

        /// <summary>
        /// Construct phase.
        /// </summary>
        Construct,

        /// <summary>
        /// Init phase.
        /// </summary>
        Init,

        /// <summary>
        /// Loading of common resources.
        /// </summary>
        Loading,

        /// <summary>
        /// Stuff used for the menu.
        /// </summary>
        Menu,

        /// <summary>
        /// Stuff used for the game.
        /// </summary>
        Game,
    }

    /// <summary>
    /// Defines type of data.
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// All data.
        /// </summary>
        All = 0,

        /// <summary>
        /// Emitter data (particles).
        /// </summary>
        Emitter = 1,

        /// <summary>
        /// Level part.
        /// </summary>
        Part = 2,

        /// <summary>
        /// Atlas data.
        /// </summary>
        Atlas = 3,

        /// <summary>
        /// Spine data.
        /// </summary>
        Spine = 4,

        /// <summary>
        /// Inventory item data.
        /// </summary>
        Item = 5,

        /// <summary>
        /// Path data.
        /// </summary>
        Path = 6,

        /// <summary>
        /// Sound data.
        /// </summary>
        Sound = 7,

    }

    /// <summary>
    /// Defines how the object follows its path.
    /// </summary>
    public enum PathFollowModeEnum
    {
        /// <summary>
        /// No movement, must value -1.
        /// </summary>
        NoMove = -1,

        /// <summary>
        /// Moves acording to path.
        /// </summary>
        Follow = 0,

        /// <summary>
        /// Moves according to path, but can rotate at ths same place.
        /// </summary>
        FreeRotation = 1,

        /// <summary>
        /// Moves acording to path by force, physical object.
        /// </summary>
        Physical = 2,
    }

    /// <summary>
    /// Defines mode of emitter velocity resource usage.
    /// </summary>
    public enum VelocityMode
    {
        /// <summary>
        /// Use value between defined range.
        /// </summary>
        Range,

        /// <summary>
        /// Use value from angle in defined range multiplied by value in value range.
        /// </summary>
        Radial,

        /// <summary>
        /// Velocity within defined range is combined with parent velocity.
        /// </summary>
        ParentRange,

        /// <summary>
        /// Velocity within defined range is combined with parent velocity and angle.
        /// </summary>
        ParentRadial,

        /// <summary>
        /// Velocity is copy from parent condiderd quantity.
        /// </summary>
        ParentVelocity,

        /// <summary>
        /// Velocity inside quantity is used with angle equal to angle of source object velocity.
        /// </summary>
        ParentVelocityAngle,
    }

    /// <summary>
    /// Defines enviroment where is the object placed.
    /// </summary>
    public enum EnvironmentEnum
    {
        /// <summary>
        /// Undefined.
        /// </summary>
        None = 0,

        /// <summary>
        /// Free world.
        /// </summary>
        Air = 1,

        /// <summary>
        /// Water area.
        /// </summary>
        Water = 2,

        /// <summary>
        /// Both air and water.
        /// </summary>
        All = 3,
    }

    /// <summary>
    /// Defines time source scrolling type.
    /// </summary>
    public enum TimeSourceEnum
    {
        /// <summary>
        /// Undefind (default).
        /// </summary>
        Undefind = 0,

        /// <summary>
        /// Time of own object.
        /// </summary>
        ObjectTime = 1,

        /// <summary>
        /// Time of path.
        /// </summary>
        PathTime = 2,

        /// <summary>
        /// Time of timeline (time points).
        /// </summary>
        TimeLineTime = 3,

        /// <summary>
        /// Undefined.
        /// </summary>
        Undefined,
    }

    /// <summary>
    /// Defines type of path point.
    /// </summary>
    public enum PathPointType
    {
        /// <summary>
        /// Points which are real points on path.
        /// </summary>
        EndPoint = 0,

        /// <summary>
        /// Points which are first controll points on path.
        /// </summary>
        ControlPoint1,

        /// <summary>
        /// Points which are second controll points on path.
        /// </summary>
        ControlPoint2,

        /// <summary>
        /// Points with type not match to path points at all.
        /// </summary>
        Wrong,
    }


    /// <summary>
    /// Defines polygon orientation ans generated surface.
    /// </summary>
    public enum PolygonOritentation
    {

        /// <summary>
        /// Towards down.
        /// </summary>
        TopBottom = 0,

        /// <summary>
        /// Towards to left.
        /// </summary>
        RightLeft = 1,

        /// <summary>
        /// Towards to the top.
        /// </summary>
        BottomTop = 2,

        /// <summary>
        /// Towards  to the right.
        /// </summary>
        LeftRight = 3,
    }

    /// <summary>
    /// Defines mode of texture mapping to polygon vertices.
    /// </summary>
    public enum PolygonTextureMappingModeEnum
    {
        /// <summary>
        /// Relative to level - the same as for empty polygon.
        /// </summary>
        RelativeToLevel = 0,

        /// <summary>
        /// Relative to pivot (with some corrections).
        /// </summary>
        RelativeToPivot = 1,

        /// <summary>
        /// Fixed rectangle - the whole polygon is put into texture coordinates range.
        /// </summary>
        FixedRect = 2,

        /// <summary>
        /// The polygon height is scalled to the texture height.
        /// </summary>
        FixedHeight = 3,
        Free = 4,
    }

    namespace Editor
    {
        /// <summary>
        /// Defines how the editor's path tool handles path points.
        /// </summary>
        public enum ToolPathModeEnum
        {
            /// <summary>
            /// Moving controll points.
            /// </summary>
            ControlPoints = 0,

            /// <summary>
            /// Moving event points.
            /// </summary>
            Events = 1,

            /// <summary>
            /// Moving controll points and event points.
            /// </summary>
            ControlPointsAndEvents = 2,
        }
    }

    /// <summary>
    /// Defines texture orientation of level's part layers.
    /// </summary>
    public enum TransformationMode
    {
        /// <summary>
        /// World - default top down.
        /// </summary>
        World = 0,

        /// <summary>
        /// Parent - use parent rotation for transformation (the whole chain rotation is used).
        /// </summary>
        Parent = 1,

        /// <summary>
        /// Parent start - use parent rotation for transformation (only direct parent is used).
        /// </summary>
        ParentStart = 2,
    }

    /// <summary>
    /// Defines physical classes of body (used as bitmask).
    /// LAYERS MAX = 32
    /// </summary>
    public enum PhysClass
    {
        /// <summary>
        /// No collision.
        /// </summary>
        None = 0,
        /// <summary>
        /// Collision with all.
        /// </summary>
        All = 0x7FFFFFFF,
        /// <summary>
        /// Hero class.
        /// </summary>
        Hero = 0x1,
        /// <summary>
        /// Drone class.
        /// </summary>
        Drone = 0x2,
        /// <summary>
        /// Hero sensor class for collecting objects.
        /// </summary>
        HeroSensor = 0x4,
        /// <summary>
        /// Ground enemy class.
        /// </summary>
        EnemyGround = 0x8,
        /// <summary>
        /// Air enemy class.
        /// </summary>
        EnemyAir = 0x10,
        /// <summary>
        /// Human class.
        /// </summary>
        Man = 0x20,
        /// <summary>
        /// Hero gun shot class.
        /// </summary>
        ShotHero = 0x40,
        /// <summary>
        /// Enemy gun shot class.
        /// </summary>
        ShotEnemy = 0x80,
        /// <summary>
        /// Hero bomb class.
        /// </summary>
        BombHero = 0x100,
        /// <summary>
        /// Wreck class.
        /// </summary>
        Wreck = 0x200,
        /// <summary>
        /// Ground class.
        /// </summary>
        Ground = 0x400,
        /// <summary>
        /// Ghost class.
        /// </summary>
        Ghost = 0x800,
        /// <summary>
        /// Platform class.
        /// </summary>
        Platform = 0x1000,
        /// <summary>
        /// Building class.
        /// </summary>
        Building = 0x2000,
        /// <summary>
        /// Ruins class.
        /// </summary>
        Ruins = 0x4000,
        /// <summary>
        /// Players other class.
        /// </summary>
        MiscHero = 0x8000,
        /// <summary>
        /// Enemies other class.
        /// </summary>
        MiscEnemy = 0x10000,
        /// <summary>
        /// Bonuses class.
        /// </summary>
        Bonus = 0x20000,
        /// <summary>
        /// Ufo class.
        /// </summary>
        Ufo = 0x40000,
        /// <summary>
        /// Particle class.
        /// </summary>
        Particle = 0x80000,
        /// <summary>
        /// Decoration class - normal.
        /// </summary>
        Decoration = 0x100000,
        /// <summary>
        /// Water class.
        /// </summary>
        Water = 0x200000,
        /// <summary>
        /// Missile from enemy class.
        /// </summary>
        MissileEnemy = 0x400000,
        /// <summary>
        /// Enemy class (enemy objects which are behind hero).
        /// </summary>
        EnemyBack = 0x800000,
        /// <summary>
        /// Hero elemental shot class.
        /// </summary>
        ElementHero = 0x1000000,
        /// <summary>
        /// Decoration class - large.
        /// </summary>
        DecorationLarge = 0x2000000,
        /// <summary>
        /// Jetpack class.
        /// </summary>
        JetPack = 0x4000000,
        /// <summary>
        /// Ball class.
        /// </summary>
        Ball = 0x8000000,
        /// <summary>
        /// Xeno sensor class.
        /// </summary>
        XenoSensor = 0x10000000,
        /// <summary>
        /// Undefined (error) class.
        /// </summary>
        Undefined = 0x40000000,

        /// <summary>
        /// Combined masks for collision filtering; All leaves the sign bit clear.
        /// </summary>
        AllEnemy = EnemyGround | EnemyAir,

        /// <summary>
        /// Contains EnemyGround as well as terrain, so ground enemies count as ground.
        /// </summary>
        AllGround = EnemyGround | Ground | Platform | Building,

        // Names the scripts use for groups of the classes above.
        Enemy = EnemyGround | EnemyAir | EnemyBack,
        Boss = EnemyGround | EnemyAir,
        Monster = EnemyGround | EnemyAir,
        VehicleEnemy = EnemyGround,
        HarmEnemy = Drone,
        VehicleFriend = MiscHero,
        Human = Man,
        Guard = Man,
        Corpse = Wreck,
        Pickable = Bonus,
        Wall = Ground | Platform | Building,
        Hard = Ground | Platform | Building,
        Level = Ground | Platform | Building | Water,
        LevelObject = Ruins | Decoration | DecorationLarge,
        Other = Decoration | DecorationLarge,
        Shield = MiscEnemy,
        ShieldEnemy = MiscEnemy,
        ItemEnemy = MiscEnemy,
        Weapon = ShotEnemy | MissileEnemy,
        Lethal = ShotEnemy | MissileEnemy,
        Movable = Ball,
        Target = Hero,
        GeneralHigh = 0x20000000,
    }

    /// <summary>
    /// Defines classes for object which can be hit.
    /// </summary>
    public enum TargetClass
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,

        /// <summary>
        /// Ground enemy object.
        /// </summary>
        EnemyGround = 0x8,

        /// <summary>
        /// Air enemy object.
        /// </summary>
        EnemyAir = 0x10,

        /// <summary>
        /// Boss enemy object.
        /// </summary>
        Boss = 0x20,

        /// <summary>
        /// Man object.
        /// </summary>
        Man = 0x40,

        /// <summary>
        /// Building object.
        /// </summary>
        Building = 0x80,

        /// <summary>
        /// Shot from enemy.
        /// </summary>
        ShotEnemy = 0x100,

        /// <summary>
        /// Missile from enemy.
        /// </summary>
        MissileEnemy = 0x200,

        /// <summary>
        /// Shot from hero.
        /// </summary>
        ShotHero = 0x400,

        /// <summary>
        /// Missile from hero.
        /// </summary>
        MissileHero = 0x800,

        /// <summary>
        /// Invisible secret object.
        /// </summary>
        Secret = 0x1000,

        /// <summary>
        /// Level decoration object.
        /// </summary>
        Other = 0x2000,

        /// <summary>
        /// Hero.
        /// </summary>
        Hero = 0x4000,

        /// <summary>
        /// Bonus object.
        /// </summary>
        Bonus = 0x8000,

        /// <summary>
        /// Ground layer object.
        /// </summary>
        Ground = 0x10000,

        /// <summary>
        /// Hero's drone.
        /// </summary>
        Drone = 0x20000,

        /// <summary>
        /// All enemy.
        /// </summary>
        AllEnemy = EnemyAir | EnemyGround | Boss,

        /// <summary>
        /// All hero.
        /// </summary>
        AllHero = Hero | Drone | ShotHero | MissileHero,

        // Names the scripts use for groups of the classes above, and classes no data sets yet.
        Enemy = AllEnemy,
        Monster = AllEnemy,
        Entity = AllEnemy | Man,
        Destructible = AllEnemy | Building,
        Guard = Man,
        Pickable = Bonus,
        Bonus_to_Bonus = Bonus,
        EnemyProjectile = ShotEnemy | MissileEnemy,
        Obstacle = Building | Ground,
        Scenery = Building | Ground,
        Environment = Ground,
        Rock = Ground,
        Barrier = Building,
        Corpse = 0x40000,
        Container = 0x80000,
        DroneEnemy = 0x100000,
        Asteroid = 0x200000,
        UnderWaterMineBomb = 0x400000,
        LayLazar = 0x800000,
        Group = 0x1000000,
        Non_Pickable = 0x2000000,
        Selectable = 0x4000000,

        /// <summary>
        /// Undefined (error).
        /// </summary>
        Undefined = 0x40000000,
    }

    /// <summary>
    /// Defines type of object test for OutOfFrame method.
    /// This bit mask is used in test for object position.
    /// </summary>
    [System.Flags]
    public enum OutOfFrame
    {
        /// <summary>
        /// Object position is in frame.
        /// </summary>
        None = 0x0,

        /// <summary>
        /// Object is on/off frame on left.
        /// </summary>
        OnLeft = 0x1,

        /// <summary>
        /// Object is on/off frame on right.
        /// </summary>
        OnRight = 0x2,

        /// <summary>
        /// Object is on/off frame on top.
        /// </summary>
        OnTop = 0x4,

        /// <summary>
        /// Object is on/off frame on botom.
        /// </summary>
        OnBottom = 0x8,

        /// <summary>
        /// Position not determined.
        /// </summary>
        Undefined = 0x40,

        /// <summary>
        /// Object is on/off frame.
        /// </summary>
        OnLeftAndRight = 0x3,

        /// <summary>
        /// Object is on/off frame.
        /// </summary>
        OnTopAndBottom = 0xC,
        OnAllButTop = OnLeft | OnRight | OnBottom,
    }

    /// <summary>
    /// Defines space (layer) where particles are placed.
    /// </summary>
    public enum ParticleSpace
    {
        /// <summary>
        /// Undefined.
        /// </summary>
        Undefined = -1,

        /// <summary>
        /// Personal back.
        /// </summary>
        MyPartBack,

        /// <summary>
        /// Personal front.
        /// </summary>
        MyPartFront,

        /// <summary>
        /// Parent part back.
        /// </summary>
        ParentPartBack,

        /// <summary>
        /// Parent part front.
        /// </summary>
        ParentPartFront,

        /// <summary>
        /// 2D Main back.
        /// </summary>
        MainPartBack,

        /// <summary>
        /// 2D Main / front.
        /// </summary>
        MainPartFront,

        /// <summary>
        /// Own layer back.
        /// </summary>
        MyLayerBack,

        /// <summary>
        /// Own layer front.
        /// </summary>
        MyLayerFront,

        /// <summary>
        /// L - front layer.
        /// </summary>
        LastParticleLayerFront,

        /// <summary>
        /// F - back layer.
        /// </summary>
        FirstMainLayerBack,

        /// <summary>
        /// Level.
        /// </summary>
        LevelFront,

        /// <summary>
        /// Distortion.
        /// </summary>
        Distortion,

        /// <summary>
        /// Random own layer.
        /// </summary>
        MyLayerRandom,
        World,
    }

    public enum DestroyOnPathEndModeEnum
    {
        None,
        Destroy,
        Kill,
        FreeMotion,
        FreeMotionWithScroll,
    }

    /// <summary>
    /// Defines which HUD is shown.
    /// </summary>
    public enum HUDModeEnum
    {
        /// <summary>
        /// Nothing.
        /// </summary>
        None,

        /// <summary>
        /// Only big hud.
        /// </summary>
        BigOnly,

        /// <summary>
        /// Only mini hud.
        /// </summary>
        MiniOnly,

        /// <summary>
        /// Both.
        /// </summary>
        Both,
    }

    /// <summary>
    /// Defines types or ini file border tokens.
    /// </summary>
    public enum IniFileValueType
    {
        /// <summary>
        /// No border, simple item.
        /// </summary>
        Normal,

        /// <summary>
        /// {.
        /// </summary>
        MainSection,
        /// <summary>
        /// [.
        /// </summary>
        SubSection,
        /// <summary>
        /// &lt;.
        /// </summary>
        BlockSection,

        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown,
    }

    /// <summary>
    /// Defines archive where data are stored.
    /// </summary>
    public enum ContentArchiveTypeEnum
    {
        /// <summary>
        /// Directory.
        /// </summary>
        Directory = 0,

        /// <summary>
        /// Zip file.
        /// </summary>
        ZipFile,
    }



    /// <summary>
    /// Defines how the trigger point is detected / checked by hero.
    /// </summary>
    public enum TriggerPointModeEnum
    {
        /// <summary>
        /// Normal - wait for hero to hit the point / generator.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Hidden trigger point.
        /// </summary>
        Hidden = 1,
    }

    /// <summary>
    /// Defines how to insert layers at the same 'z' plane.
    /// </summary>
    public enum SortModeEnum
    {
        /// <summary>
        /// Insert after all layers at the same 'z' plane.
        /// </summary>
        AsLast = 0,

        /// <summary>
        /// Insert before all layers at the same 'z' plane.
        /// </summary>
        AsFirst = 1,

        /// <summary>
        /// Insert randomly.
        /// </summary>
        Random = 2,
    }

    /// <summary>
    /// Defines damage type and it properties.
    /// </summary>
    public enum DamageTypeEnum
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0, 
        
        /// <summary>
        /// collision.
        /// </summary>
        Collision,

        /// <summary>
        /// bullet.
        /// </summary>
        Bullet,

        /// <summary>
        /// fire.
        /// </summary>
        Fire,

        /// <summary>
        /// cold.
        /// </summary>
        Cold,

        /// <summary>
        /// electric.
        /// </summary>
        Electric,

        /// <summary>
        /// energy.
        /// </summary>
        Energy,

        /// <summary>
        /// acid.
        /// </summary>
        Acid,

        /// <summary>
        /// explosion.
        /// </summary>
        Explosion,

        /// <summary>
        /// maximum (not used)
        /// </summary>
        MaxDamageType,

        /// <summary>
        /// unknown
        /// </summary>
        Unknown = -1,
    }
}

/// <summary>
/// Defines rectangle frame type.
/// </summary>
public enum RectangleFrameType
{
    /// <summary>
    /// Normal.
    /// </summary>
    Normal,

    /// <summary>
    /// Elevate.
    /// </summary>
    Raised,

    /// <summary>
    /// Depress.
    /// </summary>
    Lowered,
}
