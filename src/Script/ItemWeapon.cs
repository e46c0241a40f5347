/*
 * Turns per-level item parameters into a list of stream descriptions, runs them as ShotStream
 * instances that fire from one shared timer, aims the weapon and reports summary stats.
 * RecalculateParams rebuilds the ShotStreamData list through InitStreamParams and then resets the
 * timer. StartInSlot creates one ShotStream per entry, so data added afterwards only runs after
 * the next StartInSlot. Each Update advances FireTimer and may turn the weapon toward the mouse
 * gun or the nearest target. It then sets IsFiring from the item button or a one-frame ManualFire
 * and lets every stream check whether its fire number has advanced. The DPS, heat and fire-rate
 * getters feed TryGetParamSummary.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class ItemWeapon : GemableItemBehavior
    {
        /// <summary>
        /// Runtime streams; null until StartInSlot, which is why every reader here checks for null.
        /// </summary>
        public List<ShotStream> StreamList;
        /// <summary>
        /// When 1, any frame in which a stream fires sets a shell-ready flag on the hero.
        /// </summary>
        public int ShellType;
        /// <summary>
        /// Set on each Update from the button or ManualFire; ShotStream.Update reads it to decide
        /// whether to fire and whether to keep looped sounds and effects alive.
        /// </summary>
        public bool IsFiring;
        /// <summary>
        /// Set while idle once a stream has a shot due, which stops FireTimer from advancing;
        /// cleared as soon as firing starts.
        /// </summary>
        public bool IsFireTimerPaused;
        /// <summary>
        /// Weapon time in seconds shared by all streams; ShotStream.GetCurrFireNumber divides it by
        /// each stream's effective delay to get the current fire number.
        /// </summary>
        public float FireTimer;
        /// <summary>
        /// One-frame fire request from item activation, cleared at the end of every Update.
        /// </summary>
        public bool ManualFire;
        /// <summary>
        /// Reported for "stream_count" when zero or more; the default -1 makes the summary sum
        /// ShotCount instead.
        /// </summary>
        public int DisplayStremaCount;
        public ItemDamageMode DamageMode;

        /// <summary>
        /// Stream descriptions; null until the first RecalculateParams. The AddStreamData overloads
        /// add to it without a null check.
        /// </summary>
        protected List<ShotStreamData> _streamDataList;

        public delegate void OnShotStartHandler(GameObject go, ShotStream stream);
        /// <summary>
        /// Cleared on every RecalculateParams, so handlers must be attached after it runs.
        /// </summary>
        public virtual event OnShotStartHandler OnShotStart;

        public override void Init()
        {
            base.Init();
        }

        public override void StartInSlot()
        {
            base.StartInSlot();

            StreamList = new List<ShotStream>();

            // One stream is built for each description present at this moment.
            _streamDataList?.ForEach(data => AddStream(data));

            IsEnabledAutorack = false;
            IsEnabledMouseGun = false;
            IsEnabledBondShot = false;

            // Outside the shop menu, FireTimer starts at the longest effective delay, so every
            // stream without a start delay is ready on the first firing frame. Example: delays of
            // 0.5 s and 0.2 s with FireRateFactor 1 give FireTimer 0.5, which yields fire numbers
            // 1 and 2 against LastFireNumber 0.
            if (!GameCore.IsShopMenuEnabled)
            {
                foreach (ShotStream ss in StreamList)
                {
                    if (FireTimer < ss.Data.ShotDelay / FireRateFactor)
                    {
                        FireTimer = ss.Data.ShotDelay / FireRateFactor;
                    }
                }
            }
        }

        public override void RegisterEvents()
        {
            base.RegisterEvents();
            // Item activation requests a manual shot, destruction of the hero object tears down
            // the streams' emitters, and a loadout change restarts the fire schedule.
            MyItem.OnActivated += OnActivated;
            MyHero.MyObject.OnDestroy += OnHeroShipDestroy;
            MyHero.OnApplyLoadout += OnApplyLoadout;
        }

        private void OnHeroShipDestroy()
        {
            // Destroys each stream's emitter and stops its sound. The streams stay in StreamList,
            // and ShotStream.Update builds a new emitter if a stream is updated again.
            if (StreamList != null)
            {
                foreach (ShotStream ss in StreamList)
                {
                    ss.Destroy();
                }
            }
        }

        public override void RecalculateParams()
        {
            base.RecalculateParams();
            // Drops all shot-start subscribers; RecalculateParams overrides that add handlers or
            // stream data must do so after calling this base version.
            OnShotStart = null;

            ShellType = ParamInt("shell_type", 0);
            DamageMode = (ItemDamageMode)ParamInt("damage_mode", 0);
            DisplayStremaCount = ParamInt("display_stream_count", -1);
            
            FireTimer = 0;
            _streamDataList = new List<ShotStreamData>();
            ManualFire = false;

            // Drone slots first try keys prefixed "drone_{Level}". If none exist, up to two plain
            // "{Level}" streams (indices 0 and 1) are used instead. All drone streams get zero
            // heat.
            if (MySlot != null && MySlot.SlotType == HeroSlotEnum.drone)
            {
                if (InitStreamParams(string.Format("drone_{0}", MyItem.Level), 100) == 0)
                {
                    InitStreamParams(string.Format("{0}", MyItem.Level), 1);
                }

                foreach (ShotStreamData streamData in _streamDataList)
                {
                    streamData.Heat = 0;
                }
            }
            else
            {
                // Other slots read up to 101 streams, indices 0 to 100, for the item's level, for
                // example keys shot_id_3_0 and shot_id_3_1 for level 3.
                InitStreamParams(string.Format("{0}", MyItem.Level), 100);
            }
            // Resets FireTimer and the LastFireNumber of any existing stream so the schedule
            // restarts from the new data.
            OnApplyLoadout();
        }

        private void OnApplyLoadout()
        {
            // Also runs from the hero's loadout event. With FireTimer 0 every fire number is 0 or
            // below, so no stream counts as ready until a full delay has passed.
            FireTimer = 0;

            if (StreamList != null)
            {
                foreach (ShotStream ss in StreamList)
                {
                    ss.LastFireNumber = 0;
                }
            }
        }

        public void OnReRegisterEvents(GameObject go)
        {
            // ShotStream hooks this onto each shot's OnReRegisterEvents, so a shot that
            // re-registers its events still routes its collisions to the item.
            go.OnCollision += MyItem.DoOnCollision;
        }

        /// <summary>
        /// Reads consecutive streams with suffix "{suffixPrefix}_{index}" from index 0 up to
        /// maxCount inclusive, stopping at the first index with no shot_id key. Returns the index
        /// where it stopped, or maxCount + 1 if no key was missing. Example: shot_id_3_0 and
        /// shot_id_3_1 present and shot_id_3_2 absent returns 2. A result of 0 means nothing was
        /// found.
        /// </summary>
        private int InitStreamParams(string suffixPrefix, int maxCount)
        {
            int streamIndex = 0;
            for (; streamIndex <= maxCount; streamIndex++)
            {
                ShotStreamData streamData;
                string suffix = $"{suffixPrefix}_{streamIndex}";
                string shotId = ParamString($"shot_id_{suffix}");
                if (shotId == null)
                {
                    break;
                }

                
                if ((streamData = AddStreamData()) != null)
                {
                    streamData.ShotData = GameCore.GetPartData(shotId);

                    // An absent gun_fire_id key leaves GunFireData as the new object holds it; the
                    // literal "none" clears it explicitly.
                    shotId = ParamString($"gun_fire_id_{suffix}");
                    if (shotId != null)
                    {
                        if (Utils.Equals(shotId, "none"))
                        {
                            streamData.GunFireData = null;
                        }
                        else
                        {
                            streamData.GunFireData = GameCore.GetPartData(shotId);
                        }
                    }

                    streamData.IsSoundLooped = ParamBool($"sound_loop_{suffix}");
                    streamData.IsSingleShot = ParamBool($"single_shot_{suffix}");
                    // Angle keys are written in degrees and stored in radians.
                    streamData.ArcRange = ParamRange($"arc_{suffix}") * Utils.DegToRadMult;
                    streamData.ArcSpeed = Param($"arc_speed_{suffix}");
                    streamData.SpreadMode = ParamInt($"spread_{suffix}");
                    streamData.ShotSpeedRange = ParamRange($"shot_speed_{suffix}", 200);
                    streamData.ShotRotationSpeedRange = ParamRange($"shot_rotation_speed_{suffix}") * Utils.DegToRadMult;
                    streamData.ShotDamage = Param($"shot_damage_{suffix}", 1);
                    streamData.ShotCount = ParamInt($"shot_count_{suffix}", 1);
                    // Times are configured in milliseconds and stored in seconds; the delay
                    // defaults to 1000 ms, which is one volley per second.
                    streamData.ShotDelay = Param($"delay_{suffix}", 1000) / 1000f;
                    streamData.ShotRotationRange = ParamRange($"shot_angle_{suffix}") * Utils.DegToRadMult;
                    streamData.IsShotAngleAbsolute = ParamBool($"shot_angle_absolute_{suffix}");
                    streamData.StartDelay = Param($"start_delay_{suffix}") / 1000f;
                    streamData.OffsetRange = ParamVector2Range($"offset_{suffix}");
                    streamData.Heat = Param($"heat_{suffix}");
                    // Scale is a percentage, so the default 100 becomes 1.0.
                    streamData.ShotScaleRange = ParamRange($"scale_{suffix}", 100) / 100;
                    // The default -1000 ms becomes -1 s, which the check below treats as "use the
                    // shot part's own LifeTime".
                    streamData.ShotLifeTimeRange = ParamRange($"shot_life_time_{suffix}", -1000) / 1000;
                    streamData.IsLifeTimeUsedToDPS = ParamBool($"shot_life_time_dps_{suffix}");
                    streamData.GunFireScale = ParamVector2($"gun_fire_scale_{suffix}", 100, 100) / 100;
                    streamData.GunFireoOffset = ParamVector2($"gun_fire_offset_{suffix}");
                    streamData.IsGunFireLooped = ParamBool($"gun_fire_looped_{suffix}");
                    streamData.IsSingleGunFire = ParamBool($"single_gun_fire_{suffix}");
                    streamData.GunFireUseStreamRotation = ParamBool($"gun_fire_stream_angle_{suffix}");
                    streamData.ZOrder = ParamInt($"zorder_{suffix}");
                    streamData.ResetFire = ParamBool($"reset_fire_{suffix}");
                    streamData.SoundId = ParamString($"sound_{suffix}");
                    // "none" disables the fire sound, just as an absent key does.
                    if (Utils.Equals(streamData.SoundId,"none"))
                    {
                        streamData.SoundId = null;
                    }

                    streamData.SoundStopId = ParamString($"sound_stop_{suffix}");

                    streamData.ShotAsChild = ParamBool($"child_shot_{suffix}");
                    // Only From is tested, so the default range of -1 is replaced by the part's
                    // LifeTime whenever shot data was found.
                    if (streamData.ShotLifeTimeRange.From < 0 && streamData.ShotData != null)
                    {
                        streamData.ShotLifeTimeRange = new FloatRange(streamData.ShotData.LifeTime);
                    }
                    // Optional flat array of path control points; ShotStream.CreateShots turns it
                    // into a per-shot Bezier path, mirrored according to PathFlipMode.
                    float[] q = ParamArray($"path_{suffix}");
                    if (q != null)
                    {
                        streamData.SetPathControlPoints(q);
                    }
                    streamData.PathFlipMode = ParamInt($"path_flip_{suffix}");
                }
            }
            return streamIndex;
        }

        public void DoOnShotStart(GameObject shotObject, ShotStream stream)
        {
            // Weapon-level subscribers run first, then the hero is notified; ShotStream calls this
            // once for each shot it creates.
            if (OnShotStart != null)
            {
                OnShotStart(shotObject, stream);
            }
            MyHero.DoOnShotStart(shotObject);
        }

        public override bool TryGetParamSummary(string name, out float value, out float finalValue)
        {
            // "stream_count" is handled only once stream data exists; otherwise the name falls
            // through the checks below to the base class.
            if (_streamDataList != null && Utils.Equals(name, "stream_count"))
            {
                if (DisplayStremaCount >= 0)
                {
                    value = finalValue = DisplayStremaCount;
                }
                else
                {
                    // Without an override the count is the total number of shots per volley; two
                    // streams of 3 and 1 shots give 4.
                    value = 0;
                    foreach (ShotStreamData streamData in _streamDataList)
                    {
                        value += streamData.ShotCount;
                    }
                    finalValue = value;
                }
                return true;
            }
            if (Utils.Equals(name, "dps"))
            {
                value = GetDPS();
                finalValue = GetFinalDPS();
                return true;
            }
            if (Utils.Equals(name, "heat_per_sec"))
            {
                value = GetHeatPerSec();
                finalValue = GetFinalHeatPerSec();
                return true;
            }
            if (Utils.Equals(name, "fire_rate"))
            {
                value = GetFireRate();
                finalValue = GetFinalFireRate();
                return true;
            }
            return base.TryGetParamSummary(name, out value, out finalValue);
        }

        /// <summary>
        /// Base DPS from configuration alone is damage × shots ÷ delay per stream; 10 damage, 2
        /// shots and 0.5 s give 40. Lifetime-based streams are multiplied again by average lifetime
        /// and shot count, so an average of 1.5 s turns that 40 into 120.
        /// </summary>
        public override float GetDPS()
        {
            float dps = 0;
            if (_streamDataList != null)
            {
                foreach (ShotStreamData streamData in _streamDataList)
                {
                    float d = streamData.ShotDamage * streamData.ShotCount / streamData.ShotDelay;
                    if (streamData.IsLifeTimeUsedToDPS)
                    {
                        d *= streamData.ShotLifeTimeRange.GetAverage() * streamData.ShotCount;
                    }
                    dps += d;
                }
            }
            return dps;
        }

        /// <summary>
        /// Same sum with the weapon's factors applied. Damage is scaled by GetDamageFactor and
        /// lifetime by LifeTimeFactor. The delay is shortened by FireRateFactor, so a factor of 2
        /// turns 0.5 s into 0.25 s and doubles the result. The hero bonus, object scale and
        /// HeroTotalDPSPercent mode used in ShotStream do not enter this figure.
        /// </summary>
        public float GetFinalDPS()
        {
            float dps = 0;
            if (_streamDataList != null)
            {
                foreach (ShotStreamData streamData in _streamDataList)
                {
                    float d = streamData.ShotDamage * GetDamageFactor() * streamData.ShotCount;
                    d /= streamData.ShotDelay / FireRateFactor;
                    if (streamData.IsLifeTimeUsedToDPS)
                    {
                        d *= streamData.ShotLifeTimeRange.GetAverage() * streamData.ShotCount * LifeTimeFactor;
                    }
                    dps += d;
                }
            }
            return dps;
        }

        /// <summary>
        /// Configured heat per second is heat × shots ÷ delay, so 2 heat, 3 shots and 0.5 s give
        /// 12.
        /// </summary>
        public float GetHeatPerSec()
        {
            float hps = 0;
            _streamDataList?.ForEach(data => hps += data.Heat * data.ShotCount / data.ShotDelay);
            return hps;
        }

        /// <summary>
        /// Uses the live streams, which also apply HeatFactor and FireRateFactor, and falls back to
        /// the configured value before StartInSlot has created them.
        /// </summary>
        public float GetFinalHeatPerSec()
        {
            float hps = 0;
            if (StreamList != null)
            {
                foreach (ShotStream ss in StreamList)
                {
                    hps += ss.GetHeatPerSec();
                }
            }
            else
            {
                return GetHeatPerSec();
            }
            return hps;
        }

        /// <summary>
        /// Sums each description's FireRate; GetFinalFireRate scales that sum by FireRateFactor.
        /// </summary>
        public float GetFireRate()
        {
            float fireRate = 0;
            _streamDataList?.ForEach(data => fireRate += data.FireRate);
            return fireRate;
        }

        public float GetFinalFireRate()
        {
            return GetFireRate() * FireRateFactor;
        }

        /// <summary>
        /// Subclasses call this after base.RecalculateParams to append a stream with their own
        /// settings; it becomes a running stream only when StartInSlot next builds StreamList.
        /// </summary>
        public ShotStreamData AddStreamData()
        {
            ShotStreamData streamData = new ShotStreamData();
            _streamDataList.Add(streamData);
            return streamData;
        }

        public void AddStreamData(ShotStreamData streamData)
        {
            _streamDataList.Add(streamData);
        }

        /// <summary>
        /// Needs StreamList from StartInSlot; the new stream attaches its emitter to the weapon's
        /// muzzle when it is constructed.
        /// </summary>
        public ShotStream AddStream(ShotStreamData data)
        {
            ShotStream ss = new ShotStream(this, data);
            StreamList.Add(ss);
            return ss;
        }

        private void OnActivated()
        {
            // Consumed by the next Update and cleared at its end, so one activation fires for one
            // frame.
            ManualFire = true;
        }
//update
        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            // The timer advances before the paused flag is re-evaluated below, so the frame on
            // which firing resumes adds no time; a stream that is already due still fires on it.
            if (!IsFireTimerPaused)
            {
                FireTimer += elapsedTime;
            }

            // Mouse aiming takes priority over auto-tracking; StartInSlot sets both flags to
            // false.
            if (IsEnabledMouseGun && !GameCore.IsShopMenuEnabled && MyHero.MouseGun != null)
            {
                UpdateMouseGun(elapsedTime);
            }
            else if (IsEnabledAutorack)
            {
                UpdateAutotrack(elapsedTime);
            }

            if (MyItem.IsButtonDownAndReady || ManualFire)
            {
                IsFiring = true;
            }
            else
            {
                IsFiring = false;
            }

            if (StreamList != null)
            {
                bool isShot = false;

                if (IsFiring)
                {
                    IsFireTimerPaused = false;
                }

                // While idle, the timer freezes as soon as any stream has a shot due. The due
                // volley then fires the moment firing resumes, and idle time does not run ahead of
                // the schedule.
                foreach (ShotStream ss in StreamList)
                {
                    if (!IsFiring && ss.IsShotReady())
                    {
                        IsFireTimerPaused = true;
                    }
                    if (ss.Update(elapsedTime))
                    {
                        isShot = true;
                    }
                }
                // With ShellType 1, any stream firing this frame marks a shell ready on the hero.
                // It uses the jet-pack flag when the ship slot fires while the jet pack is active.
                if (isShot && ShellType == 1)
                {
                    if (MyHero.IsJetPackActive && MySlot.SlotType == HeroSlotEnum.ship)
                    {
                        MyHero.IsJetPackShellReady = true;
                    }
                    else
                    {
                        MyHero.IsShellReady = true;
                    }
                }
            }

            ManualFire = false;
        }

        private void UpdateMouseGun(float elapsedTime)
        {
            float wepoRot;

            // Aims at the mouse gun's position minus one frame of layer scroll. The aim is
            // measured against the jet pack's rotation for a ship slot with an active jet pack,
            // otherwise against the slot; an inactive mouse gun gives a target of 0.
            if (MyHero.MouseGun.IsActive)
            {
                if (MySlot.SlotType == HeroSlotEnum.ship && MyHero.IsJetPackActive)
                {
                    wepoRot = Utils.GetRotationTo(MyObject.WorldPosition,
                        MyHero.MouseGun.WorldPosition - MyLayer.ScrollSpeed * elapsedTime,
                        MyHero.JetPackObject.WorldRotation);
                }
                else
                {
                    wepoRot = Utils.GetRotationTo(MyObject.WorldPosition,
                        MyHero.MouseGun.WorldPosition - MyLayer.ScrollSpeed * elapsedTime,
                        MySlot.WorldRotation);
                }
            }
            else
            {
                wepoRot = 0;
            }
            float myRot;
            // The current angle comes from the spine connector when there is one, read in degrees
            // with a -90 offset, otherwise from the object's rotation.
            if (MyObject.SpineConnector != null)
            {
                myRot = Utils.DegToRad(MyObject.SpineConnector.GetWorldAngle() - 90);
            }
            else
            {
                myRot = MyObject.Rotation;
            }

            // Shifts the current angle by a full turn so the difference to the target stays within
            // ±π and the turn takes the short way. A current angle of 3.0 and a target of -3.0
            // differ by 6.0, so the current angle becomes about -3.28 and only 0.28 rad remain.
            if (myRot - wepoRot < -MathHelper.Pi)
            {
                myRot += MathHelper.TwoPi;
            }
            else if (myRot - wepoRot > MathHelper.Pi)
            {
                myRot -= MathHelper.TwoPi;
            }

            // Moves toward the target with a step of 5 × elapsedTime, about 0.083 at 60 frames per
            // second.
            Utils.ChangeValueToTarget(ref myRot, wepoRot, 5 * elapsedTime);
            if (MyObject.SpineConnector != null)
            {
                // Writes back in the connector's terms: degrees relative to the parent's world
                // rotation, with +90 undoing the -90 used when reading.
                MyObject.SpineConnector.SetAngle(
                    Utils.RadToDeg(myRot - MyObject.ParentObject.WorldRotation) + 90, false);

            }
            else
            {
                MyObject.SetRotation(myRot);
            }
        }

        private void UpdateAutotrack(float elapsedTime)
        {
            // Same turning as UpdateMouseGun, but it aims at the nearest target within 1200 units.
            // Enemy missiles count as targets only if ExtraHitTo includes them.
            TargetClass tClass = TargetClass.AllEnemy;
            if ((ExtraHitTo & PhysClass.MissileEnemy) != 0)
            {
                tClass |= TargetClass.MissileEnemy;
            }
            GameObject target = MyObject.FindNearestTarget(tClass, 1200);
            if (target == null)
            {
                // When no enemy is in range, the nearest Man target within the same radius is
                // tried.
                target = MyObject.FindNearestTarget(TargetClass.Man, 1200);
            }
            float wepoRot;
            if (target != null)
            {
                wepoRot = Utils.GetRotationTo(MyObject.WorldPosition, target.GetTargetWorldPosition(), MySlot.WorldRotation);
            }
            else
            {
                // With no target at all, the weapon turns back toward 0.
                wepoRot = 0;
            }
            float myRot;
            if (MyObject.SpineConnector != null)
            {
                myRot = Utils.DegToRad(MyObject.SpineConnector.GetWorldAngle() - 90);
            }
            else
            {
                myRot = MyObject.Rotation;
            }

            if (myRot - wepoRot < -MathHelper.Pi)
            {
                myRot += MathHelper.TwoPi;
            }
            else if (myRot - wepoRot > MathHelper.Pi)
            {
                myRot -= MathHelper.TwoPi;
            }

            Utils.ChangeValueToTarget(ref myRot, wepoRot, 5 * elapsedTime);
            if (MyObject.SpineConnector != null)
            {
                MyObject.SpineConnector.SetAngle(Utils.RadToDeg(myRot - MyObject.ParentObject.WorldRotation) + 90, false);

            }
            else
            {
                MyObject.SetRotation(myRot);
            }
        }
    }
}
