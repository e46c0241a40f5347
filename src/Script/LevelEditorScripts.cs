/*
 * Behaviour scripts for level objects, built around checkpoint gates: each gate draws two vertical
 * strip-line beams from its "up" and "down" child parts and raycasts along the upper beam. When
 * the ray hits something, the gate saves a checkpoint, revives or heals heroes, then pulls in its
 * beams and destroys itself. The smaller scripts clamp objects to level edges, show warning text,
 * rotate, pick target parts, sum HP from other objects, bounce off the camera view, and react to
 * collisions by creating, throwing, emitting or playing sounds. Each script reads its parameters
 * in Init, subscribes its handlers in RegisterEvents, and does its work in those handlers. Several
 * RegisterEvents methods read fields that Init fills, so they rely on Init having run first.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script;

/// <summary>
/// Checkpoint gate that moves the first two particles of each child emitter's strip line every
/// frame to form a beam. The first raycast hit along the upper beam triggers the checkpoint, and
/// the beams then shrink until the gate destroys itself.
/// </summary>
public class CheckPoint : BehaviorScript
{
    private GameObject _upPart;
    private GameObject _downPart;
    private Particle _startParticleUp;
    private Particle _endParticleUp;
    private Particle _startParticleDown;
    private Particle _endParticleDown;
    /// <summary>
    /// Comes from parameter "store_pos". A zero vector means the gate's own world position is saved
    /// instead.
    /// </summary>
    private Vector2 _storePostion;
    /// <summary>
    /// Seconds counted since the gate was triggered, outside the editor only. It drives how fast
    /// the beams shrink.
    /// </summary>
    private float _hideTimer;
    /// <summary>
    /// Set on the first raycast hit. From then on the gate does no more raycasts and the hide timer
    /// starts counting.
    /// </summary>
    private bool _bHide;
    
    public override void RegisterEvents()
    {
        MyObject.OnUpdate += OnUpdate;
        // Also running on editor update lets the beams show while editing. There the hide timer
        // never advances, so they stay at full length.
        MyObject.OnEditorUpdate += OnUpdate; 
        MyObject.OnDestroy += OnDestroy;
        _hideTimer = 0;
    }
    public override void Init()
    {
        base.Init();
        _upPart = MyObject.GetChildByIdDeep("up");
        _downPart = MyObject.GetChildByIdDeep("down");
        _storePostion = ParamVector2("store_pos", 0, 0);
    }
    private void OnUpdate(float elapsedTime)
    {
        // A fresh strip line is emitted when the current one is missing or has fewer than two
        // particles. Particle 1 becomes the moving start and particle 0 the fixed end.
        if (_upPart.Emitter.StripLine == null || _upPart.Emitter.StripLine.ParticleList == null || _upPart.Emitter.StripLine.ParticleList.Count < 2)
        {
            _upPart.Emitter.Emit(true);
            _startParticleUp = _upPart.Emitter.StripLine.ParticleList[1];
            _endParticleUp = _upPart.Emitter.StripLine.ParticleList[0];
            _upPart.Emitter.StripLine.ParentTransformation = null;
            _upPart.Emitter.IsEmitedByBehavior = true;
        }
        if (_downPart.Emitter.StripLine == null || _downPart.Emitter.StripLine.ParticleList == null || _downPart.Emitter.StripLine.ParticleList.Count < 2)
        {
            _downPart.Emitter.Emit(true);
            _startParticleDown = _downPart.Emitter.StripLine.ParticleList[1];
            _endParticleDown = _downPart.Emitter.StripLine.ParticleList[0];
            _downPart.Emitter.StripLine.ParentTransformation = null;
            _downPart.Emitter.IsEmitedByBehavior = true;
        }

        // Time is only counted after triggering and outside the editor.
        if (_bHide && !GameCore.IsEditorEnabled)
        {
            _hideTimer += elapsedTime;
        }
        // Start offset of the beam. It begins at Bottom*scaleY and falls by flow speed * 65 per
        // second of hide time. Example: Bottom 100, scale 1, speed 2 gives dY = 100 - 130 = -30
        // after one second.
        float dY = MyObject.FrameRectangle.Bottom * MyObject.WorldScale.Y - _hideTimer * _upPart.Emitter.Data.StripTextureFlowSpeed1 * 65;
        // The beam has fully collapsed once dY passes -Bottom*scaleY. In the editor or before
        // triggering, dY is clamped there. In play after triggering, the gate destroys itself.
        // With the numbers above that happens about 1.54 s after triggering (200 / 130).
        if (dY < -MyObject.FrameRectangle.Bottom * MyObject.WorldScale.Y)
        {
            if (GameCore.IsEditorEnabled || !_bHide)
            {
                dY = -MyObject.FrameRectangle.Bottom * MyObject.WorldScale.Y;
            }
            else
            {
                MyObject.Destroy();
                return; 
            }
        }
        // At full length both beams span WorldY-Bottom to WorldY+Bottom. As dY falls, the up
        // beam's start moves down toward its end at the top, and the down beam's start moves up
        // toward its end at the bottom, so they collapse toward opposite ends.
        _startParticleUp.Position = new Vector2(MyObject.WorldPosition.X + _upPart.Position.X, MyObject.WorldPosition.Y + dY);
        _endParticleUp.Position = new Vector2(MyObject.WorldPosition.X + _upPart.Position.X, MyObject.WorldPosition.Y - MyObject.FrameRectangle.Bottom * MyObject.WorldScale.Y);
        _startParticleUp.SpriteColor = _endParticleUp.SpriteColor = _upPart.Color;
        _startParticleDown.Position = new Vector2(MyObject.WorldPosition.X + _downPart.Position.X, MyObject.WorldPosition.Y - dY);
        _endParticleDown.Position = new Vector2(MyObject.WorldPosition.X + _downPart.Position.X, MyObject.WorldPosition.Y + MyObject.FrameRectangle.Bottom * MyObject.WorldScale.Y);
        _startParticleDown.SpriteColor = _endParticleDown.SpriteColor = _downPart.Color;

        if (!_bHide)
        {
            // Raycast from the up beam's start, with a length equal to the distance between the up
            // beam's two particles, against the Target and GeneralHigh physics classes.
            var rectResult = MyObject.MyLevel.GetRayCastResult(_startParticleUp.WorldPosition, 0,
                (_endParticleUp.WorldPosition - _startParticleUp.WorldPosition).Length(),
                PhysClass.Target | PhysClass.GeneralHigh);
            if (rectResult.TargetObject != null)
            {
                _bHide = true;
                // The reached effect is created at the hit point, one ZOrder above the object that
                // was hit.
                rectResult.TargetObject.MyLayer.CreateObjectByPartData("checkpoint_reached", rectResult.CollisionPosition, Vector2.One, 0, rectResult.TargetObject.ZOrder + 1, false);
                MyObject.MyLevel.AddWarningText(TextBundle.GetText("checkpoint_reached"), new Color(100, 200, 255));

                // A nonzero store_pos takes priority over the gate position as the saved respawn
                // point.
                if (_storePostion != Vector2.Zero)
                {
                    GameJnG.CheckpointInfo.Save(_storePostion);
                }
                else
                {
                    GameJnG.CheckpointInfo.Save(MyObject.WorldPosition);
                }

                // Dead heroes with no HP respawn in the current level at half ship HP. Living
                // heroes below half are raised to half, and heroes at or above half are left as
                // they are. Example: ship max 100 and current 30 gives 50.
                foreach (var hero in GameJnG.HeroList)
                {
                    if (hero.HPPercent <= 0 && !hero.MyObject.IsAlive)
                    {
                        hero.SpawnInLevel(GameCore.GameLevel);
                        hero.SetShipHP(hero.GetShipMaxHP() / 2);
                    }
                    else if (hero.MyObject.CurrentHP < hero.GetShipMaxHP() / 2)
                    {
                        hero.SetShipHP(hero.GetShipMaxHP() / 2);
                    }

                    // While the hero's ship object is not alive but an active, living jetpack is
                    // below half HP, the jetpack is raised to half its own max HP.
                    if (hero.IsJetPackActive && hero.JetPackObject != null && hero.JetPackObject.IsAlive && !hero.MyObject.IsAlive && hero.JetPackObject.CurrentHP < hero.JetPackObject.MaxHP / 2)
                    {
                        hero.JetPackObject.CurrentHP = hero.JetPackObject.MaxHP / 2;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Removes the four beam particles. The null checks cover a gate destroyed before an update
    /// emitted them.
    /// </summary>
    private void OnDestroy()
    {
        _startParticleDown?.Destroy();
        _endParticleDown?.Destroy();
        _startParticleUp?.Destroy();
        _endParticleUp?.Destroy();
    }
}

/// <summary>
/// Revive-only gate for multiplayer. It has no save position and only respawns dead heroes, and it
/// is active only while at least two players exist and one of the first two heroes has no HP.
/// </summary>
public class CheckPointRevive : BehaviorScript
{
    private GameObject _upPart;
    private GameObject _downPart;
    private Particle _startParticleUp;
    private Particle _endParticleUp;
    private Particle _startParticleDown;
    private Particle _endParticleDown;
    private float _hideTimer;
    private bool _bHide;
    
    public override void RegisterEvents()
    {
        MyObject.OnUpdate += OnUpdate;
        MyObject.OnEditorUpdate += OnUpdate;
        MyObject.OnDestroy += OnDestroy;
        _hideTimer = 0;
    }
    public override void Init()
    {
        base.Init();
        _upPart = MyObject.GetChildByIdDeep("up");
        _downPart = MyObject.GetChildByIdDeep("down");
    }
    private void OnUpdate(float elapsedTime)
    {
        // && binds tighter than ||, so this branch runs when there are fewer than two players or
        // both of the first two heroes have HP left. HeroList[1] is only read when PlayerCount is
        // at least 2. In play, a gate left of camera X + 1920 is destroyed; otherwise it is hidden
        // and skipped this frame. The editor always shows it.
        if (GameJnG.PlayerCount < 2 || GameJnG.HeroList[0].HPPercent > 0 &&
            GameJnG.HeroList[1].HPPercent > 0)
        {
            if (!GameCore.IsEditorEnabled)
            {
                if (MyObject.WorldPosition.X < MyObject.MyCamera.Position.X + 1920)
                {
                    MyObject.Destroy();
                    return;
                }
                MyObject.IsVisible = false;
                return;
            }
        }
        MyObject.IsVisible = true;

        if (_upPart.Emitter.StripLine == null || _upPart.Emitter.StripLine.ParticleList == null || _upPart.Emitter.StripLine.ParticleList.Count < 2)
        {
            _upPart.Emitter.Emit(true);
            _startParticleUp = _upPart.Emitter.StripLine.ParticleList[1];
            _endParticleUp = _upPart.Emitter.StripLine.ParticleList[0];
            _upPart.Emitter.StripLine.ParentTransformation = null;
            _upPart.Emitter.IsEmitedByBehavior = true;
        }
        if (_downPart.Emitter.StripLine == null || _downPart.Emitter.StripLine.ParticleList == null || _downPart.Emitter.StripLine.ParticleList.Count < 2)
        {
            _downPart.Emitter.Emit(true);
            _startParticleDown = _downPart.Emitter.StripLine.ParticleList[1];
            _endParticleDown = _downPart.Emitter.StripLine.ParticleList[0];
            _downPart.Emitter.StripLine.ParentTransformation = null;
            _downPart.Emitter.IsEmitedByBehavior = true;
        }

        // Same beam timing and collapse rules as CheckPoint.
        if (_bHide && !GameCore.IsEditorEnabled)
        {
            _hideTimer += elapsedTime;
        }
        float dY = MyObject.FrameRectangle.Bottom * MyObject.WorldScale.Y - _hideTimer * _upPart.Emitter.Data.StripTextureFlowSpeed1 * 65;
        if (dY < -MyObject.FrameRectangle.Bottom * MyObject.WorldScale.Y)
        {
            if (GameCore.IsEditorEnabled || !_bHide)
            {
                dY = -MyObject.FrameRectangle.Bottom * MyObject.WorldScale.Y;
            }
            else
            {
                MyObject.Destroy();
                return; 
            }
        }

        // Skips placing the beams while no strip particles have been captured yet.
        if (_startParticleUp == null)
        {
            return;
        }
        _startParticleUp.Position = new Vector2(MyObject.WorldPosition.X + _upPart.Position.X, MyObject.WorldPosition.Y + dY);
        _endParticleUp.Position = new Vector2(MyObject.WorldPosition.X + _upPart.Position.X, MyObject.WorldPosition.Y - MyObject.FrameRectangle.Bottom * MyObject.WorldScale.Y);
        _startParticleUp.SpriteColor = _endParticleUp.SpriteColor = _upPart.Color;
        _startParticleDown.Position = new Vector2(MyObject.WorldPosition.X + _downPart.Position.X, MyObject.WorldPosition.Y - dY);
        _endParticleDown.Position = new Vector2(MyObject.WorldPosition.X + _downPart.Position.X, MyObject.WorldPosition.Y + MyObject.FrameRectangle.Bottom * MyObject.WorldScale.Y);
        _startParticleDown.SpriteColor = _endParticleDown.SpriteColor = _downPart.Color;

        if (!_bHide)
        {
            var rectResult = MyObject.MyLevel.GetRayCastResult(_startParticleUp.WorldPosition, 0,
                (_endParticleUp.WorldPosition - _startParticleUp.WorldPosition).Length(),
                PhysClass.Target | PhysClass.GeneralHigh);
            if (rectResult.TargetObject != null)
            {
                _bHide = true;
                rectResult.TargetObject.MyLayer.CreateObjectByPartData("checkpoint_revive_reached", rectResult.CollisionPosition, Vector2.One, 0, rectResult.TargetObject.ZOrder + 1, false);
                MyObject.MyLevel.AddWarningText(TextBundle.GetText("checkpoint_revive_reached"), new Color(100, 200, 255));
                
                // Unlike CheckPoint, only heroes with no HP whose object is not alive are touched:
                // they respawn at half ship HP.
                foreach (var hero in GameJnG.HeroList)
                {
                    if (hero.HPPercent <= 0 && !hero.MyObject.IsAlive)
                    {
                        hero.SpawnInLevel(GameCore.GameLevel);
                        hero.SetShipHP(hero.GetShipMaxHP() / 2);
                    }
                }
            }
        }
    }
    private void OnDestroy()
    {
        _startParticleDown?.Destroy();
        _endParticleDown?.Destroy();
        _startParticleUp?.Destroy();
        _endParticleUp?.Destroy();
    }
}

/// <summary>
/// Keeps the main part's Y within [distance, Level.Size.Y - distance] and zeroes only the velocity
/// that points out of that band. Example: distance 50 and level height 1080 clamp Y to 50..1030.
/// </summary>
public class OnLevelEdgeStop : BehaviorScript
{
    private float _distance;
    
    public override void RegisterEvents()
    {
        // Only the main part subscribes; on other parts the script does nothing.
        if (MyObject.IsMainPart)
        {
            MyObject.OnUpdate += OnUpdate; 
        }
    }

    public override void Init()
    {
        base.Init();
        _distance = Param("distance", 0);
    }

    private void OnUpdate(float elapsedTime)
    {
        if (MyObject.Position.Y < _distance)
        {
            MyObject.Position.Y = _distance;
            if (MyObject.VelocityY < 0)
            {
                MyObject.VelocityY = 0;
            }
        }
        else if (MyObject.Position.Y > MyLevel.Size.Y - _distance)
        {
            MyObject.Position.Y = MyLevel.Size.Y -_distance;
            if (MyObject.VelocityY > 0)
            {
                MyObject.VelocityY = 0;
            }
        }
    }
}

/// <summary>
/// Base for behaviours that show several lines of warning text. SetText has no caller in this
/// class.
/// </summary>
public abstract class TextBehavior : BehaviorScript
{
    protected int _lineCount;
    protected Color _color;

    public override void Init()
    {
        base.Init();
        _lineCount = ParamInt("line_count", 1);
    }
    
    public virtual void SetText()
    {
        for(int i = 0; i < _lineCount; i++)
        {
            // Line i reads the text key "text_i", or a fixed placeholder key when the parameter is
            // absent, and looks it up in TextBundle.
            string text = TextBundle.GetText(ParamString("text_" + i, "@#! WTF?"));

            var warningText = MyObject.MyLevel.AddWarningText(text, ParamColor("color_" + i), i == 0);
            if(warningText != null)
            {
                // Each line is spaced 40 apart, starting at -20 * line count. Example: three lines
                // get Y offsets -60, -20 and 20.
                warningText.Offset = new Vector2(0, -20 * _lineCount + i * 40);
                // The parameter "delay_i" is in milliseconds and is divided by 1000 before it
                // becomes the line's start delay.
                warningText.StartDelay = Param("delay_" + i, 0) / 1000;
            }
        }
    }
}

/// <summary>
/// Starts the exit state each time the object's animation ends.
/// </summary>
public class OnAnimEndExit : ExitStateBehavior
{
    public override void RegisterEvents()
    {
        MyObject.OnAnimEnd += OnAnimEnd;
    }

    protected void OnAnimEnd()
    {
        StartExit();
    }
}

/// <summary>
/// Reads an integer achievement id (default -1), casts it to the enum, and raises that level
/// achievement count unless the result is Unknown.
/// </summary>
public abstract class AchievementCountBehavior : BehaviorScript
{
    protected AchievementCountTypeEnum _achievement;

    public override void Init()
    {
        base.Init();
        int achId = ParamInt("achievement", -1);
        _achievement = (AchievementCountTypeEnum) achId;
    }

    public virtual void RaiseAchievement()
    {
        if (_achievement != AchievementCountTypeEnum.Unknown)
        {
            GameJnG.AchievementManager.RaiseLevelAchievedCount(_achievement);
        }
    }
}

/// <summary>
/// Raises the configured achievement count each time the object is killed.
/// </summary>
public class OnKillRaiseAchievement : AchievementCountBehavior
{
    public override void RegisterEvents()
    {
        MyObject.OnKill += RaiseAchievement;
    }
}

/// <summary>
/// Spins the object at a speed drawn once from a range given in degrees per second (default 360)
/// and converted to radians.
/// </summary>
public class Rotator : BehaviorScript
{
    private FloatRange _rotationSpeedRange;
    private float _rotationSpeed;

    public override void RegisterEvents()
    {
        // _doInEditor comes from the base class. In the editor with that flag set, the script runs
        // on editor update; in every other case it subscribes to normal update.
        if (GameCore.IsEditorEnabled && _doInEditor)
        {
            MyObject.OnEditorUpdate += OnUpdate;
        }
        else
        {
            MyObject.OnUpdate += OnUpdate; 
        }

        // The speed is drawn randomly once per registration, so each instance can spin at a
        // different fixed rate.
        _rotationSpeed = Utils.DegToRad(_rotationSpeedRange.GetRandom());
    }

    public override void Init()
    {
        base.Init();
        _rotationSpeedRange = ParamRange("speed", 360);
    }

    private void OnUpdate(float elapsedTime)
    {
        // The angle wraps with % 2π, which keeps the sign, so negative speeds give angles in (-2π,
        // 0]. Example: 360°/s at 0.016 s per frame adds about 0.1 rad.
        MyObject.SetRotation((MyObject.Rotation + _rotationSpeed * elapsedTime) % MathHelper.TwoPi); 
    }
}


/// <summary>
/// Resolves a target part once from "target_part": "this" means the object itself, "none" means
/// null, and any other id is looked up deep under the main part. An absent parameter also leaves
/// the field null.
/// </summary>
public class SetTargetPartBehavior : BehaviorScript
{
    private GameObject _targetPart;

    public override void Init()
    {
        base.Init();
        string targetPartId = ParamString("target_part");
        if (targetPartId != null)
        {
            if (targetPartId.Equals("this"))
            {
                _targetPart = MyObject;
            }
            else if (targetPartId.Equals("none"))
            {
                _targetPart = null;
            }
            else
            {
                _targetPart = MyObject.GetMainPart().GetChildByIdDeep(targetPartId);
            }
        }
    }

    /// <summary>
    /// Registers no events; SetTargetPart is protected and has no caller in this class.
    /// </summary>
    public override void RegisterEvents()
    {
        
    }

    /// <summary>
    /// Assigns the main part's target unless the stored part is destroyed or killed. A null target
    /// is always assigned, which clears the main part's target.
    /// </summary>
    protected void SetTargetPart()
    {
        if (_targetPart == null || (!_targetPart.IsDestroyed && !_targetPart.IsKilled))
        {
            MyObject.GetMainPart().TargetPart = _targetPart; 
        }
    }
}

/// <summary>
/// Keeps a target part chosen from an ordered priority list of part ids. When the current target
/// becomes unusable, it falls back to the first listed part that still qualifies.
/// </summary>
public class ChooseTargetPart : BehaviorScript
{
    private List<GameObject> _targetPartList;
    private bool _forMain;
    
    public override void RegisterEvents()
    {
        MyObject.OnUpdate += OnUpdate; 
    }

    public override void Init()
    {
        base.Init();
        string[] targetPartIdList = ParamStringArray("target_part");
        // "for_main" makes the main part the root for both the id lookup and the target
        // assignment; otherwise this object is the root.
        _forMain = ParamBool("for_main");
        _targetPartList = new List<GameObject>();
        if(targetPartIdList != null && !Utils.IsNullOrEmpty<string>(targetPartIdList))
        {
            GameObject root = _forMain ? MyObject.GetMainPart() : MyObject;
            foreach(var targetPartId in targetPartIdList)
            {
                GameObject targetPart = root.GetChildByIdDeep(targetPartId);
                if(targetPart != null)
                {
                    _targetPartList.Add(targetPart);
                }
            }
            if(_targetPartList.Count > 0)
            {
                // The first part found becomes the initial target on this object. When for_main is
                // set, the update later writes the main part's target instead.
                MyObject.TargetPart = _targetPartList[0];
            }
        }
    }

    /// <summary>
    /// Follows the TargetPart chain down to the last part. It stops at a part whose target is null
    /// or is itself.
    /// </summary>
    private GameObject GetChildTargetPart(GameObject go)
    {
        if (go.TargetPart != null && go.TargetPart != go)
        {
            return GetChildTargetPart(go.TargetPart); 
        }
        return go;
    }

    private void OnUpdate(float elapsedTime)
    {
        GameObject root = _forMain ? MyObject.GetMainPart() : MyObject;
        // The list is only re-evaluated when the current target is missing, dead, disabled or
        // invisible.
        if (root.TargetPart == null || !root.TargetPart.IsAlive || !root.TargetPart.IsEnabled || !root.TargetPart.IsVisible)
        {
            root.TargetPart = null;
            // Dead entries are removed back to front so RemoveAt does not shift indices that have
            // not been checked yet.
            for (int i = _targetPartList.Count - 1; i >= 0; i--)
            {
                if (!_targetPartList[i].IsAlive)
                {
                    _targetPartList.RemoveAt(i);
                }
            }
            // The first entry in list order whose chain end is enabled, visible and not immortal
            // becomes the target. If none qualifies, the target stays null and the search repeats
            // next frame.
            for (int i = 0; i < _targetPartList.Count; i++)
            {
                GameObject targetPart = GetChildTargetPart(_targetPartList[i]);
                if (targetPart.IsEnabled && targetPart.IsVisible && !targetPart.IsImmortal)
                {
                    root.TargetPart = targetPart;
                    return;
                }
            }
        }
    }
}

/// <summary>
/// Keeps the object inside the camera view, inset by bounce_radius (default 10). Example: a view
/// right edge at 1920 with radius 10 clamps X to 1910.
/// </summary>
public class ScreenBounce : BehaviorScript
{
    protected float _bounceRadius;

    public override void RegisterEvents()
    {
        MyObject.OnUpdate += OnUpdate; 
    }

    public override void Init()
    {
        base.Init();
        _bounceRadius = Param("bounce_radius", 10);
    }

    protected void OnUpdate(float elapsedTime)
    {
        // Only one edge is handled per frame because of the else-if chain, so a corner is resolved
        // over successive frames.
        if (MyObject.WorldPosition.X >= MyObject.MyCamera.ViewBottomRightInWorld.X - _bounceRadius)
        {
            MyObject.SetPosition(MyObject.MyCamera.ViewBottomRightInWorld.X - _bounceRadius, MyObject.WorldPosition.Y);
            // The object is always clamped, but its velocity is only flipped and a bounce only
            // raised while it is moving outward.
            if (MyObject.Velocity.X > 0)
            {
                MyObject.SetVelocity(MyObject.Velocity.X * -1, MyObject.Velocity.Y);
                Bounce(new Vector2(-1, 0));
            }
        }
        else if (MyObject.WorldPosition.X <= MyObject.MyCamera.ViewTopLeftInWorld.X + _bounceRadius)
        {
            MyObject.SetPosition(MyObject.MyCamera.ViewTopLeftInWorld.X + _bounceRadius, MyObject.WorldPosition.Y);
            if (MyObject.Velocity.X < 0)
            {
                MyObject.SetVelocity(MyObject.Velocity.X * -1, MyObject.Velocity.Y);
                Bounce(new Vector2(1, 0)); 
            }
        }
        else if (MyObject.WorldPosition.Y <= MyObject.MyCamera.ViewTopLeftInWorld.Y + _bounceRadius)
        {
            MyObject.SetPosition(MyObject.WorldPosition.X, MyObject.MyCamera.ViewTopLeftInWorld.Y + _bounceRadius);
            if (MyObject.Velocity.Y < 0)
            {
                MyObject.SetVelocity(MyObject.Velocity.X, MyObject.Velocity.Y * -1);
                Bounce(new Vector2(0, 1)); 
            }
        }
        else if (MyObject.WorldPosition.Y >= MyObject.MyCamera.ViewBottomRightInWorld.Y - _bounceRadius)
        {
            MyObject.SetPosition(MyObject.WorldPosition.X, MyObject.MyCamera.ViewBottomRightInWorld.Y - _bounceRadius);
            if (MyObject.Velocity.Y > 0)
            {
                MyObject.SetVelocity(MyObject.Velocity.X, MyObject.Velocity.Y * -1);
                Bounce(new Vector2(0, -1)); 
            }
        }
    }

    /// <summary>
    /// Raises the object's collision handling with no collision object, at its own position, using
    /// the inward normal.
    /// </summary>
    protected void Bounce(Vector2 normal)
    {
        MyObject.DoOnCollision(null, MyObject.WorldPosition, normal);
    }
}

/// <summary>
/// Each frame places the object at the level's nearest safe position for X = camera X + 960.
/// </summary>
public class KeepSafeLine : BehaviorScript
{
    public override void RegisterEvents()
    {
        MyObject.OnUpdate += OnUpdate; 
    }

    private void OnUpdate(float elapsedTime)
    {
        MyObject.SetPosition(MyLevel.GetNearestSafePosition(MyObject.MyCamera.Position.X + 960));
    }
}

/// <summary>
/// Tells the owning hero that a bomb has started, with this object as the bomb. Objects without a
/// hero are skipped.
/// </summary>
public class AsBomb : BehaviorScript
{
    public override void RegisterEvents()
    {
            
    }

    public override void Init()
    {
        if (MyObject.MyHero != null)
        {
            MyObject.MyHero.DoOnBombStart(MyObject); 
        }
    }
}

/// <summary>
/// Makes the object's HP the sum of the listed parts' HP, so its health reflects theirs.
/// </summary>
public class CalcHPFromParts : BehaviorScript
{
    private string[] _partIdArray;
    private List<GameObject> _partList;
    private int _rootMode;

    public override void RegisterEvents()
    {
        GameObject root;
        // root_mode defaults to 1, the main part; 0 searches below this object instead.
        if (_rootMode == 0)
        {
            root = MyObject;
        }
        else
        {
            root = MyObject.GetMainPart();
        }

        // The part list is built only once, from the allocator. It keeps only parts that are alive
        // and have MaxHP above 0 at that moment, and it is never pruned later.
        if (_partList == null)
        {
            _partList = GameCore.Allocator.GetGameObjectList();
            foreach (string id in _partIdArray)
            {
                GameObject part = root.GetChildByIdDeep(id);
                if (part != null && part.IsAlive && part.MaxHP > 0)
                {
                    _partList.Add(part); 
                }
            }
        }
        MyObject.OnUpdate += OnUpdate;
    }

    public override void Init()
    {
        _partIdArray = ParamStringArray("part_id");
        _rootMode = ParamInt("root_mode", 1);
    }
    
    private void OnUpdate(float elapsedTime)
    {
        // MaxHP never drops below its previous value, while CurrentHP is recomputed each frame.
        // Example: parts with max 100 and 50 and current 100 and 20 give 150 / 120. If a lower sum
        // comes later, 150 stays as the max.
        float maxHP = MyObject.MaxHP;
        MyObject.MaxHP = 0;
        MyObject.CurrentHP = 0;
        foreach (var part in _partList)
        {
            MyObject.MaxHP += part.MaxHP;
            MyObject.CurrentHP += part.CurrentHP;
        }
        if (maxHP > MyObject.MaxHP)
        {
            MyObject.MaxHP = maxHP;
        }
    }
}

/// <summary>
/// Same summing as CalcHPFromParts, but over the object's linked objects. A null list leaves
/// CurrentHP at 0 and keeps the previous MaxHP.
/// </summary>
public class CalcHPFromLinked : BehaviorScript
{
    public override void RegisterEvents()
    {
        MyObject.OnUpdate += OnUpdate; 
    }

    private void OnUpdate(float elapsedTime)
    {
        float maxHP = MyObject.MaxHP;
        MyObject.MaxHP = 0;
        MyObject.CurrentHP = 0;
        if (MyObject.LinkedObjectList != null)
        {
            foreach (var part in MyObject.LinkedObjectList)
            {
                MyObject.MaxHP += part.MaxHP;
                MyObject.CurrentHP += part.CurrentHP;
            }
        }
        if (maxHP > MyObject.MaxHP)
        {
            MyObject.MaxHP = maxHP;
        }
    }
}


/// <summary>
/// Creates objects from the base CreateObjectBehavior on collision, with a choice of rotation mode,
/// parent, layer and starting velocity.
/// </summary>
public class OnCollisionCreate : CreateObjectBehavior
{
    protected bool _createOnContact;
    protected int _normalMode;
    protected bool _createAsChildOfCollisionObject;
    protected float _minSpeed;
    protected float _repeatDelay;
    protected float _lastTime;
        
    public override void RegisterEvents()
    {
        MyObject.OnCollision += OnCollision;
    }

    public override void Init()
    {
        _createOnContact = ParamBool("on_contact");
        // on_contact turns off _parentArc. Every parameter here is read before base.Init runs.
        if (_createOnContact)
        {
            _parentArc = false;
        }
        _normalMode = ParamInt("normal");
        _createAsChildOfCollisionObject = ParamBool("coli_child");
        _minSpeed = Param("min_speed", 0);
        // repeat_delay is given in milliseconds and converted to seconds.
        _repeatDelay = Param("repeat_delay", 0) / 1000;
        // A very old last time lets the first collision pass the repeat-delay check.
        _lastTime = -99999;
        base.Init();
    }

    protected void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
    {
        // A min_speed of 0 turns off the speed check.
        if (!MyObject.IsActivated || MyObject.Timer - _lastTime < _repeatDelay || (_minSpeed != 0 && (MyObject.Velocity.Length() < _minSpeed)))
        {
            return;
        }

        GameObject parent = null;
        if (_createAsChildOfCollisionObject)
        {
            parent = collisionObject;
        }

        float rotation;
        // Mode 1 uses the normal's rotation plus a random value from _rotationRange. Mode 2 points
        // from this object to the contact point, and mode 3 from the main part to it. Mode 4 faces
        // opposite the collision object's rotation. Any other mode, or mode 4 without a collision
        // object, passes -999 unchanged.
        switch (_normalMode)
        {
            case 1: //normal (zero rot when normal is up)
                rotation = Utils.GetRotationFromZero(normal);
                rotation += _rotationRange.GetRandom();
                break;
            case 2: //rot to contact point
                rotation = Utils.GetRotationTo(MyObject.WorldPosition, contactPoint);
                break;
            case 3: //rot from main part to contact point
                rotation = Utils.GetRotationTo(MyObject.GetMainPart().WorldPosition, contactPoint);
                break;
            case 4: //collision rot + 180
                rotation = collisionObject != null ? collisionObject.Rotation + MathHelper.Pi : -999;
                break;
            default:
                rotation = -999;
                break;
        }
        if (_createOnContact && collisionObject != null)
        {
            // _layer 2 sends created objects to the level's main layer; any other value uses the
            // collision object's layer.
            Layer targetLayer =
                _layer == 2
                    ? MyLevel.MainLayer
                    : collisionObject.MyLayer;
            // The offset from this object to the contact point, adjusted by the camera position
            // scaled by (1 - the target layer's scroll factor).
            Vector2 dif = contactPoint - myObject.WorldPosition -
                          collisionObject.MyCamera.Position * (Vector2.One - targetLayer.ScrollFactor);
            // With _layer 0, created objects become children of this object, so the offset is
            // rotated into its local frame by the negative world rotation.
            if (_layer == 0)
            {
                parent = MyObject;
                dif = Vector2.Transform(dif, Matrix.CreateRotationZ(-parent.WorldRotation));
            }
            Vector2 startLayerVelocity;
            // Created objects start with the layer's scroll speed for heroes and hero-owned
            // objects, and with the collision object's velocity when its main part is
            // trigger-free. Otherwise they start at rest.
            if (collisionObject.IsHero || collisionObject.MyHero != null)
            {
                startLayerVelocity = targetLayer.ScrollSpeed;
            }
            else if(collisionObject.GetMainPart().IsTriggerFree)
            {
                startLayerVelocity = collisionObject.Velocity;
            }
            else
            {
                startLayerVelocity = Vector2.Zero;
            }
            
            List<GameObject> createdBalls = CreateAndReturnObjectList(parent, 
                dif, targetLayer, rotation, startLayerVelocity);
            // Children of this object that don't use parent scale have their scale divided by the
            // parent's world scale. Example: parent scale 2 and object scale 1 give 0.5.
            if (_layer == 0 && createdBalls != null && !_useParentScale)
            {
                parent = MyObject;
                foreach (var ball in createdBalls)
                {
                    ball.SetScale(ball.Scale / parent.WorldScale );
                }
            }
            // The returned list goes back to the allocator after use.
            GameCore.Allocator.DeleteAliasingGameObjectList(createdBalls);
        }
        else if (collisionObject == null)
        {
            // Without a collision object, objects are created at this object's position in its own
            // layer.
            CreateObjectList(parent, Vector2.Zero, MyLayer, rotation);
        }
        else
        {
            // _layer 2 passes a null layer here; otherwise the collision object's layer is used.
            CreateObjectList(parent, Vector2.Zero, 
                _layer == 2 ? null : collisionObject.MyLayer, rotation);
        }
        _lastTime = MyObject.Timer;
    }
}

/// <summary>
/// Throws objects from the base ThrowObjectBehavior on collision, limited by a bounce count, a
/// minimum impact speed and a repeat delay.
/// </summary>
public class OnCollisionThrow : ThrowObjectBehavior
{
    private float _minSpeed;
    private float _repeatDelay;
    private float _lastTime;

    private int _bounceCount;
    private int _maxBounceCount;

    private Vector2 _impactVelocity;

    public override void RegisterEvents()
    {
        // Registration is skipped once the bounce limit has been passed. Impact velocity is only
        // captured when min_speed is positive; otherwise it stays zero and the speed check always
        // passes.
        if (_bounceCount <= _maxBounceCount)
        {
            MyObject.OnCollision += OnCollision;
            if (_minSpeed > 0)
            {
                MyObject.OnBeforeCollision += OnBeforeCollision; 
            }
        }
    }

    public override void Init()
    {
        base.Init();
        _minSpeed = Math.Max(0, Param("min_speed", 0));
        _repeatDelay = Param("repeat_delay", 0) / 1000;
        _maxBounceCount = ParamInt("max_bounce", 999);
        _lastTime = -99999;
    }

    protected void OnBeforeCollision(GameObject go)
    {
        // Records the velocity before the collision is resolved, which is then used as the impact
        // speed.
        _impactVelocity = MyObject.Velocity;
    }

    protected void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
    {
        // Every collision counts, including skipped ones. Example: max_bounce 2 allows throws on
        // collisions 1 and 2; the third removes both handlers.
        _bounceCount++;
        if (_bounceCount > _maxBounceCount)
        {
            MyObject.OnCollision -= OnCollision;
            MyObject.OnBeforeCollision -= OnBeforeCollision;
            return;
        }
        // Throws only when the object is activated, the impact is fast enough, and the repeat
        // delay has passed.
        if (!MyObject.IsActivated || _impactVelocity.Length() < _minSpeed || MyObject.Timer - _lastTime < _repeatDelay)
        {
            return;
        }
        StartThrow(null);
        _lastTime = MyObject.Timer;
    }
}

/// <summary>
/// Fires the object's emitter on each collision. With "reset", it also re-enables the strip line
/// using the emitter's current space and blend mode, emits again and restarts the emitter's timer
/// and loop.
/// </summary>
public class OnCollisionEmit : BehaviorScript
{
    private bool _resetEmitter;
        
    public override void RegisterEvents()
    {
        MyObject.OnCollision += OnCollision;
    }

    public override void Init()
    {
        _resetEmitter = ParamBool("reset");
    }

    public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
    {
        if (MyObject.Emitter != null)
        {
            MyObject.Emitter.Emit(true);
            if (_resetEmitter)
            {
                MyObject.Emitter.EnableStripLine(MyObject.Emitter.Space, MyObject.Emitter.Data.BlendMode);
                MyObject.Emitter.Emit(true);
                MyObject.Emitter.ResetTimerAndLoop();
            }
        }
    }
}

/// <summary>
/// Plays a random sound from "sound_id" on collision, at most once per repeat delay (milliseconds
/// converted to seconds).
/// </summary>
public class OnCollisionSound : BehaviorScript
{
    private int volume;
    private float _repeatDelay;
    private float _lastRepeatTime;

    public override void RegisterEvents()
    {
        MyObject.OnCollision += OnCollision;
    }

    public override void Init()
    {
        volume = ParamInt("volume", 100);
        _repeatDelay = Param("repeat_delay", 0) / 1000;
        // Starting at 0 means the first sound also waits until the object's timer exceeds the
        // delay.
        _lastRepeatTime = 0;
    }

    public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
    {
        // The comparison is strict, so even with a delay of 0, several collisions at the same
        // timer value play only once.
        if (MyObject.Timer - _lastRepeatTime > _repeatDelay)
        {
            _lastRepeatTime = MyObject.Timer;
            string soundId = ParamRandomString("sound_id", "");
            // An empty pick skips playback but still uses up the delay window.
            if (!Utils.IsNullOrEmpty(soundId))
            {
                MyObject.PlaySound(soundId, volume);
            }
        }
    }
}
