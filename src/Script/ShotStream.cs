/*
 * Runs one firing channel of an ItemWeapon: an emitter object on the weapon's muzzle that fires
 * volleys on a schedule taken from the weapon's shared FireTimer. A stream's fire number counts
 * the whole effective delays that have passed after its start delay. When that number exceeds
 * LastFireNumber and the weapon is firing, Update calls CreateShots, plays sounds and spawns the
 * gun-fire effect. CreateShots places ShotCount shots using the spread mode or the arc sweep and
 * sets their damage, lifetime and hit mask. Each shot then follows the shared Bezier path, a path
 * from Data or a straight velocity, and adds heat to the hero.
 */
using System;
using Microsoft.Xna.Framework;
using SyreVel.JnG;
using SyreVel.Sound;

namespace SyreVel.Script
{
    public class ShotStream
    {
        public ItemWeapon MyWeapon;

        /// <summary>
        /// Emitter parented to the muzzle; its rotation carries the spread angle or the arc sweep,
        /// and Update recreates it if it is destroyed.
        /// </summary>
        public GameObject MyObject;
        public ShotStreamData Data;
        /// <summary>
        /// +1 sweeps toward ArcRange.To, -1 toward ArcRange.From.
        /// </summary>
        public int ArcDirection;
        public float WidthOffsetPercentage;
        /// <summary>
        /// Taken from Data at construction; each shot picks its speed from it.
        /// </summary>
        public FloatRange ShotSpeedRange;
        /// <summary>
        /// When set, as HeroWeaponSinus does, every shot of this stream is given this same path
        /// object instead of its own.
        /// </summary>
        public BezierPath BezierPath;
        public GameObject GunFireObject;

        /// <summary>
        /// Fire number of the last volley; IsShotReady compares GetCurrFireNumber against it.
        /// </summary>
        public long LastFireNumber;
        
        //nro disparo
        public long ShotNumber;

        public delegate void PrepareStream(ShotStream stream);
        /// <summary>
        /// Optional hook run just before each volley.
        /// </summary>
        public PrepareStream PrepareMyStream;
        private ISound2D _fireSound;
        /// <summary>
        /// Seconds a looped sound keeps playing after firing stops.
        /// </summary>
        private float _fireSoundTimer;
        /// <summary>
        /// The most recent shot: single-shot streams destroy it before the next volley, and
        /// gun-fire rotation can follow it.
        /// </summary>
        private GameObject _shotObject;
        /// <summary>
        /// The weapon object seen last; a change restarts the looped sound.
        /// </summary>
        private GameObject _oldWeaponMyObject;
        /// <summary>
        /// Starts true so that no stop sound plays before the stream has ever fired.
        /// </summary>
        private bool _wasStopSoundPlayed = true;

        public float GetShotDamage()
        {
            // In HeroTotalDPSPercent mode, ShotDamage is a percentage of the hero's total DPS, so
            // 50 with a total of 200 gives 100.
            if (MyWeapon.DamageMode == ItemDamageMode.HeroTotalDPSPercent)
            {
                return Data.ShotDamage / 100 * MyWeapon.MyHero.GetTotalDPS();
            }
            else
            {
                return Data.ShotDamage;
            }
        }

        public float GetHeatPerSec()
        {
            // Example: heat 2, 3 shots and HeatFactor 1 give 6; a delay of 0.5 s with
            // FireRateFactor 2 gives 0.25 s, for 24 heat per second.
            return Data.Heat * Data.ShotCount * MyWeapon.HeatFactor /
                   (Data.ShotDelay / MyWeapon.FireRateFactor);
        }

        public long GetCurrFireNumber()
        {
            // The cast truncates toward zero, so FireTimer 1.3, StartDelay 0.2, delay 0.5 and
            // factor 1 give 2.2, which becomes 2. During the start delay the result is 0 or less,
            // so no shot is ready.
            return (long)((MyWeapon.FireTimer - Data.StartDelay) / (Data.ShotDelay / MyWeapon.FireRateFactor));
        }

        public ShotStream(ItemWeapon weapon, ShotStreamData data)
        {
            Data = data;
            MyWeapon = weapon;
            LastFireNumber = 0;
            MyObject = new GameObject();

            // Requires the weapon's muzzle to exist already.
            MyWeapon.MyMuzzle.AddChild(MyObject, 0);
            _oldWeaponMyObject = MyWeapon.MyObject;
            ShotSpeedRange = Data.ShotSpeedRange;
            ArcDirection = 1;
        }

        public void Destroy()
        {
            // Update rebuilds a destroyed emitter, so a stream that keeps being updated comes back
            // to life.
            StopSound();
            if (MyObject != null)
            {
                MyObject.Destroy();
            }
        }

        private void CreateShots()
        {
            // A zero or negative count fires nothing and forgets the previous shot.
            if (Data.ShotCount <= 0)
            {
                _shotObject = null;
                return;
            }

            for (int i = 0; i < Data.ShotCount; i++)
            {
                MyObject.ResetPrecalculations();
                Vector2 offset;
                float arc = 0;

                // Without an arc sweep, the spread mode picks each shot's arc and offset.
                if (Data.ArcSpeed == 0)
                {
                    switch (Data.SpreadMode)
                    {
                        // Mode 1 spaces shots evenly and includes both ends: ArcRange -30 to 30
                        // with 3 shots gives a step of 30 and arcs of -30, 0 and 30 (stored as
                        // radians). A single shot sits at From.
                        case 1:
                            float arcStep;
                            Vector2 offsetStep;
                            if (Data.ShotCount > 1)
                            {
                                arcStep = (Data.ArcRange.To - Data.ArcRange.From) / (Data.ShotCount - 1);
                                offsetStep = new Vector2((Data.OffsetRange.ToX - Data.OffsetRange.FromX) / (Data.ShotCount - 1),
                                    (Data.OffsetRange.ToY - Data.OffsetRange.FromY) / (Data.ShotCount - 1));
                            }
                            else
                            {
                                arcStep = 0;
                                offsetStep = Vector2.Zero;
                            }
                            arc = Data.ArcRange.From + i * arcStep;
                            offset = new Vector2(Data.OffsetRange.FromX + i * offsetStep.X, Data.OffsetRange.FromY + i * offsetStep.Y);
                            break;
                        // Mode 2 splits the range into ShotCount equal slices and places each shot
                        // at random inside its own slice. With -30 to 30 and 3 shots, the slices
                        // are 20 wide and start at -30, -10 and 10. The Y offset is fully random.
                        case 2:
                            arcStep = (Data.ArcRange.To - Data.ArcRange.From)/Data.ShotCount;
                            offsetStep = new Vector2((Data.OffsetRange.ToX - Data.OffsetRange.FromX)/Data.ShotCount,
                                (Data.OffsetRange.ToY - Data.OffsetRange.FromY)/Data.ShotCount);
                            arc = Data.ArcRange.From + i*arcStep + Utils.GetRandom(0, arcStep);
                            offset = new Vector2(Data.OffsetRange.FromX + i * offsetStep.X + Utils.GetRandom(0, offsetStep.X),
                                Data.OffsetRange.GetRandomY());

                            break;
                        default://random
                            arc = Data.ArcRange.GetRandom();
                            offset = Data.OffsetRange.GetRandom();
                            break;
                    }

                    // Child shots get their rotation set directly after creation, so only free
                    // shots rotate the emitter here.
                    if (!Data.ShotAsChild)
                    {
                        MyObject.SetRotation(arc);
                    }
                }
                else
                {
                    // In sweep mode the arc comes from Update; ResetFire restarts the sweep on
                    // each shot at the edge facing away from the sign of ArcSpeed.
                    if (Data.ResetFire)
                    {
                        if (Data.ArcSpeed < 0)
                        {
                            arc = Data.ArcRange.To;
                            ArcDirection = -1;
                        }
                        else
                        {
                            arc = Data.ArcRange.From;
                            ArcDirection = 1;
                        }

                        MyObject.SetRotation(arc);
                    }
                    offset = Data.OffsetRange.GetRandom();
                }

                // Random per-shot jitter within ±StreamAngleRandom/2.
                float streamAngle = Utils.GetRandom(-MyWeapon.StreamAngleRandom / 2, MyWeapon.StreamAngleRandom / 2);
                if (Data.ShotAsChild)
                {
                    // Child shots live under the emitter; their offset and rotation are set after
                    // activation below.
                    _shotObject = MyObject.CreateChildByPartData(Data.ShotData, true);
                    if (_shotObject != null)
                    {
                        _shotObject.SetScale(Data.ShotScaleRange.GetRandom());
                    }
                }
                else
                {
                    // Free shots start at the offset rotated into world space around the emitter.
                    Vector2 position = Utils.RotateVector2(offset, MyObject.WorldRotation);
                    position += MyObject.WorldPosition;
                    float shotRotation;
                    if (Data.IsShotAngleAbsolute)
                    {
                        // An absolute angle is measured from the hero's rotation and ignores both
                        // the emitter and the jitter.
                        shotRotation = MyWeapon.MyHero.MyObject.WorldRotation + Data.ShotRotationRange.GetRandom();
                    }
                    else
                    {
                        shotRotation = MyObject.WorldRotation + Data.ShotRotationRange.GetRandom() + streamAngle;
                    }
                    // The shot's scale is multiplied by the weapon object's world scale.
                    _shotObject = MyWeapon.MyHero.MyObject.MyLayer.CreateObjectByPartData(Data.ShotData, position,
                        new Vector2(Data.ShotScaleRange.GetRandom()) * MyWeapon.MyObject.WorldScale, shotRotation, Data.ZOrder, true);
                }

                if (_shotObject != null)
                {
                    float wepoRot = MyObject.WorldRotation + streamAngle;

                    _shotObject.MyItem = MyWeapon.MyItem;
                    var shotData = new HeroShot.HeroShotData()
                    {
                        StartObject = MyObject,
                        Number = ShotNumber,
                        Speed = ShotSpeedRange.GetRandom()
                    };
                    _shotObject.BehaviorData = shotData;
                    // Lifetime is clamped to 0–10 s before LifeTimeFactor is applied.
                    _shotObject.LifeTime = Utils.Clamp(Data.ShotLifeTimeRange.GetRandom(), 0, 10) * MyWeapon.LifeTimeFactor;
                    // Damage is built up in order: base or percent-of-DPS damage, the weapon
                    // damage factor, the average lifetime for lifetime-based streams, the hero's
                    // bonus factor and the weapon object's X scale.
                    _shotObject.Damage = GetShotDamage() * MyWeapon.GetDamageFactor();
                    if (Data.IsLifeTimeUsedToDPS)
                    {
                        _shotObject.Damage *= Data.ShotLifeTimeRange.GetAverage() * MyWeapon.LifeTimeFactor;
                    }
                    _shotObject.Damage *= MyWeapon.MyHero.GetBonusWeaponDamageFactor();
                    _shotObject.Damage *= MyWeapon.MyObject.Scale.X;
                    _shotObject.OnReRegisterEvents += MyWeapon.OnReRegisterEvents;

                    _shotObject.Init();
                    _shotObject.LevelInit();

                    _shotObject.Activate();

                    if (_shotObject.RigidBody != null)
                    {
                        // ExtraHitTo is merged into the hit mask of the activated shot's body.
                        if (MyWeapon.ExtraHitTo != PhysClass.Undefined)
                        {
                            _shotObject.RigidBody.HitTo |= MyWeapon.ExtraHitTo;
                        }
                    }

                    if (Data.ShotAsChild)
                    {
                        // Child offsets use the emitter's local rotation because the shot's
                        // position is relative to its parent.
                        Vector2 position = Utils.RotateVector2(offset, MyObject.Rotation);
                        _shotObject.SetPosition(position.X, position.Y);
                        _shotObject.SetRotation(arc + streamAngle);
                    }

                    // Path priority is the stream's shared path, then Data's control points, then
                    // straight flight.
                    if (BezierPath != null)
                    {
                        _shotObject.MyPath = BezierPath;
                        _shotObject.PathSpeed = shotData.Speed;
                    }
                    else if (Data.PathControlPointList != null)
                    {
                        _shotObject.MyPath = new BezierPath("shot_path", _shotObject);
                        foreach (Vector2 point in Data.PathControlPointList)
                        {
                            // PathFlipMode 1 mirrors X, 2 mirrors Y and 3 mirrors both; the points
                            // are then offset to the shot's world position.
                            _shotObject.MyPath.AddPoint(
                                new Vector2(point.X*(Data.PathFlipMode == 1 || Data.PathFlipMode == 3 ? -1 : 1),
                                    point.Y*(Data.PathFlipMode > 1 ? -1 : 1)) + _shotObject.WorldPosition);
                        }

                        // The points are laid out for an emitter facing 90°. Any other rotation,
                        // or any jitter, rotates the path by the difference; otherwise only its
                        // length is computed.
                        if (MyObject.WorldRotation != Utils.DegToRad(90) ||
                            streamAngle != 0)
                        {
                            _shotObject.MyPath.Rotate(MyObject.WorldRotation + Utils.DegToRad(-90) + streamAngle);
                        }
                        else
                        {
                            _shotObject.MyPath.CalculateLength();
                        }
                        _shotObject.PathSpeed = shotData.Speed;
                    }
                    else
                    {
                        // Adds the level's scroll speed to the shot's own speed along the aim
                        // angle.
                        _shotObject.SetVelocity(Utils.GetVelocityVector2(shotData.Speed, wepoRot) +
                                                        MyWeapon.MyLevel.ScrollSpeed);
                    }
                    _shotObject.RotationSpeed = Data.ShotRotationSpeedRange.GetRandom();
                    MyWeapon.DoOnShotStart(_shotObject, this);
                    GameJnG.AchievementManager.RaiseLevelAchievedCount(AchievementCountTypeEnum.FiredShots);
                    ProcessShot();
                }

                // The shot number and the hero's heat advance for every slot in the volley, even
                // when the shot object could not be created.
                ShotNumber++;
                MyWeapon.MyHero.AddHeat(Data.Heat * MyWeapon.HeatFactor);
            }
        }

        private void ProcessShot()
        {
            if (MyWeapon.ShotBehaviorDataList != null)
            {
                // Each weapon-level shot behavior is attached to the shot just created.
                foreach (BehaviorData b in MyWeapon.ShotBehaviorDataList)
                {
                    _shotObject.AddBehaviorScript(b, false);
                }
            }
        }

        public bool IsShotReady()
        {
            return GetCurrFireNumber() > LastFireNumber;
        }

        public void StopSound()
        {
            if (_fireSound != null)
            {
                _fireSound.Stop();
                _fireSound = null;
            }
        }

        public bool Update(float elapsedTime)
        {
            bool isFired = false;
            // Restores the emitter after Destroy, or when its object has been destroyed.
            if (MyObject == null || MyObject.IsDestroyed)
            {
                MyObject = new GameObject();
                MyWeapon.MyMuzzle.AddChild(MyObject, 0);
            }
            else if (MyWeapon.MyMuzzle != null && MyObject.ParentObject != MyWeapon.MyObject)
            {
                MyWeapon.MyMuzzle.AddChild(MyObject, 0);
            }
            // Drops the reference once the shot is gone, so the single-shot and gun-fire logic
            // stop using it.
            if (_shotObject != null && _shotObject.IsDestroyed)
            {
                _shotObject = null;
            }
            // Sweeps the emitter back and forth between ArcRange.From and ArcRange.To at
            // |ArcSpeed| degrees per second, flipping direction when ChangeValueToTarget returns
            // true.
            if (Data.ArcSpeed != 0)
            {
                
                float arc = MyObject.Rotation;
                
                if (ArcDirection > 0)
                {
                    if (Utils.ChangeValueToTarget(ref arc, Data.ArcRange.To, Math.Abs(Data.ArcSpeed) * Utils.DegToRadMult * elapsedTime))
                    {
                        ArcDirection = -1;
                    }
                }
                else
                {
                    if (Utils.ChangeValueToTarget(ref arc, Data.ArcRange.From, Math.Abs(Data.ArcSpeed) * Utils.DegToRadMult * elapsedTime))
                    {
                        ArcDirection = 1;
                    }
                }
                MyObject.SetRotation(arc);
            }

            if (MyWeapon.IsFiring)
            {
                if (IsShotReady())
                {
                    if (PrepareMyStream != null)
                    {
                        PrepareMyStream(this);
                    }
                    // Jumping straight to the current fire number makes missed intervals produce
                    // one volley, not a catch-up burst.
                    LastFireNumber = GetCurrFireNumber();

                    // Single-shot streams keep at most one live shot by destroying the previous
                    // one.
                    if (Data.IsSingleShot && _shotObject != null)
                    {
                        _shotObject.Destroy();
                        _shotObject = null;
                    }
                    CreateShots();
                    // Non-looped sounds play once per volley; looped ones are started further
                    // down.
                    if (!Data.IsSoundLooped && Data.SoundId != null)
                    {
                        _fireSound = MyObject.PlaySound(Data.SoundId, 100, false);
                    }
                    // A new gun-fire effect spawns on every volley unless IsSingleGunFire is set
                    // and one is still alive.
                    if (GunFireObject == null || GunFireObject.IsDestroyed || !Data.IsSingleGunFire)
                    {
                        if (Data.GunFireData != null)
                        {
                            GunFireObject = MyObject.CreateChildByPartData(Data.GunFireData, true);
                            if (GunFireObject != null)
                            {
                                GunFireObject.SetPosition(Data.GunFireoOffset);
                                GunFireObject.SetScale(Data.GunFireScale);
                            }
                        }
                    }
                    isFired = true;
                }
                // When the weapon's object changes, the old looped sound is stopped so that it
                // restarts below.
                if (MyWeapon.MyObject != _oldWeaponMyObject)
                {
                    _oldWeaponMyObject = MyWeapon.MyObject;
                    StopSound();
                }
                if (_fireSound == null && Data.IsSoundLooped && Data.SoundId != null )
                {
                    _fireSound = MyObject.PlaySound(Data.SoundId, 100, Data.IsSoundLooped);
                    _fireSoundTimer = 0.2f;
                }
                _wasStopSoundPlayed = false;
            }
            else
            {
                // After firing stops, a looped sound runs out its grace time and is then stopped.
                if (_fireSound != null && Data.IsSoundLooped)
                {
                    _fireSoundTimer -= elapsedTime;
                    if (_fireSoundTimer <= 0)
                    {
                        _fireSound.Stop();
                        _fireSound = null;
                    }
                }

                // The stop sound plays once for each change from firing to idle.
                if (!_wasStopSoundPlayed && Data.SoundStopId != null)
                {
                    MyObject.PlaySound(Data.SoundStopId, 100, false);
                    _wasStopSoundPlayed = true;
                }
            }

            if (GunFireObject != null)
            {
                if (GunFireObject.IsDestroyed)
                {
                    GunFireObject = null;
                }
                else
                {
                    // While firing, a looped gun-fire effect keeps getting 0.1 s of lifetime, so
                    // it dies shortly after firing stops.
                    if (Data.IsGunFireLooped && MyWeapon.IsFiring)
                    {
                        GunFireObject.LifeTime = 0.1f;
                    }
                    // The effect either copies the last shot's rotation or is set to 0.
                    if (Data.GunFireUseStreamRotation)
                    {
                        if (_shotObject != null)
                        {
                            GunFireObject.SetRotation(_shotObject.Rotation);
                        }
                    }
                    else
                    {
                        GunFireObject.SetRotation(0);
                    }
                }
            }
            // ItemWeapon.Update uses this result to set the hero's shell-ready flags.
            return isFired;
        }
    }
}
