/*
 * Represents one player's ship. It builds the ship's game object from the ship's part map, derives
 * stats such as speed, HP, shield, mana, heat and damage factors from the items in the slots, and
 * steers the ship either from player input or from one of several autopilot modes. SetShip
 * attaches a HeroShip. CreateSmallShip then spawns the object, positions the slots and calls
 * RebuildShipConfiguration, which recomputes every derived value and restarts the slot items. Each
 * frame, Update clears the key arrays, lets ParseInput fill them or drive an autopilot, then
 * advances heat, shield, mana, the slots and the HUD. Item code hooks into the events here, and
 * ClearEvents empties most of them on every rebuild.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SyreVel;
using SyreVel.Script;
using SyreVel.Sound;
using SyreVel.JnG;
using System;
using System.Collections.Generic;

namespace SyreVel.JnG
{
    /// <summary>
    /// Static state is shared by all heroes: the HP label text loaded by SetTexts, and the
    /// supercharged-bomb behavior template that DoOnBombStart rewrites before each use.
    /// </summary>
    public class Hero
    {
        /// <summary>
        /// Damage is passed by reference so subscribers can change it. DoOnHitBegin raises this
        /// after shield absorption and the hull boost factor, but before the one-point cap applied
        /// when Zeldor Panzer is on.
        /// </summary>
        public delegate void OnHitBeginHandler(ref float damage, DamageTypeEnum damageType, GameObject hittingObject);
        public delegate void OnShotStartHandler(GameObject go);
        public delegate void OnApplyLoadouthandler();
        public delegate void OnCollisionHandler(GameObject go, Vector2 contactPoint, Vector2 normal);
        public delegate void OnFieldSeparationHandler(GameObject go);

        /// <summary>
        /// Filled by SetTexts. AddHPTextParticle puts it in front of every HP number, so SetTexts
        /// must run before any HP particle is shown.
        /// </summary>
        private static string _strHPText;
        /// <summary>
        /// Update switches PartHpCritical on once ShipHPPercent is at or below 0.25. The same 0.25
        /// value is also used as a time in seconds: as the cooling delay in UpdateHeat, and as the
        /// shortest random wait in the shop autopilot.
        /// </summary>
        public const float HP_CRITICAL_PERCENT = 0.25f;
        public static void SetTexts()
        {
            _strHPText = TextBundle.GetText("hud_hp_text");
        }
        public int PlayerNumber;
        public string PlayerName;
        public int FaceNumber;
        public int StatDeathCount = 0;
        /// <summary>
        /// Replaced by CreateSmallShip and set to null by DestroySmallShip. Many members
        /// dereference it without a null check, so they assume a ship has been created.
        /// </summary>
        public GameObject MyObject { get; internal set; }
        public ShipParams ShipParams;
        public GameObject JetPackObject;
        public GameObject JetPackSlotPart;
        public GameObject JetPackMuzzlePart;
        /// <summary>
        /// Equals the ship's X scale. UpdateVelocity pulls the scale toward 0.5 while the shrinker
        /// is on and back toward 1 when it is off, so with the shrinker the value moves between 0.5
        /// and 1.
        /// </summary>
        public float ShrinkDamageFactor
        {
            get
            {
                return MyObject.Scale.X;
            }
        }
        /// <summary>
        /// While the ship is destroyed, this climbs toward GetShipMaxHP at one twentieth of that
        /// value per second, reaching full after 20 seconds. OnKill resets it to 0. In multiplayer,
        /// a full value lets a fire or device press request a truck.
        /// </summary>
        public float ShipRecoveryValue;

        /// <summary>
        /// Caches the jetpack's "muzzle" and "arm" children and tags the jetpack with this hero. It
        /// resets _autopilotStateTimerY, which ParseInput uses as the phase of the jetpack's
        /// vertical bobbing, so each new jetpack starts at sine 0. Passing null clears all three
        /// references.
        /// </summary>
        public void SetJetPackObject(GameObject go)
        {
            if (go != null)
            {
                JetPackObject = go;

                JetPackMuzzlePart = JetPackObject.GetChildByIdDeep("muzzle");
                JetPackSlotPart = JetPackObject.GetChildByIdDeep("arm");

                JetPackObject.MyHero = this;
                _autopilotStateTimerY = 0;
            }
            else
            {
                JetPackObject = null; JetPackObject = null;
                JetPackMuzzlePart = null;
                JetPackSlotPart = null;
            }
        }
        public bool IsJetPackActive
        {
            get
            {
                return JetPackObject != null;
            }
        }
        /// <summary>
        /// A hero flying only the jetpack counts as not alive. OnKill uses this on the other hero
        /// to choose which final explosion to spawn.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                return MyObject.IsAlive && !IsJetPackActive;
            }
        }
        /// <summary>
        /// Returns the jetpack while one is attached, otherwise the ship. HPPercent reads HP
        /// through this, so the HUD shows the jetpack's HP while the jetpack is active.
        /// </summary>
        public GameObject GetControlledObject()
        {
            if (IsJetPackActive)
            {
                return JetPackObject;
            }
            else
            {
                return MyObject;
            }
        }

        public string ShipId;
        public HeroShip MyShip { get; private set; }
        /// <summary>
        /// Set elsewhere. Update ejects at most one shell per 0.05 s timer tick and then clears the
        /// flag, so several requests made between ticks produce a single shell.
        /// </summary>
        public bool IsShellReady;
        public bool IsJetPackShellReady;
        public bool RecreateSmallShip;
        public SpriteBatch SpriteBatch;
        /// <summary>
        /// Recreated by each RebuildShipConfiguration after the old drones are destroyed. Update
        /// drops entries whose objects are destroyed, and OnKill kills the rest.
        /// </summary>
        public List<GameObject> DroneList;
        public Vector2 LastPosition;
        public Remcon Remcon;
        public MouseGun MouseGun;
        public HUD Hud;
        /// <summary>
        /// Tracks objects currently overlapping the field sensor, so OnFieldCollision fires once
        /// per object until a matching separation removes it.
        /// </summary>
        public List<GameObject> FieldObjectList;
        public GameObject FieldSensorPart;
        /// <summary>
        /// Eight flags indexed by GameInput.KeyTypeEnum, created by the numbered constructor.
        /// Update clears them at the start of each frame, then UpdateInput, the autopilots or
        /// SetKeyDown set them. Other code reads them through KeyDown.
        /// </summary>
        private bool[] _keyDownArray;
        /// <summary>
        /// Filled by UpdateInput only and cleared with the key-down flags at the start of each
        /// Update, so a press is seen for one frame.
        /// </summary>
        private bool[] _keyPressedArray;

        // zakladni parametry
        public float MaxSpeedFactor;
        /// <summary>
        /// Ratio of the final target velocity to the raw one, written by GetTargetVelocityByInput.
        /// Update divides the ship's velocity by it before choosing a tilt state, so the 1.3
        /// horizontal boost and diagonal normalization do not change which tilt frame is shown.
        /// </summary>
        public Vector2 SpeedRatio;
        public float ShipMaxHPFactor;

        public float MaxShield;
        public float ShieldRechargeSpeed;
        public float ShieldWaitDelay;
        public float ShieldWaitTimer;

        /// <summary>
        /// Nine per-damage-type multipliers indexed by DamageTypeEnum. SpawnInLevel resets every
        /// entry to 1, and ApplyHeroDamageFactors multiplies by the entry for the given type.
        /// </summary>
        public float[] DamageFactorArray;
        public float DamageFactorDoubleDragon; // godmod stimulant
        public float DamageFactorHarmonicAmplifier; // godmod stimulant

        /// <summary>
        /// Added directly to the result of GetBonusWeaponDamageFactor. RebuildShipConfiguration and
        /// UpdateAsJetPackOnly set it to 0.
        /// </summary>
        public float PanicAttackFactor; // allow use after dead (set zero at die)

        public int SuperchargedBombProbability;
        public float SuperchargedBombTotalDPSFactor;

        public float BurnDPS;
        public float AcidDPS;
        public float DamageLightning;
        public float DamageWave;
        public float DroneRadiusFactor;
        public float DroneCollisionDamageFactor;
        public float CollisionDamageFactor;
        public Vector2 DroneCenterOffset;
        public HeroItem DroneCenterChangingItem;
        public HeroItem DroneRadiusChangingItem;
        public HeroItem CurrentLoadoutItem;
        public Loadout CurrLoadout;
        public float Mana;
        public float MaxMana;
        public float ManaRechargeSpeed;
        public float MaxHeat;
        public float MaxBurningHeat;
        public float Heat;
        public float CoolingFactor;
        public float HeatFactor;
        public bool IsOverheated;
        public bool IsBurning;
        /// <summary>
        /// When true, AddHeat adds nothing and UpdateHeat cools without waiting for the cooling
        /// delay. DamageFactorDoubleDragon starts at 1 in SpawnInLevel, so only a raised factor
        /// enables it.
        /// </summary>
        public bool NoHeat => Cheat.NoHeat || DamageFactorDoubleDragon > 1f;

        public bool IsBuzzsawEnabled;
        public bool IsMainGemEnabled;
        public bool IsQuazitronEnabled;
        public bool IsDemolisherEnabled;
        public bool IsElDiabloEnabled;
        public bool IsConnectedDevicesEnabled;
        public bool IsBombDuplicatorEnabled;
        public bool IsBlastProjectorEnabled;
        public bool IsCarnageTVEnabled;
        public bool IsZeldorPanzerEnabled;
        public bool IsLoadoutSwapperEnabled;
        public bool IsSetEnablerEnabled;
        public bool WasLoadoutApplyed;
        public float HeatToDamageFactor;
        public float ShellGrenadierFactor;
        public float HullBoostHPFactor;
        public bool IsShrinkerEnabled;
        public bool IsJetPackInstalled;
        /// <summary>
        /// MaxBombCount and CurrentBombCount are reset to 0 by RebuildShipConfiguration.
        /// UpdateShopFire holds bomb fire after the count empties until it climbs back to
        /// MaxBombCount.
        /// </summary>
        public int MaxBombCount;
        public float CurrentBombCount;

        //////// AUTOPILOT
        public HeroAutopilotMode AutopilotMode;
        public HeroAutopilotStateXEnum AutopilotStateX = HeroAutopilotStateXEnum.MoveRight;
        public HeroAutopilotStateYEnum AutopilotStateY = HeroAutopilotStateYEnum.Wait;
        public Vector2 AutopilotStartPos;
        /// <summary>
        /// Counts consecutive frames in which CheckOutOfGameView finds the ship past the left
        /// screen edge. It resets to 0 on any frame where the ship is not past that edge.
        /// </summary>
        int _stuckOnViewEdge;

        /// <summary>
        /// The two state timers are reused by several modes. In the shop and main menu they count
        /// down waits. In black-hole mode _autopilotStateTimerX is the base of the scale, squared
        /// each frame. While the jetpack is flown, _autopilotStateTimerY is the bobbing phase.
        /// </summary>
        float _autopilotStateTimerX;
        float _autopilotStateTimerY;
        /// <summary>
        /// Phase and rate of the hover sine in menu and cutscene autopilots. During the level
        /// fly-out, _autoPilotAngleSpeed instead holds the forward X speed, which ramps toward
        /// 4000.
        /// </summary>
        float _autopilotAngle;
        float _autoPilotAngleSpeed;
        /// <summary>
        /// Target velocity passed to UpdateVelocity by the shop autopilot and the jetpack bobbing.
        /// When the black-hole autopilot reaches the safe line, it stores the ship's scale here.
        /// </summary>
        Vector2 _autopilotVelocity = new Vector2(0);
        /// <summary>
        /// The two shop-preview fire latches. Guns stay off after overheating or burning until heat
        /// is back to 0. Bombs stay off after running out until the count is back to the maximum.
        /// </summary>
        bool _autopilotFireWaitToZeroHeat;
        bool _autopilotBombWaitToFullRound;
        /// <summary>
        /// True while the hero in the shop profile view flies away to let another hero take the
        /// front position. It clears once the ship is within one unit of the target.
        /// </summary>
        bool _autopilotSwap;

        public GameObject PartOverheated { get; private set; }
        public GameObject PartBurning { get; private set; }
        public GameObject PartHpCritical { get; private set; }
        public ISound2D SoundOverheated { get; private set; }
        /// <summary>
        /// Delay before cooling begins. Holding FireGuns keeps it at 0.25 s, so heat starts falling
        /// a quarter second after firing stops, unless the ship is overheated or NoHeat is true.
        /// </summary>
        float _coolStartTimer;
        bool _wasKillReported;
        /// <summary>
        /// Index into _partStateId of the tilt state last applied. CreateSmallShip sets it to -1 so
        /// that the following UpdateState(3) always applies.
        /// </summary>
        int _currentStateIndex;
        float _burningStopTimer;
        float _burningHitTimer;
        float _burningDamage;
        /// <summary>
        /// X offsets of the wing parts, computed by ActualizeSideOffsets. UpdateState writes them
        /// back after every part-state change.
        /// </summary>
        float _sideFrontOffsetX;
        float _sideBackOffsetX;
        GameObject _sideFrontPart;
        GameObject _sideBackPart;
        /// <summary>
        /// Seven tilt states, ordered from strongest upward tilt to strongest downward tilt, with
        /// "Idle" at index 3 as the neutral state.
        /// </summary>
        static readonly string[] _partStateId = new string[] { "Up3", "Up2", "Up1", "Idle", "Down1", "Down2", "Down3" };
        public bool KeyDown(GameInput.KeyTypeEnum keyType)
        {
            return _keyDownArray[(int)keyType];
        }
        public void SetKeyDown(GameInput.KeyTypeEnum keyType, bool bIsDown)
        {
            _keyDownArray[(int)keyType] = bIsDown;
        }
        public bool KeyPressed(GameInput.KeyTypeEnum keyType)
        {
            return _keyPressedArray[(int)keyType];
        }
        public void SetKeyPressed(GameInput.KeyTypeEnum keyType, bool bIsDown)
        {
            _keyPressedArray[(int)keyType] = bIsDown;
        }

        /// <summary>
        /// With MaxSpeedFactor 1 this is 900. The xmas set bonus of 0.1 raises it to 990.
        /// </summary>
        public float MaxSpeed
        {
            get
            {
                return 900f * MaxSpeedFactor;
            }
        }

        /// <summary>
        /// Ten thousand units per second squared times the same factor, so at factor 1 the ship
        /// reaches 900 from rest in 0.09 s.
        /// </summary>
        public float Acceleration
        {
            get
            {
                return 10000f * MaxSpeedFactor;
            }
        }
        /// <summary>
        /// Zeldor Panzer lowers the base from 100 to 10. With ShipMaxHPFactor 1.5 that gives 15
        /// instead of 150, while DoOnHitBegin cuts each positive hit to 1 once the shield is empty.
        /// </summary>
        public float GetShipMaxHP()
        {
            if (IsZeldorPanzerEnabled) return 10f * ShipMaxHPFactor;
            else return 100f * ShipMaxHPFactor;
        }

        public float Shield { get; private set; }

        /// <summary>
        /// True only during the shield's recharge delay after it was emptied. It stays false for a
        /// ship without a shield.
        /// </summary>
        public bool IsShieldWaiting
        {
            get
            {
                return ShieldWaitTimer > 0f && MaxShield > 0f && Shield <= 0f;
            }
        }

        public float GetBurnDPS()
        {
            return BurnDPS;
        }

        public float GetAcidDPS()
        {
            return AcidDPS;
        }

        /// <summary>
        /// Heat converts to bonus damage in proportion to heat. With HeatToDamageFactor 0.5, Heat
        /// 80 and no panic bonus, the result is 1 + 0.5·80/100 = 1.4. The result never drops below
        /// 0.
        /// </summary>
        public float GetBonusWeaponDamageFactor()
        {
            return Math.Max(0f, 1f + this.HeatToDamageFactor * this.Heat / 100f + PanicAttackFactor);
        }

        /// <summary>
        /// At CoolingFactor 1, cooling takes 100 heat to 0 in about 2.86 s.
        /// </summary>
        public float GetCoolingSpeed()
        {
            return 35f * this.CoolingFactor;
        }

        public bool IsShieldEnabled
        {
            get
            {
                return MaxShield > 0;
            }
        }
        public float NoHeatTimer { get; private set; }

        /// <summary>
        /// False when no ship object exists, so it cannot tell "never created" apart from "alive".
        /// </summary>
        public bool IsDestroyed
        {
            get
            {
                return (MyObject != null && MyObject.IsDestroyed);
            }
        }

        public float ShipHPPercent
        {
            get
            {
                return MyObject.HPPercent;
            }
        }

        /// <summary>
        /// Reads HP from the controlled object, so it shows the jetpack's HP while one is active.
        /// The setter always writes the ship's HP and truncates through long: MaxHP 150 at 0.333
        /// becomes 49.
        /// </summary>
        public float HPPercent
        {
          get
            {
                GameObject go = GetControlledObject();
                if (go != null)
                {
                    return go.HPPercent;
                }
                else
                {
                    return 0f;
                }

            }
            set
            {
                if (MyObject != null)
                {
                    MyObject.CurrentHP = (long)(MyObject.MaxHP * value);
                }
            }
        }

        /// <summary>
        /// Can exceed 1. Once AddHeat raises heat above MaxHeat (possible with El Diablo), the
        /// value runs up to MaxBurningHeat/MaxHeat, which is 9.99 with the defaults.
        /// </summary>
        public float HeatPercent
        {
            get
            {
                if (MaxHeat > 0f)
                {
                    return this.Heat / this.MaxHeat;
                }
                return 0;
            }
        }

        public float ManaPercent
        {
            get
            {
                if (this.MaxMana > 0f)
                {
                    return this.Mana / this.MaxMana;
                }
                return 0;
            }
            // Truncates through long like the HP setter: MaxMana 100 at 0.555 gives 55.
            set
            {
                this.Mana = (long)(this.MaxMana * value);
            }
        }

        public float ShieldPercent
        {
            get
            {
                if (MaxShield > 0)
                {
                    return this.Shield / this.MaxShield;
                }
                else
                {
                    return 0;
                }
            }
        }

        public event OnShotStartHandler OnShotStart;
        public event OnShotStartHandler OnBombStart;
        public event OnApplyLoadouthandler OnBeforeApplyLoadout;
        public event OnApplyLoadouthandler OnApplyLoadout;
        public event OnHitBeginHandler OnHitBegin;
        public event OnCollisionHandler OnFieldCollision;
        public event OnFieldSeparationHandler OnFieldSeparation;

        /// <summary>
        /// Only this constructor creates the key arrays, the nine damage factors, Remcon and the
        /// HUD, which SpawnInLevel and Update dereference.
        /// </summary>
        public Hero(int playerNumber)
        {
            this.PlayerNumber = playerNumber;
            this._keyDownArray = new bool[8];
            this._keyPressedArray = new bool[8];
            this.DamageFactorArray = new float[9];
            this.Remcon = new Remcon(this);
            this.Hud = new HUD(this);
        }

        /// <summary>
        /// Sets only PlayerNumber. The arrays, Remcon and Hud stay unassigned.
        /// </summary>
        public Hero()
        {
            this.PlayerNumber = 0;
        }

        /// <summary>
        /// Prepares the hero for a level. It resets the damage multipliers, clears Remcon and the
        /// HUD, and cancels any autopilot. It then creates the ship through the mode that fits
        /// (main menu, cutscene or level incoming). Finally it aligns the camera, refills mana,
        /// drops heat, detaches the jetpack and loads the freeze-effect data used by
        /// AddNoHeatTimer.
        /// </summary>
        public void SpawnInLevel(GameLevel level)
        {
            this.DamageFactorDoubleDragon = 1f;
            this.DamageFactorHarmonicAmplifier = 1f;
            for (int i = 0; i < this.DamageFactorArray.Length; i++) this.DamageFactorArray[i] = 1f;

            this.Remcon.Clear();
            this.Hud.Clear();
            // Runs before the ship is recreated, so if an old ship exists it is switched back to
            // the "hero" physics class first. The autopilot starters below then set their own
            // mode.
            CancelAutopilot();

            if (GameCore.IsMainMenuEnabled)
            {
                // In the main menu, the ship appears at the safe position 410 units left of the
                // screen's horizontal center.
                CreateSmallShip(level.MainLayer, level.GetNearestSafePosition(level.Camera.Position.X + GameCore.VIRTUAL_SCREEN_WIDTH / 2 - 410));
                StartAutopilotMainMenu();
            }
            else
            {
                // Both branches destroy and recreate the ship 250 to 300 units left of the camera.
                // Any non-zero cutscene mode chooses the cutscene variant.
                if (level.CutsceneMode != 0)
                {
                    StartAutopilotCutScene(level.MainLayer);
                }
                else
                {
                    StartAutopilotLevelIncoming(level.MainLayer);
                }

            }

            if (PlayerNumber == 0 && GameCore.IsEditorEnabled == false)
            {
                // Places the camera's top 540 units above the first hero's world Y. This runs only
                // for player 0 and only outside the editor.
                MyObject.MyCamera.Position.Y = GameJnG.HeroList[0].MyObject.WorldPosition.Y - 540f;

            }

            this.NoHeatTimer = 0f;
            this.Heat = 0f;
            this.Mana = this.MaxMana;
            SetJetPackObject(null);
            // Must be loaded before AddNoHeatTimer is first called, because that method creates
            // its visual from this data.
            this._heatFreezeData = GameCore.GetPartData("hero_heat_freeze");
        }
        /// <summary>
        /// Clamps the jetpack's HP to [0, MaxHP]. It shows a text particle only in text mode 1 and
        /// only when no clamp occurred, so healing that overfills the jetpack shows no number.
        /// </summary>
        void AddJetpackHP(float deltaHP, int textMode)
        {
            this.JetPackObject.CurrentHP += deltaHP;
            if (this.JetPackObject.CurrentHP > this.JetPackObject.MaxHP)
            {
                this.JetPackObject.CurrentHP = this.JetPackObject.MaxHP;
            }
            else if (this.JetPackObject.CurrentHP < 0f)
            {
                this.JetPackObject.CurrentHP = 0f;
            }
            else
            {
                if (textMode == 1)
                {
                    this.AddHPTextParticle(deltaHP, JetPackObject.WorldPosition);
                }
            }
        }

        /// <summary>
        /// Applies the per-type factor, then the two stimulant factors. For example, damage 10 with
        /// type factor 1.2, DoubleDragon 2 and HarmonicAmplifier 1 gives 24. The Unknown type skips
        /// the array lookup.
        /// </summary>
        public float ApplyHeroDamageFactors(float damage, DamageTypeEnum damageType)
        {
            if (damageType != DamageTypeEnum.Unknown)
            {
                damage *= DamageFactorArray[(int)damageType];
            }
            damage *= DamageFactorDoubleDragon;
            damage *= DamageFactorHarmonicAmplifier;
            return damage;
        }


        public void AddHP(float deltaHP, int textMode = 0)
        {
            if (!IsDestroyed)
            {
                this.MyObject.CurrentHP += deltaHP;
                if (this.MyObject.CurrentHP > this.MyObject.MaxHP)
                {
                    this.MyObject.CurrentHP = this.MyObject.MaxHP;
                }
                else if (this.MyObject.CurrentHP < 0f)
                {
                    this.MyObject.CurrentHP = 0f;
                }

                if (textMode == 1 && deltaHP >= 0.5f)
                {
                    this.AddHPTextParticle((int)deltaHP, this.MyObject.Position + Utils.GetRandomVector2(-40f, -8f, 40f, 8f));
                }
            }

            // The warning runs even when the ship is destroyed, and it still reaches
            // MyObject.MyLevel.
            if (textMode == 2) // warning
            {
                string text = TextBundle.GetText("hud_warning_hp");
                text = text.Replace("@hp", ((int)deltaHP).ToString());
                MyObject.MyLevel.AddWarningText(text, new Color(255, 220, 80), true);
            }

            if (IsJetPackActive)
            {
                AddJetpackHP(deltaHP, textMode);
            }

        }
        /// <summary>
        /// Writes HP directly, clamped to [0, MaxHP], without text particles and without touching
        /// the jetpack.
        /// </summary>
        public void SetShipHP(float hp)
        {
            MyObject.CurrentHP = Utils.Clamp(hp, 0, MyObject.MaxHP);
        }

        public void SetMana(float mana)
        {
            Mana = Utils.Clamp(mana, 0, MaxMana);
        }
        public void SetShield(float shield)
        {
            Shield = Utils.Clamp(shield, 0, MaxShield);
        }
        public void AddShield(float delta)
        {
            SetShield(Shield + delta);
        }

        /// <summary>
        /// True when any slot holds an item whose data is the same instance that
        /// GameCore.GetHeroItemData returns for the id. GetSlotItemList compares by reference, not
        /// by id string.
        /// </summary>
        public bool IsItemIdInstalled(string itemId)
        {
            List<HeroItem> list = GetSlotItemList(GameCore.GetHeroItemData(itemId));
            return (Utils.IsNullOrEmpty(list) == false);
        }
        /// <summary>
        /// Returns the first matching slot item that the duplicate check in
        /// RebuildShipConfiguration did not block, or null when there is no such item.
        /// </summary>
        public HeroItem GetInstalledItem(string itemId)
        {
            List<HeroItem> list = GetSlotItemList(GameCore.GetHeroItemData(itemId));
            if (Utils.IsNullOrEmpty(list) == false)
            {
                foreach (HeroItem item in list)
                {
                    if (item.IsBlockedBySameItem == false) return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Without Set Enabler, every item of the set must be installed, and reaching that point
        /// unlocks the first-item-set achievement each time. With Set Enabler, one installed item
        /// of the set is enough. An unknown set id is logged and reported as disabled.
        /// </summary>
        public bool IsItemSetEnabled(string itemSetId)
        {
            if (GameJnG.ItemSetDictionary.TryGetValue(itemSetId, out var itemSet))
            {
                if (IsSetEnablerEnabled)
                {
                    foreach(string itemId in itemSet)
                    {
                        if (IsItemIdInstalled(itemId)) return true;
                    }
                    return false;
                }
                else
                {
                    foreach (string itemId in itemSet)
                    {
                        if (IsItemIdInstalled(itemId) == false) return false;
                    }
                    GameJnG.UnlockAchievement(GameAchievementEnum.ACH_FIRST_ITEM_SET);
                    return true;
                }
            }
            else
            {
                GameCore.LogErr("Undefined item_set.{0}", itemSetId);
                return false;
            }
        }

        /// <summary>
        /// Marks slot items that belong to a fully installed set. Flags are cleared first, so items
        /// from a set that is no longer complete lose the mark. Unlike IsItemSetEnabled, this
        /// compares item id strings and ignores Set Enabler.
        /// </summary>
        public void ActualizeItemSets()
        {
            foreach (HeroSlot slot in MyShip.Slots.Values)
            {
                if (slot.Item != null) slot.Item.IsMyItemSetComplete = false;
            }

            foreach (string key in GameJnG.ItemSetDictionary.Keys)
            {
                // Copies the set's id list. The marking loop below then uses Contains on the copy
                // to match ids.
                List<string> targetSet = new List<string>(GameJnG.ItemSetDictionary[key]);
                bool isAllInstalled = true;
                foreach (string itemId in targetSet)
                {
                    bool inInstalled = false;
                    foreach (HeroSlot slot in MyShip.Slots.Values)
                    {
                        if (slot.Item != null && Utils.Equals(slot.Item.Data.Id, itemId))
                        {
                            inInstalled = true;
                            break;
                        }
                    }
                    if (inInstalled == false)
                    {
                        isAllInstalled = false;
                        break;
                    }
                }
                if (isAllInstalled)
                {
                    foreach (HeroSlot slot in MyShip.Slots.Values)
                    {
                        if (slot.Item != null && targetSet.Contains(slot.Item.Data.Id))
                        {
                            slot.Item.IsMyItemSetComplete = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// OnBeforeApplyLoadout is not among the cleared events, so its subscribers stay attached
        /// across rebuilds.
        /// </summary>
        void ClearEvents()
        {
            OnShotStart = null;
            OnBombStart = null;
            OnHitBegin = null;
            OnFieldCollision = null;
            OnFieldSeparation = null;
            OnApplyLoadout = null;
        }

        /// <summary>
        /// Maps TotalStats.Score to one of 16 ranks, 0 to 15, by upper thresholds. A score of
        /// 500000 falls between 412000 and 694000 and returns 3. A score of 10000000 or more
        /// returns 15.
        /// </summary>
        public int GetRank()
        {
            int sc = TotalStats.Score;

            if (sc < 130000) return 0; // m-688
            if (sc < 224000) return 1; // m-808

            if (sc < 412000) return 2; // f-403
            if (sc < 694000) return 3; // f-502

            if (sc < 1070000) return 4; // s-717

            if (sc < 1540000) return 5; // g-414
            if (sc < 2104000) return 6; // g-513


            if (sc < 2762000) return 7; // p-630

            if (sc < 3514000) return 8; // j-807

            if (sc < 4360000) return 9; // l-401
            if (sc < 5300000) return 10; // l-500
            if (sc < 6334000) return 11; // l-605
            if (sc < 7462000) return 12; // l-710

            if (sc < 8684000) return 13; // l-816

            if (sc < 10000000) return 14; // l-933

            return 15;
        }
        /// <summary>
        /// Position of the ship's skin id in GameJnG.HeroCamouflageIdList. Both a missing ship and
        /// an unlisted skin give 0.
        /// </summary>
        public int GetCamouflageIndex()
        {
            if (MyShip == null)
            {
                return 0;
            }
            int index = GameJnG.HeroCamouflageIdList.IndexOf(MyShip.PartMap.SkinId);
            if (index < 0)
            {
                index = 0;
            }
            return index;
        }

        /// <summary>
        /// Tags the drone and adds it to the list. The drone-count achievement is requested every
        /// time the count is 10 or more.
        /// </summary>
        public void RegisterDrone(GameObject droneObject)
        {
            droneObject.MyHero = this;
            DroneList.Add(droneObject);
            if (DroneList.Count >= 10)
            {
                GameJnG.UnlockAchievement(GameAchievementEnum.ACH_DRONE_COUNT);
            }
        }

        /// <summary>
        /// Lets the source slot's item modify the target slot's item. An empty source slot does
        /// nothing.
        /// </summary>
        public void ApplySlotToSlot(HeroSlot fromSlot, HeroSlot toSlot)
        {
            fromSlot.Item?.ApplyToItem(toSlot.Item);
        }

        /// <summary>
        /// Feeds all six equipment slots, in order from 1 to 6, into one target slot.
        /// </summary>
        public void ApplyEquipSlotsToSlot(HeroSlot toSlot)
        {
            ApplySlotToSlot(GetSlot(HeroSlotEnum.equipment_1), toSlot);
            ApplySlotToSlot(GetSlot(HeroSlotEnum.equipment_2), toSlot);
            ApplySlotToSlot(GetSlot(HeroSlotEnum.equipment_3), toSlot);
            ApplySlotToSlot(GetSlot(HeroSlotEnum.equipment_4), toSlot);
            ApplySlotToSlot(GetSlot(HeroSlotEnum.equipment_5), toSlot);
            ApplySlotToSlot(GetSlot(HeroSlotEnum.equipment_6), toSlot);
        }
        /// <summary>
        /// Recomputes the whole configuration from the slotted items. It clears the events,
        /// replaces the drone lists and resets every derived value to its default. It then lets
        /// RecalculateItemParams and the slots' Start calls adjust those values, routes gems and
        /// equipment into weapons, and resolves the shield and mana modifiers. Finally it refills
        /// HP and shield, starts the item-set effects and snapshots the loadout. ApplyLoadout
        /// depends on this resetting HP and the heat flags, and restores them afterward.
        /// </summary>
        public void RebuildShipConfiguration()
        {
            ParamModifier mManaRecharge = new ParamModifier();
            ParamModifier mMaxShield = new ParamModifier();
            ParamModifier mShieldRecharge = new ParamModifier();
            ParamModifier mShieldDelay = new ParamModifier();
            ClearEvents();

            if (DroneList != null)
            {
                foreach (GameObject drone in DroneList)
                {
                    drone.Destroy();
                }
                // The old drones are destroyed and their list goes back to the allocator before
                // new lists are taken, so no drone outlives a rebuild.
                GameCore.Allocator.DeleteAliasingGameObjectList(DroneList);
            }
            DroneList = GameCore.Allocator.GetGameObjectList();
            FieldObjectList = GameCore.Allocator.GetGameObjectList();

            // priprava parametru
            ShipMaxHPFactor = 1f;
            MaxSpeedFactor = 1f;
            DroneCollisionDamageFactor = 1f;
            CollisionDamageFactor = 1f;
            CoolingFactor = 1f;
            HeatFactor = 1f;
            ShellGrenadierFactor = 0f;

            ShipRecoveryValue = 0f;

            HullBoostHPFactor = 1f;

            MaxHeat = 100;
            MaxBurningHeat = 999;
            MaxMana = 100;
            DroneCenterOffset = Vector2.Zero;
            DroneCenterChangingItem = null;
            DroneRadiusFactor = 1f;
            DroneRadiusChangingItem = null;
            SpeedRatio = Vector2.One;

            MaxBombCount = 0;
            CurrentBombCount = 0f;

            AcidDPS = 100;
            BurnDPS = 100;

            IsOverheated = false;
            IsBurning = false;
            IsConnectedDevicesEnabled = false;
            IsBuzzsawEnabled = false;
            IsMainGemEnabled = false;
            IsBombDuplicatorEnabled = false;
            IsQuazitronEnabled = false;
            IsDemolisherEnabled = false;
            IsElDiabloEnabled = false;
            IsShrinkerEnabled = false;
            IsBlastProjectorEnabled = false;
            IsCarnageTVEnabled = false;
            IsJetPackInstalled = false;
            IsZeldorPanzerEnabled = false;
            IsSetEnablerEnabled = false;
            IsLoadoutSwapperEnabled = false;

            HeatToDamageFactor = 0f;
            PanicAttackFactor = 0;
            SuperchargedBombProbability = 0;
            SuperchargedBombTotalDPSFactor = 0;

            this.WasLoadoutApplyed = false;
            // Runs after the defaults above are set, so it starts from base values on every
            // rebuild.
            GameJnG.RecalculateItemParams(this);

            MouseGun = null;
            // projede vse
            for (int i = 0; i < MyShip.Slots.Values.Count; i++)
            {
                HeroSlot slot = MyShip.Slots[(HeroSlotEnum)i];
                if (slot.Item != null)
                {
                    slot.Item.IsBlockedBySameItem = false;
                    // Duplicate equipment rule: an equipment item is blocked when the same item
                    // data, or the data named by its BlockId, sits in a lower-numbered slot. With
                    // one item in equipment_2 and equipment_4, only the copy in equipment_4 is
                    // blocked. An item's own slot is never lower than itself, so it never blocks
                    // itself.
                    if (slot.SlotType >= HeroSlotEnum.equipment_1 && slot.SlotType <= HeroSlotEnum.equipment_6)
                    {
                        List<HeroItem> list = GetSlotItemList(slot.Item.Data);
                        if (slot.Item.Data.BlockId != null)
                        {
                            list.AddRange(GetSlotItemList(GameCore.GetHeroItemData(slot.Item.Data.BlockId)));
                        }
                        foreach (HeroItem item in list)
                        {
                            if (item.MySlot.SlotType < slot.Item.MySlot.SlotType)
                            {
                                slot.Item.IsBlockedBySameItem = true;
                                break;
                            }
                        }
                    }
                    // shield recharge
                    slot.Item.UpdateParamModifier(ref mManaRecharge, "hero_mana_recharge");
                    slot.Item.UpdateParamModifier(ref mShieldRecharge, "hero_shield_recharge");
                    slot.Item.UpdateParamModifier(ref mShieldDelay, "hero_shield_delay");
                    slot.Item.UpdateParamModifier(ref mMaxShield, "hero_shield_max");
                }
            }


            // Slot Start runs only when a ship object exists. The modifier values collected above
            // are resolved only after this pass and the gem and equipment routing below.
            for (int i = 0; i < MyShip.Slots.Values.Count; i++)
            {
                HeroSlot slot = MyShip.Slots[(HeroSlotEnum)i];
                if (MyObject != null)
                {
                    slot.Start();
                }
            }

            // GEMS to GUNS
            if (IsMainGemEnabled)
            {
                ApplySlotToSlot(GetSlot(HeroSlotEnum.gem_top), GetSlot(HeroSlotEnum.front_gun));
                ApplySlotToSlot(GetSlot(HeroSlotEnum.gem_front), GetSlot(HeroSlotEnum.front_gun));
                ApplySlotToSlot(GetSlot(HeroSlotEnum.gem_bottom), GetSlot(HeroSlotEnum.front_gun));
            }
            else
            {
                ApplySlotToSlot(GetSlot(HeroSlotEnum.gem_top), GetSlot(HeroSlotEnum.top_gun));
                ApplySlotToSlot(GetSlot(HeroSlotEnum.gem_front), GetSlot(HeroSlotEnum.front_gun));
                ApplySlotToSlot(GetSlot(HeroSlotEnum.gem_bottom), GetSlot(HeroSlotEnum.bottom_gun));
            }
            ApplySlotToSlot(GetSlot(HeroSlotEnum.gem_rear), GetSlot(HeroSlotEnum.rear_gun));

            // EQUIPS to SLOTS

            ApplyEquipSlotsToSlot(GetSlot(HeroSlotEnum.top_gun));
            ApplyEquipSlotsToSlot(GetSlot(HeroSlotEnum.front_gun));
            ApplyEquipSlotsToSlot(GetSlot(HeroSlotEnum.bottom_gun));
            ApplyEquipSlotsToSlot(GetSlot(HeroSlotEnum.rear_gun));
            ApplyEquipSlotsToSlot(GetSlot(HeroSlotEnum.missile));
            ApplyEquipSlotsToSlot(GetSlot(HeroSlotEnum.bomb));


            // Each modifier starts from a base of 0, so a ship whose items touch no shield
            // parameters gets MaxShield 0, and IsShieldEnabled is false.
            MaxShield = mMaxShield.GetValue(0f);
            ShieldRechargeSpeed = mShieldRecharge.GetValue(0f);
            ShieldWaitDelay = mShieldDelay.GetValue(0f);
            ManaRechargeSpeed = mManaRecharge.GetValue(0f);
            Shield = MaxShield;

            // Refills HP to the new maximum. ApplyLoadout later rescales current HP to keep the
            // ratio it had before.
            if (MyObject != null)
            {
                MyObject.MaxHP = GetShipMaxHP();
                MyObject.CurrentHP = MyObject.MaxHP;
            }

            ShieldWaitTimer = 0f;


            for (int i = 0; i < MyShip.Slots.Values.Count; i++)
            {
                HeroSlot slot = MyShip.Slots[(HeroSlotEnum)i];
                if (MyObject != null)
                {
                    slot.StartEnd();
                }
            }

            if (FieldSensorPart != null)
            {
                FieldSensorPart.Destroy();
            }

            // Creates the sensor only when an item subscribed to OnFieldCollision during the Start
            // passes above. Otherwise no sensor exists, and DoOnFieldCollision is never triggered
            // by it.
            if (OnFieldCollision != null)
            {
                FieldSensorPart = MyObject.CreateChildByPartData("hero_field_sensor");
            }
            else
            {
                FieldSensorPart = null;
            }


            if (GameJnG.ShopMenu != null)
            {
                GameJnG.ShopMenu.IsAtarixInstalled = GameJnG.IsItemIdInCargo("other/atarix");
            }

            // Set flags are computed before CreateItemSetEffects, which checks sets through
            // IsItemSetEnabled and may add speed on top of the factor reset earlier.
            ActualizeItemSets();
            CreateItemSetEffects();

            ///// LOADOUTS 

            if (CurrentLoadoutItem == null) // init loadout item
            {
                HeroItemData loadoutData = GameCore.GetHeroItemData("other/loadout");
                CurrentLoadoutItem = new HeroItem(loadoutData);
            }

            // kontrola kopie loadoutu v aktualni ship konfiguraci
            if (CurrentLoadoutItem.Loadout == null)
            {
                CurrentLoadoutItem.Loadout = SaveLoadout(GameJnG.GetFreeLoadoutNumber());
            }
            else
            {
                CurrentLoadoutItem.Loadout = SaveLoadout(CurrentLoadoutItem.Loadout.Number);
            }
        }

        /// <summary>
        /// Interpolates linearly between the part's TargetOffset.X and TargetOffset.Y by the
        /// percentage stored in the part map. For X −10, Y 20 and 0.5, the result is 5. A missing
        /// part or percentage gives 0.
        /// </summary>
        float GetOffsetXForPart(GameObject part)
        {
            if (part != null && MyShip.PartMap.PartOffsetXPercentages.TryGetValue(part.Id, out float percentage))
            {
                return part.PartData.TargetOffset.X + (part.PartData.TargetOffset.Y - part.PartData.TargetOffset.X) * percentage;
            }
            else
            {
                return 0f;
            }
        }
        // Ziskava offsety kridel z prezentacni konfigurace
        public void ActualizeSideOffsets()
        {
            _sideFrontPart = MyObject.GetChildByIdDeep("side_front");
            _sideFrontOffsetX = GetOffsetXForPart(_sideFrontPart);

            _sideBackPart = MyObject.GetChildByIdDeep("side_back");
            _sideBackOffsetX = GetOffsetXForPart(_sideBackPart);
        }
        /// <summary>
        /// Replaces the ship object. It keeps the old object's transform, velocity and timer. When
        /// no layer is given, it uses the old object's layer, or the level's main layer if there
        /// was no old object. It builds the new object from the "hero" part data modified by the
        /// ship's part map. After that it positions the slots, finds required child parts, tags
        /// every part with this hero, activates the object, hooks hit and kill handlers, resets the
        /// tilt state and rebuilds the configuration.
        /// </summary>
        public void CreateSmallShip(Layer layer, Vector2 position)
        {
            Transformation oldTransfrom = null;
            Vector2 oldVelocity = new Vector2();
            float oldTimer = 0f;
            this.RecreateSmallShip = false;
            _wasKillReported = false;
            Layer useLayer;
            if (MyObject != null)
            {
                // Holds a reference to the old object. Its transformation is read after
                // DestroySmallShip.
                oldTransfrom = MyObject;
                oldVelocity = MyObject.Velocity;
                oldTimer = MyObject.Timer;
                useLayer = layer ?? MyObject.MyLayer;

                DestroySmallShip();
            }
            else
            {
                useLayer = layer ?? GameCore.GameLevel.MainLayer;
            }

            this._currentStateIndex = -1;
            this._shellData = GameCore.GetPartData("shot_shell");
            this._shellGrenadierData = GameCore.GetPartData("shot_shell_grenadier");
            try
            {
                var heroData = GameCore.GlobalContent.GetPartData("hero");
                if (heroData == null)
                {
                    GameCore.LogErr("Unable to create part for hero.{0} - data id 'hero' not found in game content", PlayerNumber);
                }
                else
                {
                    if (MyShip == null)
                    {
                        // A missing ship is replaced by the default ship, which also installs the
                        // default slot items.
                        GameCore.LogErr("MyShip si null (probably save game is corupted). Create default ship.");
                        CreateDefaultShip();
                    }

                    PartData heroPartData = MyShip.PartMap.CreateModifiedData(heroData, string.Format("Hero_{0}", this.PlayerNumber));
                    MyObject = GameObject.CreateByPartData(heroPartData, null, null, position, Vector2.One, 0f, 0, null, true, useLayer);

                    if (MyObject.RigidBody == null)
                    {
                        GameCore.LogErr("Hero without rigid body");
                    }

                    ActualizeSideOffsets();

                    GameObject bodyPart = MyObject.GetChildByIdFlat("Body");
                    if (bodyPart != null)
                    {
                        GameObject nosePart = bodyPart.GetChildByIdFlat("Nose");
                        if (nosePart != null)
                        {
                            // Moves the body left by half the distance from its pivot to the
                            // nose's right edge. With the body pivot at 40 and noseRight at 100,
                            // the body shifts 30 units left.
                            float noseRight = nosePart.Position.X + nosePart.FrameRectangle.Width - nosePart.FramePivot.X;
                            float bodyNosePartDistance = (bodyPart.FramePivot.X + noseRight) / 2f - bodyPart.FramePivot.X;
                            bodyPart.Position.X -= bodyNosePartDistance;
                        }
                    }

                    if (oldTransfrom != null)
                    {
                        MyObject.SetTransformation(oldTransfrom);
                        MyObject.SetVelocity(oldVelocity);
                        MyObject.Timer = oldTimer;
                    }
                    MyObject.IsHero = true;
                    MyObject.MyHero = this;
                }
            }
            catch (Exception ex)
            {
                GameCore.LogErr("Unable to create hero main part: {0}", ex);
                // If creation throws, an empty object stands in so that the slot and part setup
                // below can still run. InitSmallShip's own failure is caught separately.
                MyObject = new GameObject();
                MyObject.IsHero = true;
            }


            InitSlots();

            try
            {
                InitSmallShip();
            }
            catch (Exception ex)
            {
                GameCore.LogErr("InitSmallShip exception: {0}", ex);
            }

            // Shells are spawned at this part's world position. An empty child is added when the
            // part data lacks one.
            _shellOutPart = MyObject.GetChildByIdDeep("shell_out");
            if (_shellOutPart == null)
            {
                _shellOutPart = new GameObject();
                MyObject.AddChild(_shellOutPart);
                GameCore.LogErr("Undefined shell_out part for hero");
            }



            GameObject jetPart = MyObject.GetChildByIdDeep("jet");
            if (jetPart != null)
            {
                GameObject jetSensorPart = jetPart.CreateChildByPartData("hero_jet_sensor");
                // Counter-rotates the sensor by the jet's rotation, so its world rotation matches
                // the ship's rather than the jet's.
                jetSensorPart.SetRotation(0 - jetPart.Rotation);
            }


            MyObject.MyHero = this;

            var allParts = MyObject.GetPartList();
            foreach (GameObject part in allParts)
            {
                part.MyHero = this;
            }
            // The part list comes from the allocator and is returned to it after the tagging.
            GameCore.Allocator.DeleteAliasingGameObjectList(allParts);

            MyObject.Init();
            MyObject.LevelInit();
            MyObject.Activate();


            // Keeps the ship updating regardless of the activation rules that the active-mode
            // setting controls.
            MyObject.ActiveMode = ActiveModeEnum.AlwaysActive;
            MyObject.OnHitBegin += DoOnHitBegin;
            MyObject.OnHit += OnHit;
            MyObject.OnKill += OnKill;

            // Index 3 is "Idle". Because _currentStateIndex was set to −1 above, this call always
            // applies the state.
            UpdateState(3);
            RebuildShipConfiguration();
        }

        /// <summary>
        /// Rebuilds the visual effects of item sets. Before each check it destroys any existing
        /// reindeer or turret part, so repeated rebuilds leave at most one of each. The xmas bonus
        /// adds 0.1 to MaxSpeedFactor, which RebuildShipConfiguration reset to 1, so the bonus does
        /// not stack.
        /// </summary>
        private void CreateItemSetEffects()
        {
            if (MyObject != null)
            {

                GameObject reindeerPart;
                // Keeps destroying reindeer parts until the search finds none, or finds one that
                // is already destroyed.
                while ((reindeerPart = MyObject.GetChildByIdDeep("hero_reindeer")) != null && reindeerPart.IsDestroyed == false)
                {
                    reindeerPart.Destroy();
                }
                if (IsItemSetEnabled("xmas"))
                {
                    // Attaches to the nose tip if there is one, otherwise to the nose, otherwise
                    // to the ship itself.
                    var targetPart = MyObject.GetChildByIdDeep("point_nose_tip") ?? MyObject.GetChildByIdDeep("nose") ?? MyObject;
                    GameObject reindeerObject = targetPart.CreateChildByPartData("hero_reindeer");
                    reindeerObject.MyHero = this;
                    this.MaxSpeedFactor += 0.1f;
                }

                GameObject kaiserTurretPart;
                while ((kaiserTurretPart = MyObject.GetChildByIdDeep("kaiser_turret")) != null && kaiserTurretPart.IsDestroyed == false)
                {
                    kaiserTurretPart.Destroy();
                }
                if (IsItemSetEnabled("kaiser"))
                {
                    GameObject kaiserTurretObject = MyObject.CreateChildByPartData("kaiser_turret");
                    kaiserTurretObject.MyHero = this;
                }

            }
        }

        /// <summary>
        /// Requires "overheat" and "burning" children and disables both until StartOverheating or
        /// StartBurning turns them on. HitOnCollision is switched off for the ship.
        /// </summary>
        public void InitSmallShip()
        {
            this.PartOverheated = MyObject.GetChildByIdDeep("overheat");
            this.PartOverheated.IsEnabled = false;
            this.PartBurning = MyObject.GetChildByIdDeep("burning");
            this.PartBurning.IsEnabled = false;

            this.PartHpCritical = MyObject.GetChildByIdDeep("hp_critical");

            MyObject.HitOnCollision = false;
        }

        /// <summary>
        /// Destroys the ship, every slot's object and any jetpack object. MyShip must be set.
        /// </summary>
        public void DestroySmallShip()
        {

            if (MyObject != null)
            {
                MyObject.Destroy();
                MyObject = null;
            }
            foreach (HeroSlot slot in MyShip.Slots.Values)
            {
                slot.DestroyMyObject();
            }
            if (JetPackObject != null) JetPackObject.Destroy();
        }

        /// <summary>
        /// Collects slot items whose data is the very same instance as the argument, scanning from
        /// front_gun up to MaxSlotCount. Null data gives an empty list.
        /// </summary>
        public List<HeroItem> GetSlotItemList(HeroItemData data)
        {
            List<HeroItem> list = new List<HeroItem>();
            if (data != null)
            {
                for (HeroSlotEnum key = HeroSlotEnum.front_gun; key < HeroSlotEnum.MaxSlotCount; key = (HeroSlotEnum)((int)key + 1))
                {
                    HeroItem item = MyShip.Slots[key].Item;
                    if (item != null && item.Data == data)
                    {
                        list.Add(item);
                    }
                }
            }
            return list;
        }

        public void DoOnShotStart(GameObject go)
        {
            // Tagging comes before the event so that subscribers see the projectile already owned
            // by this hero.
            ProcessObject(go);
            OnShotStart?.Invoke(go);
        }

        public void DoOnFieldCollision(GameObject go, Vector2 contactPoint, Vector2 normal)
        {
            // Ignores repeat contacts from an object already in the list, so the event fires once
            // per entry into the field.
            if (!FieldObjectList.Contains(go))
            {
                FieldObjectList.Add(go);
                OnFieldCollision?.Invoke(go, contactPoint, normal);
            }

        }

        public void DoOnFieldSeparation(GameObject go)
        {
            // Fires only when the object had been registered by DoOnFieldCollision.
            if (FieldObjectList.Remove(go))
            {
                OnFieldSeparation?.Invoke(go);
            }
        }

        /// <summary>
        /// Tags the bomb, may attach the supercharged behavior, then raises OnBombStart. Any
        /// exception is logged, so a failing subscriber does not stop the game.
        /// </summary>
        public void DoOnBombStart(GameObject go)
        {
            try
            {
                ProcessObject(go);

                if (this.SuperchargedBombProbability > 0)
                {
                    // The probability is treated as a percentage against a roll between 1 and 100.
                    // The lightning damage is total DPS times the factor: DPS 500 with factor 2
                    // gives 1000. The shared static template is rewritten before each attach.
                    if (this.SuperchargedBombProbability >= Utils.GetRandom(1, 100))
                    {
                        _behSuperchargedBomb.SetParam("damage", new float[] { GetTotalDPS() * SuperchargedBombTotalDPSFactor });
                        BehaviorScript beh = go.AddBehaviorScript(_behSuperchargedBomb, false);
                        beh.Init();
                        beh.RegisterEvents();
                    }
                }

                OnBombStart?.Invoke(go);
            }
            catch (Exception ex)
            {
                GameCore.LogErr("OnBombStart exception: {0}", ex);
            }

        }

        /// <summary>
        /// Gives each slot a position relative to the ship. Front, top and bottom guns sit at
        /// "point_front_gun", or at (30, 0) if it is missing. The rear gun sits at
        /// "point_rear_gun", or at (−60, −15). All other slots start at the origin. Each slot's own
        /// Offset is then added. Init runs before Position is set.
        /// </summary>
        public void InitSlots()
        {
            if (MyObject == null)
            {
                GameCore.LogErr("Hero init slots failed - No MyObject");
                return;
            }

            var frontGunPart = MyObject.GetChildByIdDeep("point_front_gun");
            Vector2 frontGunPartPosition;
            if (frontGunPart == null)
            {
                frontGunPartPosition = new Vector2(30f, 0f);
            }
            else
            {
                frontGunPartPosition = frontGunPart.GetPositionRelativeToMain();
            }


            Vector2 slotPart1Position;
            foreach (HeroSlot slot in MyShip.Slots.Values)
            {
                switch (slot.SlotType)
                {
                    default:
                        slotPart1Position = Vector2.Zero;
                        break;

                    case HeroSlotEnum.front_gun:
                    case HeroSlotEnum.top_gun:
                    case HeroSlotEnum.bottom_gun:
                        slotPart1Position = frontGunPartPosition;
                        break;

                    case HeroSlotEnum.rear_gun:
                        var rearGunPart = MyObject.GetChildByIdDeep("point_rear_gun");
                        if (rearGunPart == null)
                        {
                            slotPart1Position = new Vector2(-60, -15);
                        }
                        else
                        {
                            slotPart1Position = rearGunPart.GetPositionRelativeToMain();
                        }
                        break;
                }

                slot.Init();
                slot.Position = slotPart1Position + slot.Offset;
            }
        }

        public HeroSlot GetSlot(HeroSlotEnum type)
        {
            return MyShip.GetSlot(type);
        }

        /// <summary>
        /// Builds the player's target velocity. Keys set full speed on each axis. For a mouse
        /// controller without horizontal keys, mouse movement acts as a stick. Any stick deflection
        /// overrides the keys and also sets move flags in the key array. Key diagonals are
        /// normalized and X is boosted by 1.3, and SpeedRatio records the net scaling.
        /// </summary>
        public Vector2 GetTargetVelocityByInput()
        {
            Vector2 targetVelocity = default(Vector2);
            Vector2 leftStick = GameInput.GetLeftStickPos(PlayerNumber);
            bool isInputByStick = false;
            if (GameInput.KeyDown(GameInput.KeyTypeEnum.MoveLeft, PlayerNumber))
            {
                targetVelocity.X = -MaxSpeed;
            }
            else if (GameInput.KeyDown(GameInput.KeyTypeEnum.MoveRight, PlayerNumber))
            {
                targetVelocity.X = MaxSpeed;
            }
            else if (Options.PlayerController[PlayerNumber] == GameInput.PlayerControllerEnum.Mouse)
            {
                // With sensitivity S, a movement of 50 − S/2.1 counts as full deflection, and
                // movements below 0.2 − 0.002·S are ignored. At S = 50, full deflection is about
                // 26.2 and the dead zone is 0.1, so a delta of 13 gives roughly 0.5.
                float mouseSensitivity = (50 - (Options.MouseSensitivity / 2.1f));
                float mouseSensitivityLimit = 0.2f - (0.2f * (Options.MouseSensitivity / 100f));

                if (GameInput.MouseMoveDelta.X < -mouseSensitivityLimit || GameInput.MouseMoveDelta.X > mouseSensitivityLimit)
                {
                    leftStick.X = ((GameInput.MouseMoveDelta.X < 0 ? -1 : 1) * Math.Min(Math.Abs(GameInput.MouseMoveDelta.X), mouseSensitivity)) / mouseSensitivity;
                }
                if (GameInput.MouseMoveDelta.Y < -mouseSensitivityLimit || GameInput.MouseMoveDelta.Y > mouseSensitivityLimit)
                {
                    // The sign is inverted for Y, so moving the mouse up gives a positive stick Y.
                    // The velocity code below turns that into upward (negative) velocity.
                    leftStick.Y = ((GameInput.MouseMoveDelta.Y < 0 ? 1 : -1) * Math.Min(Math.Abs(GameInput.MouseMoveDelta.Y), mouseSensitivity)) / mouseSensitivity;
                }
            }


            if (GameInput.KeyDown(GameInput.KeyTypeEnum.MoveUp, PlayerNumber))
            {
                targetVelocity.Y = -MaxSpeed;
            }
            else if (GameInput.KeyDown(GameInput.KeyTypeEnum.MoveDown, PlayerNumber))
            {
                targetVelocity.Y = MaxSpeed;
            }

            if (leftStick.X != 0)
            {
                targetVelocity.X = (MaxSpeed * leftStick.X);
                isInputByStick = true;

                if (leftStick.X < 0)
                {
                    _keyDownArray[(int)GameInput.KeyTypeEnum.MoveLeft] = true;
                }
                else
                {
                    _keyDownArray[(int)GameInput.KeyTypeEnum.MoveRight] = true;
                }
            }
            if (leftStick.Y != 0)
            {
                targetVelocity.Y = (MaxSpeed * -leftStick.Y);
                isInputByStick = true;
                if (leftStick.Y < 0)
                {
                    _keyDownArray[(int)GameInput.KeyTypeEnum.MoveUp] = true;
                }
                else
                {
                    _keyDownArray[(int)GameInput.KeyTypeEnum.MoveDown] = true;
                }
            }

            // Kept before normalization and boosting so that SpeedRatio can compare the final
            // velocity with it.
            Vector2 unlimTargetVelocity = targetVelocity;

            if (targetVelocity != Vector2.Zero && !isInputByStick)
            {
                // For key diagonals, (900, 900) becomes about (636, 636), so the length stays at
                // MaxSpeed. Stick input is left unscaled.
                targetVelocity = Vector2.Normalize(targetVelocity) * Math.Max(Math.Abs(targetVelocity.X), Math.Abs(targetVelocity.Y));
            }
            targetVelocity *= new Vector2(1.3f, 1f);

            // Keys held diagonally give about (0.919, 0.707). An axis with no input divides 0 by
            // 0, and the resulting NaN is replaced by 1.
            SpeedRatio = targetVelocity / unlimTargetVelocity;
            if (float.IsNaN(SpeedRatio.X))
            {
                SpeedRatio.X = 1f;
            }
            if (float.IsNaN(SpeedRatio.Y))
            {
                SpeedRatio.Y = 1f;
            }

            return targetVelocity;
        }
        /// <summary>
        /// Copies the live input state for this player into both arrays. A held mouse-gun trigger
        /// also counts as FireGuns.
        /// </summary>
        void UpdateInput()
        {
            for (int i = 0; i < _keyDownArray.Length; i++)
            {
                this._keyDownArray[i] = GameInput.KeyDown((GameInput.KeyTypeEnum)i, PlayerNumber);
                this._keyPressedArray[i] = GameInput.KeyPressed((GameInput.KeyTypeEnum)i, PlayerNumber);
            }
            if (MouseGun != null && MouseGun.IsGunTriggerPressed)
            {
                this._keyDownArray[(int)GameInput.KeyTypeEnum.FireGuns] = true;
            }
        }
        /// <summary>
        /// Chooses who moves the ship this frame, in priority order: editor (ship frozen), shop,
        /// main menu, cutscene, black hole, other level autopilots, and then player input. If the
        /// level autopilot cancels itself during its update, control falls through to input in the
        /// same frame. The pause or in-level menu check applies only after the autopilots.
        /// </summary>
        private void ParseInput(float elapsedTime)
        {
            if (MyObject == null || MyObject.RigidBody == null || MyObject.IsKilled)
            {
                return;
            }


            if (AutopilotMode != HeroAutopilotMode.None)
            {
                // Collision mode 1 while any autopilot runs, 0 otherwise.
                MyObject.IgnoreCollisionMode = 1;
            }
            else
            {
                MyObject.IgnoreCollisionMode = 0;
            }

            if (GameCore.IsEditorEnabled)
            {
                MyObject.SetVelocity(Vector2.Zero);
                return;
            }

            if (GameCore.IsShopMenuEnabled)
            {
                UpdateShopAutopilot(elapsedTime);
                return;
            }
            else if (GameCore.IsMainMenuEnabled)
            {
                UpdateMainMenuAutopilot(elapsedTime);
                return;
            }
            else if (MyObject.MyLevel.CutsceneMode != 0)
            {
                UpdateCutSceneAutopilot(elapsedTime);
                return;
            }

            else if (AutopilotMode == HeroAutopilotMode.BlackHole)
            {
                UpdateBlackHoleAutopilot(elapsedTime);
                return;
            }
            else if (AutopilotMode != HeroAutopilotMode.None)
            {
                UpdateLevelAutopilot(elapsedTime);
                if (AutopilotMode != HeroAutopilotMode.None)
                {
                    return;
                }
            }

            if (GameCore.IsInLevelMenuEnabled || GameCore.IsPaused)
            {
                return;
            }

            UpdateInput();


            if (!this.IsJetPackActive)
            {
                if (GameJnG.IsTimeCompressorEnabled)
                {
                    // With the time compressor on, both target velocity and elapsed time are
                    // divided by the time factor.
                    UpdateVelocity(GetTargetVelocityByInput() / GameCore.TimeFactor, elapsedTime / GameCore.TimeFactor);
                }
                else
                {
                    UpdateVelocity(GetTargetVelocityByInput(), elapsedTime);
                }
            }
            else
            {
                // With a jetpack, the ship only bobs: the phase advances 4 radians per second and
                // the Y target is 100·sin(phase), so one cycle lasts about 1.57 s.
                _autopilotStateTimerY += elapsedTime * 4f;
                _autopilotVelocity.X = 0;
                _autopilotVelocity.Y = Utils.Sin(_autopilotStateTimerY) * 100;
                UpdateVelocity(_autopilotVelocity, elapsedTime);
            }

        }

        /// <summary>
        /// Eases the velocity toward the target at Acceleration per second. The acceleration
        /// doubles on an axis whose target is 0, so stopping is twice as fast. At 10000 and 0.016 s
        /// per frame, the change is 160 per frame, or 320 when braking. The level scroll speed is
        /// added to the X target.
        /// </summary>
        private void UpdateVelocity(Vector2 targetVelocity, float elapsedTime)
        {
            float currAcceleration = Acceleration;
            if (GameJnG.IsTimeCompressorEnabled)
            {
                currAcceleration /= GameCore.TimeFactor;
            }

            // The shrinker pulls scale toward 0.5 at 2 per second and gives 1.3 times speed and
            // 1.5 times acceleration. Without it, the scale grows back toward 1 at the same rate.
            if (IsShrinkerEnabled)
            {
                if (MyObject.Scale.X > 0.5f)
                {
                    float newScale = MyObject.Scale.X;
                    Utils.ChangeValueToTarget(ref newScale, 0.5f, 2.0f * elapsedTime);
                    MyObject.SetScale(newScale);
                }
                targetVelocity *= 1.3f;
                currAcceleration *= 1.5f;
            }
            else
            {
                if (MyObject.Scale.X < 1f)
                {
                    float newScale = MyObject.Scale.X;
                    Utils.ChangeValueToTarget(ref newScale, 1f, 2.0f * elapsedTime);
                    MyObject.SetScale(newScale);
                }
            }

            targetVelocity.X += GameCore.CurrentLevel.ScrollSpeed.X;

            var velocity = MyObject.Velocity;
            Utils.ChangeValueToTarget(ref velocity.X, targetVelocity.X, elapsedTime * ((targetVelocity.X == 0) ? currAcceleration * 2.0f : currAcceleration));
            Utils.ChangeValueToTarget(ref velocity.Y, targetVelocity.Y, elapsedTime * ((targetVelocity.Y == 0) ? currAcceleration * 2.0f : currAcceleration));
            MyObject.SetVelocity(velocity);

        }

        /// <summary>
        /// Fires automatically in the shop preview. Guns stay off once the ship overheats, burns at
        /// 200% heat or has no heat-producing weapon, until heat returns to 0. Bombs stay off after
        /// the count empties, until it is back at MaxBombCount.
        /// </summary>
        public void UpdateShopFire(float elapsedTime)
        {
            if (IsOverheated || (IsBurning && HeatPercent >= 2f || GetTotalHeatPS() <= 0)) _autopilotFireWaitToZeroHeat = true;
            if (CurrentBombCount <= 0) _autopilotBombWaitToFullRound = true;

            if (!_autopilotFireWaitToZeroHeat || Heat <= 0)
            {
                _autopilotFireWaitToZeroHeat = false;
                SetKeyDown(GameInput.KeyTypeEnum.FireGuns, true);
            }
            if (!_autopilotBombWaitToFullRound || CurrentBombCount >= MaxBombCount)
            {
                _autopilotBombWaitToFullRound = false;
                SetKeyDown(GameInput.KeyTypeEnum.FireBombs, true);
            }

        }

        /// <summary>
        /// Waits 0.1 s with the ship parked off-screen, then flies it in. If the ship is missing,
        /// it only raises RecreateSmallShip for other code to act on.
        /// </summary>
        public void StartAutopilotMainMenu()
        {
            AutopilotMode = HeroAutopilotMode.MainMenu;
            AutopilotStateX = HeroAutopilotStateXEnum.Wait;
            AutopilotStateY = HeroAutopilotStateYEnum.None;

            _autopilotStateTimerX = 0.1f;
            _autopilotAngle = 0;
            _autoPilotAngleSpeed = 0f;

            if (MyObject == null || MyObject.IsDestroyed == true)
            {
                RecreateSmallShip = true;
            }
        }

        /// <summary>
        /// Recreates the ship left of the camera at the nearest safe height. In multiplayer player
        /// 0 is placed 30 units lower and player 1 is 300 units back and 30 higher. The physics
        /// class "none" stays until CancelAutopilot restores "hero".
        /// </summary>
        public void StartAutopilotLevelIncoming(Layer layer)
        {
            AutopilotMode = HeroAutopilotMode.LevelIncomming;
            AutopilotStateX = HeroAutopilotStateXEnum.MoveRight;
            AutopilotStateY = HeroAutopilotStateYEnum.None;

            DestroySmallShip();
            if (layer != null)
            {
                Vector2 addPosition;
                if (GameJnG.PlayerCount > 1)
                {
                    if (PlayerNumber == 0)
                    {
                        addPosition = new Vector2(-250, 30);
                    }
                    else
                    {
                        addPosition = new Vector2(-300, -30);
                    }
                }
                else
                {
                    addPosition = new Vector2(-250, 0);
                }
                CreateSmallShip(layer, layer.MyLevel.GetNearestSafePosition(layer.MyLevel.Camera.Position.X) + addPosition);
            }

            MyObject.SetPhysClass("none");
        }

        /// <summary>
        /// Uses the same mode and start position as a level entrance. ParseInput sends it to
        /// UpdateCutSceneAutopilot while the level's cutscene mode is non-zero.
        /// </summary>
        public void StartAutopilotCutScene(Layer layer)
        {
            AutopilotMode = HeroAutopilotMode.LevelIncomming;
            AutopilotStateX = HeroAutopilotStateXEnum.MoveRight;
            AutopilotStateY = HeroAutopilotStateYEnum.None;


            DestroySmallShip();
            if (layer != null)
            {
                Vector2 addPosition;
                if (GameJnG.PlayerCount > 1)
                {
                    if (PlayerNumber == 0)
                    {
                        addPosition = new Vector2(-250, 30);
                    }
                    else
                    {
                        addPosition = new Vector2(-300, -30);
                    }
                }
                else
                {
                    addPosition = new Vector2(-250, 0);
                }
                CreateSmallShip(layer, layer.MyLevel.GetNearestSafePosition(layer.MyLevel.Camera.Position.X) + addPosition);
            }

            MyObject.SetPhysClass("none");
        }

        /// <summary>
        /// Records the start position. UpdateLevelAutopilot detects the crossing of the safe line
        /// by comparing which side of the target Y the ship is on now with the side it started
        /// from.
        /// </summary>
        public void StarAutopilotLevelFlyOut()
        {
            AutopilotMode = HeroAutopilotMode.LevelFlyOut;
            AutopilotStateX = HeroAutopilotStateXEnum.None;

            AutopilotStateY = HeroAutopilotStateYEnum.ToSafeLine;
            if (MyObject != null)
            {
                AutopilotStartPos = MyObject.WorldPosition;
                MyObject.SetPhysClass("none");
            }
        }

        /// <summary>
        /// _autopilotStateTimerX starts at 1 and serves as the scale's square root, so the ship
        /// starts at full size and shrinks as it falls.
        /// </summary>
        public void StarAutopilotBlackHole()
        {
            AutopilotMode = HeroAutopilotMode.BlackHole;
            AutopilotStateX = HeroAutopilotStateXEnum.None;

            AutopilotStateY = HeroAutopilotStateYEnum.ToSafeLine;
            _autopilotStateTimerX = 1f;
            if (MyObject != null)
            {
                AutopilotStartPos = MyObject.WorldPosition;
                MyObject.SetPhysClass("none");
            }
        }

        public void StartAutopilotShopMenu()
        {
            AutopilotMode = HeroAutopilotMode.ShopMenuPreview;
            AutopilotStateX = HeroAutopilotStateXEnum.Wait;
            AutopilotStateY = HeroAutopilotStateYEnum.Wait;
            _autopilotStateTimerX = 1f;
            _autopilotStateTimerY = 0.5f;
        }

        /// <summary>
        /// Switches to flying out only once. Later calls only reset velocity to the layer's scroll
        /// speed.
        /// </summary>
        public void StartAutopilotFlyOutMainMenu()
        {
            if (MyObject != null)
            {
                MyObject.SetVelocity(MyObject.MyLayer.ScrollSpeed.X, 0);
                if (AutopilotStateX != HeroAutopilotStateXEnum.FlyOutOfGame)
                {
                    AutopilotStateX = HeroAutopilotStateXEnum.FlyOutOfGame;
                    AutopilotStateY = HeroAutopilotStateYEnum.Wait;
                }
            }
        }

        /// <summary>
        /// Restores the "hero" physics class that the autopilot starters changed to "none".
        /// </summary>
        public void CancelAutopilot()
        {
            if (MyObject != null)
            {
                MyObject.SetPhysClass("hero");
            }
            this.AutopilotStateX = HeroAutopilotStateXEnum.None;
            this.AutopilotStateY = HeroAutopilotStateYEnum.None;
            this.AutopilotMode = HeroAutopilotMode.None;
        }

        /// <summary>
        /// Drives the level fly-out and the level entrance. Fly-out first moves at 0.75·MaxSpeed
        /// plus scroll toward the nearest safe line. It then accelerates forward toward 4000 at
        /// 2000 per second and is held 500 units past the right screen edge. The entrance runs
        /// toward 500 units right of the camera until it arrives or the player takes over.
        /// </summary>
        public void UpdateLevelAutopilot(float elapsedTime)
        {
            Vector2 p = this.MyObject.Position;

            if (AutopilotMode == HeroAutopilotMode.LevelFlyOut)
            {
                if (AutopilotStateY == HeroAutopilotStateYEnum.ToSafeLine)
                {
                    Vector2 target = MyObject.MyLevel.GetNearestSafePosition(MyObject.WorldPosition.X);
                    MyObject.SetVelocity(MyObject.MyLevel.ScrollSpeed + Utils.GetVelocityVector2(this.MaxSpeed * 0.75f, Utils.GetRotationTo(MyObject.WorldPosition, target)));

                    // Crossing test: the move is done once the ship is on the other side of the
                    // target Y from where it started, in either direction.
                    if ((AutopilotStartPos.Y <= target.Y && MyObject.WorldPosition.Y >= target.Y) ||
                            (AutopilotStartPos.Y >= target.Y && MyObject.WorldPosition.Y <= target.Y))
                    {
                        AutopilotStateY = HeroAutopilotStateYEnum.Wait;
                        AutopilotStartPos = MyObject.WorldPosition;
                        _autoPilotAngleSpeed = MyObject.Velocity.X;
                    }
                }
                else
                {
                    //end of level
                    Utils.ChangeValueToTarget(ref _autoPilotAngleSpeed, 4000f, 2000f * elapsedTime);
                    if (MyObject.WorldPosition.X > MyObject.MyCamera.Position.X + GameCore.VIRTUAL_SCREEN_WIDTH + 500)
                    {
                        MyObject.SetPosition(MyObject.MyCamera.Position.X + GameCore.VIRTUAL_SCREEN_WIDTH + 500, MyObject.WorldPosition.Y);
                        MyObject.SetVelocity(0, 0);
                    }
                    else
                    {
                        MyObject.SetVelocity(_autoPilotAngleSpeed, 0);
                    }
                }
            }
            else if (AutopilotMode == HeroAutopilotMode.LevelIncomming)
            {
                if (AutopilotStateX == HeroAutopilotStateXEnum.MoveRight)
                {
                    float currY = MyObject.MyLevel.GetNearestSafePosition(MyObject.WorldPosition.X).Y;

                    Vector2 target = new Vector2(MyObject.MyCamera.Position.X + 500, currY);

                    if (GameJnG.PlayerCount > 1 && PlayerNumber > 0)
                    {
                        target.X -= 50;
                    }

                    float distLength = (target - p).Length();

                    // Speed is five times the remaining distance, capped at 3000. A distance of
                    // 200 gives 1000. Only X moves, although the distance includes the Y gap.
                    float speed = Math.Min(3000, Math.Max(0, distLength * 5));
                    MyObject.SetVelocity(MyObject.MyLevel.ScrollSpeed.X + speed, 0);

                    if (p.X >= target.X || speed <= 0)
                    {
                        CancelAutopilot();
                    }
                    else
                    {
                        if (MyObject.MyLevel.CutsceneMode == 0 && GameCore.IsInLevelMenuEnabled == false && GameCore.IsPaused == false)
                        {
                            // Once the ship is 50 units into the screen, fire input is read, so
                            // the player can shoot while still flying in.
                            if (p.X > MyObject.MyCamera.Position.X + 50)
                            {
                                this.UpdateInput();

                                if (this.KeyDown(GameInput.KeyTypeEnum.FireGuns))
                                {
                                    this._keyDownArray[0] = true;
                                }
                                else
                                {
                                    this._keyDownArray[0] = false;
                                }

                                if (this.KeyDown(GameInput.KeyTypeEnum.FireBombs))
                                {
                                    this._keyDownArray[1] = true;
                                }
                                else
                                {
                                    this._keyDownArray[1] = false;
                                }
                            }

                            // go out on input
                            Vector2 acceleration = GameInput.GetLeftStickPos(PlayerNumber);
                            if (acceleration == Vector2.Zero && Options.PlayerController[PlayerNumber] == GameInput.PlayerControllerEnum.Mouse)
                            {
                                acceleration = GameInput.MouseMoveDelta;
                            }

                            // From 200 units into the screen, any stick or mouse movement, or any
                            // move or device key of player 0, hands control back at scroll speed.
                            if (p.X > MyObject.MyCamera.Position.X + 200)
                            {
                                if (acceleration.X != 0 || acceleration.Y != 0 ||
                                    GameInput.KeyDown(GameInput.KeyTypeEnum.MoveRight, 0) ||
                                    GameInput.KeyDown(GameInput.KeyTypeEnum.MoveLeft, 0) ||
                                    GameInput.KeyDown(GameInput.KeyTypeEnum.MoveUp, 0) ||
                                    GameInput.KeyDown(GameInput.KeyTypeEnum.MoveDown, 0) ||
                                    GameInput.KeyDown(GameInput.KeyTypeEnum.PrimaryDevice, 0) ||
                                    GameInput.KeyDown(GameInput.KeyTypeEnum.SecondaryDevice, 0))
                                {
                                    CancelAutopilot();
                                    MyObject.SetVelocity(MyObject.MyLevel.ScrollSpeed);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Centers the hover point horizontally at 500 units above the bottom of the virtual
        /// screen. Player 0 is moved by (30, 20) and others by (−30, −20).
        /// </summary>
        private Vector2 GetTargetMainMenuPosition()
        {
            Vector2 offset = new Vector2(MyObject.MyCamera.Position.X + (GameCore.VIRTUAL_SCREEN_WIDTH / 2), GameCore.VIRTUAL_SCREEN_HEIGHT - 500);

            if (GameJnG.PlayerCount > 0)
            {
                if (PlayerNumber == 0)
                {
                    offset += new Vector2(30, 20);
                }
                else
                {
                    offset += new Vector2(-30, -20);
                }
            }
            return offset;
        }

        /// <summary>
        /// Flies the ship to a cutscene position and then hovers there. Cutscene mode 9 uses one
        /// third of the screen width at Y 520. Other modes use the main-menu point. The flight
        /// speed is three times the distance, clamped to 50..2000, plus the layer scroll speed.
        /// </summary>
        public void UpdateCutSceneAutopilot(float elapsedTime)
        {
            Vector2 p = this.MyObject.Position;
            int index = PlayerNumber;

            Vector2 target;

            if (MyObject.MyLevel.CutsceneMode == 9) // title cutscene
            {
                target = new Vector2(MyObject.MyCamera.Position.X + (GameCore.VIRTUAL_SCREEN_WIDTH / 3), 520);
            }
            else
            {
                target = GetTargetMainMenuPosition();
            }

            switch (AutopilotStateX)
            {
                case HeroAutopilotStateXEnum.MoveRight:

                    float distLength = (target - p).Length();

                    float speed;
                    speed = Math.Min(2000, Math.Max(50, distLength * 3));

                    speed += MyObject.MyLayer.ScrollSpeed.X;
                    if (Utils.ChangeValueToTarget(ref p, target, speed * elapsedTime))
                    {
                        AutopilotStateX = HeroAutopilotStateXEnum.OnPosition;
                        _autopilotAngle = 0;
                        _autoPilotAngleSpeed = 0f;
                        MyObject.SetVelocity(0, 0);
                    }
                    else
                    {
                        MyObject.SetVelocity(speed, 0);
                    }
                    MyObject.SetPosition(p);
                    break;

                case HeroAutopilotStateXEnum.OnPosition:
                    // Hover amplitude is 30 − 7·PlayerNumber, so 30 for player 0 and 23 for player
                    // 1. The angle speed eases toward 2 radians per second.
                    MyObject.SetPosition(target + new Vector2(0, (300 / 10 - index * 7 + ((300 / 20)) * 0) * Utils.Sin(_autopilotAngle)));

                    Utils.ChangeValueToTarget(ref _autoPilotAngleSpeed, 2f, 2f * elapsedTime);

                    _autopilotAngle += (_autoPilotAngleSpeed - index * 0) * elapsedTime;
                    break;
            }
        }

        /// <summary>
        /// Main-menu ship cycle: park 300 units left of the camera, fly in to the hover point,
        /// hover, then on request accelerate away. The ship stays parked until the credits are
        /// hidden and the leaderboard and profile selector are hidden or fading out, then it
        /// restarts the cycle.
        /// </summary>
        public void UpdateMainMenuAutopilot(float elapsedTime)
        {
            Vector2 p = this.MyObject.Position;

            int index = PlayerNumber;

            Vector2 target;
            float speed;
            // The parking height: 580 for player 0 and 530 for player 1.
            float yPos = 580f - index * 50;
            switch (AutopilotStateX)
            {
                case HeroAutopilotStateXEnum.Wait:
                    if (Utils.ChangeValueToTarget(ref _autopilotStateTimerX, 0f, elapsedTime))
                    {
                        AutopilotStateX = HeroAutopilotStateXEnum.MoveRight;
                    }
                    MyObject.SetPosition(MyObject.MyCamera.Position.X - 300, yPos);
                    break;

                case HeroAutopilotStateXEnum.MoveRight:

                    target = GetTargetMainMenuPosition();

                    float distLength = (target - p).Length();

                    speed = Math.Min(2000, Math.Max(50, distLength * 3));

                    speed += MyObject.MyLayer.ScrollSpeed.X;

                    if (Utils.ChangeValueToTarget(ref p, target, speed * elapsedTime))
                    {
                        AutopilotStateX = HeroAutopilotStateXEnum.OnPosition;
                        _autopilotAngle = 0;
                        _autoPilotAngleSpeed = 0f;
                        MyObject.SetVelocity(0, 0);
                    }
                    else
                    {
                        MyObject.SetVelocity(speed, 0);
                    }
                    MyObject.SetPosition(p);
                    break;

                case HeroAutopilotStateXEnum.OnPosition:
                    MyObject.SetPosition(GetTargetMainMenuPosition() + new Vector2(0, (300 / 10 - index * 7 + ((300 / 20)) * 0) * Utils.Sin(_autopilotAngle)));

                    Utils.ChangeValueToTarget(ref _autoPilotAngleSpeed, 2f, 2f * elapsedTime);

                    _autopilotAngle += (_autoPilotAngleSpeed - index * 0) * elapsedTime;
                    break;

                case HeroAutopilotStateXEnum.FlyOutOfGame:
                    if (MyObject.WorldPosition.X > MyObject.MyCamera.Position.X + GameCore.VIRTUAL_SCREEN_WIDTH + 500)
                    {
                        MyObject.SetVelocity(0, 0);
                        AutopilotStateX = HeroAutopilotStateXEnum.OutOfGame;
                    }
                    else
                    {
                        speed = MyObject.Velocity.X;
                        // Accelerates toward 3000 at 3000 per second until 500 units past the
                        // right screen edge.
                        Utils.ChangeValueToTarget(ref speed, 3000, 3000f * elapsedTime);
                        MyObject.SetVelocity(speed, 0);
                    }
                    break;

                case HeroAutopilotStateXEnum.OutOfGame:
                    if (GameJnG.MainMenu.Credits.State == SyreVel.Menu.CreditsStateEnum.Visible)
                    {
                        MyObject.SetPosition(MyObject.MyCamera.Position.X - 300, yPos);
                    }
                    else
                    {
                        if (GameJnG.MainMenu.ScreenLeaderboard.State == SyreVel.Menu.ScreenLeaderBoardStateEnum.Hidden || GameJnG.MainMenu.ScreenLeaderboard.State == SyreVel.Menu.ScreenLeaderBoardStateEnum.FadeOut)
                        {
                            if (GameJnG.MainMenu.ProfileSelector.State == SyreVel.Menu.ProfileSelectorStateEnum.Hidden || GameJnG.MainMenu.ProfileSelector.State == SyreVel.Menu.ProfileSelectorStateEnum.FadeOut)
                            {
                                StartAutopilotMainMenu();
                            }
                            else
                            {
                                MyObject.SetPosition(MyObject.MyCamera.Position.X - 300, yPos);
                            }
                        }
                        else
                        {
                            MyObject.SetPosition(MyObject.MyCamera.Position.X - 300, yPos);
                        }

                    }
                    break;
            }
        }

        /// <summary>
        /// Shop autopilot. In profile mode the shop's hero bobs at a fixed point and any other hero
        /// flies up and away. In preview mode the ship wanders at random inside a box around a
        /// listener point and fires. In both cases the result goes through UpdateVelocity.
        /// </summary>
        public void UpdateShopAutopilot(float elapsedTime)
        {
            var velocity = MyObject.Velocity;

            float yLevelPos = MyObject.MyLevel.GetNearestSafePosition(MyObject.WorldPosition.X).Y;

            if (AutopilotMode == HeroAutopilotMode.ShopMenuProfile)
            {
                Vector2 target = new Vector2(MyObject.MyCamera.Position.X + (GameCore.VIRTUAL_SCREEN_WIDTH / 2) - 90, yLevelPos);

                if (this != GameJnG.ShopMenu.MyHero || (GameJnG.ShopMenu.SwapToHero != null && this != GameJnG.ShopMenu.SwapToHero))
                {
                    target = new Vector2(MyObject.MyCamera.Position.X + (GameCore.VIRTUAL_SCREEN_WIDTH / 2) - 200, yLevelPos - 500);
                    _autopilotSwap = true;
                };

                var p = MyObject.Position;
                float dist = (target - p).Length();

                // Speed is three times the distance, clamped between two thirds of MaxSpeed and
                // MaxSpeed: 600 to 900 at factor 1.
                float speed = Math.Max(MaxSpeed / 1.5f, Math.Min(MaxSpeed, dist * 3));


                Utils.ChangeValueToTarget(ref p, target, speed * elapsedTime);

                // When not swapping, the position is set directly with a bob of 20·sin + 30 below
                // the target. The velocity is set to match so that Update picks a matching tilt
                // frame.
                if (_autopilotSwap == false)
                {
                    _autopilotAngle -= elapsedTime * 3f;
                    target.Y += Utils.Sin(_autopilotAngle) * 20 + 30;
                    MyObject.SetPosition(target);
                    MyObject.SetVelocity(new Vector2(0, Utils.Sin(_autopilotAngle) * MaxSpeed * 1.5f));
                }
                else
                {
                    _autopilotAngle = 0f;
                    _autopilotVelocity = Utils.GetVelocityVector2(speed, Utils.GetRotationTo(p, target));

                    if (Utils.GetDistance(p, target) < 1)
                    {
                        _autopilotSwap = false;
                    }
                }
                _autopilotStateTimerX = 0;
                _autopilotStateTimerY = 0;
                AutopilotStateX = HeroAutopilotStateXEnum.Wait;
                AutopilotStateY = HeroAutopilotStateYEnum.Wait;
            }
            else
            {

                // The wander box is centered at X 860 on the screen and at the safe Y. X is tested
                // against the virtual-screen position and Y against the world position. Inside the
                // inner half-width a random direction is chosen, and beyond the outer width the
                // ship brakes.
                Vector2 mListener = new Vector2(300, 200);
                Vector2 oListener = new Vector2(860, yLevelPos);
                float a = Acceleration;
                _autopilotAngle = 0;
                switch (AutopilotStateX)
                {
                    case HeroAutopilotStateXEnum.Wait:
                        if (Utils.ChangeValueToTarget(ref _autopilotStateTimerX, 0, elapsedTime))
                        {
                            _autopilotStateTimerX = Utils.GetRandom(0.2f, 1.5f);
                            if (MyObject.VirtualScreenPosition.X > oListener.X + mListener.X / 2)
                            {
                                AutopilotStateX = HeroAutopilotStateXEnum.MoveLeft;
                            }
                            else if (MyObject.VirtualScreenPosition.X < oListener.X - mListener.X / 2)
                            {
                                AutopilotStateX = HeroAutopilotStateXEnum.MoveRight;
                            }
                            else
                            {
                                if (Utils.GetRandom(1) == 0)
                                {
                                    AutopilotStateX = HeroAutopilotStateXEnum.MoveRight;
                                }
                                else
                                {
                                    AutopilotStateX = HeroAutopilotStateXEnum.MoveLeft;
                                }
                            }
                        }
                        break;
                    case HeroAutopilotStateXEnum.MoveRight:
                        if (MyObject.VirtualScreenPosition.X >= oListener.X + mListener.X || Utils.ChangeValueToTarget(ref _autopilotStateTimerX, 0, elapsedTime))
                        {
                            if (Utils.ChangeValueToTarget(ref _autopilotVelocity.X, 0, a * elapsedTime))
                            {
                                AutopilotStateX = HeroAutopilotStateXEnum.Wait;
                                // After stopping, the ship waits a random 0.25 to 3 seconds before
                                // choosing a new direction.
                                _autopilotStateTimerX = Utils.GetRandom(HP_CRITICAL_PERCENT, 3);
                            }
                        }
                        else
                        {
                            Utils.ChangeValueToTarget(ref _autopilotVelocity.X, MaxSpeed, a * elapsedTime);
                        }
                        break;

                    case HeroAutopilotStateXEnum.MoveLeft:
                        if (MyObject.VirtualScreenPosition.X < oListener.X - mListener.X || Utils.ChangeValueToTarget(ref _autopilotStateTimerX, 0, elapsedTime))
                        {
                            if (Utils.ChangeValueToTarget(ref _autopilotVelocity.X, 0, Acceleration * elapsedTime))
                            {
                                AutopilotStateX = HeroAutopilotStateXEnum.Wait;
                                _autopilotStateTimerX = Utils.GetRandom(HP_CRITICAL_PERCENT, 3);
                            }
                        }
                        else
                        {
                            Utils.ChangeValueToTarget(ref _autopilotVelocity.X, -MaxSpeed, a * elapsedTime);
                        }
                        break;
                }
                switch (AutopilotStateY)
                {
                    case HeroAutopilotStateYEnum.Wait:
                        if (Utils.ChangeValueToTarget(ref _autopilotStateTimerY, 0, elapsedTime))
                        {
                            _autopilotStateTimerY = Utils.GetRandom(0.2f, 0.75f);
                            if (MyObject.WorldPosition.Y > oListener.Y + mListener.Y / 2)
                            {
                                AutopilotStateY = HeroAutopilotStateYEnum.MoveUp;
                            }
                            else if (MyObject.WorldPosition.Y < oListener.Y - mListener.Y / 2)
                            {
                                AutopilotStateY = HeroAutopilotStateYEnum.MoveDown;
                            }
                            else
                            {
                                if (Utils.GetRandom(1) == 0)
                                {
                                    AutopilotStateY = HeroAutopilotStateYEnum.MoveUp;
                                }
                                else
                                {
                                    AutopilotStateY = HeroAutopilotStateYEnum.MoveDown;
                                }
                            }
                        }
                        break;
                    case HeroAutopilotStateYEnum.MoveDown:
                        if (MyObject.WorldPosition.Y > oListener.Y + mListener.Y || Utils.ChangeValueToTarget(ref _autopilotStateTimerY, 0, elapsedTime))
                        {
                            if (Utils.ChangeValueToTarget(ref _autopilotVelocity.Y, 0, a * elapsedTime))
                            {
                                AutopilotStateY = HeroAutopilotStateYEnum.Wait;
                                _autopilotStateTimerY = Utils.GetRandom(0.1f, 1f);
                            }
                        }
                        else
                        {
                            Utils.ChangeValueToTarget(ref _autopilotVelocity.Y, MaxSpeed, a * elapsedTime);
                        }
                        break;

                    case HeroAutopilotStateYEnum.MoveUp:
                        if (MyObject.WorldPosition.Y < oListener.Y - mListener.Y || Utils.ChangeValueToTarget(ref _autopilotStateTimerY, 0, elapsedTime))
                        {
                            if (Utils.ChangeValueToTarget(ref _autopilotVelocity.Y, 0, a * elapsedTime))
                            {
                                AutopilotStateY = HeroAutopilotStateYEnum.Wait;
                                _autopilotStateTimerY = Utils.GetRandom(0.1f, 1f);
                            }
                        }
                        else
                        {
                            Utils.ChangeValueToTarget(ref _autopilotVelocity.Y, -MaxSpeed, a * elapsedTime);
                        }
                        break;
                }
            }

            // In profile mode only the shop's own hero fires.
            if (AutopilotMode != HeroAutopilotMode.ShopMenuProfile || this == GameJnG.ShopMenu.MyHero)
            {
                UpdateShopFire(elapsedTime);
            }

            UpdateVelocity(_autopilotVelocity, elapsedTime);
        }

        /// <summary>
        /// Black-hole sequence. Until reaching the safe line below the screen center, the ship's
        /// scale is t² while t falls toward 0.01 at 0.2 per second: after 2 s t is 0.6 and the
        /// scale is 0.36. It then posts the mission-completed warning and keeps shrinking at 0.5
        /// per second.
        /// </summary>
        public void UpdateBlackHoleAutopilot(float elapsedTime)
        {
            if (AutopilotStateY == HeroAutopilotStateYEnum.ToSafeLine)
            {
                Vector2 target = MyObject.MyLevel.GetNearestSafePosition(MyObject.MyCamera.Position.X + (GameCore.VIRTUAL_SCREEN_WIDTH / 2));

                MyObject.SetVelocity(MyObject.MyLevel.ScrollSpeed + Utils.GetVelocityVector2(this.MaxSpeed * 0.75f, Utils.GetRotationTo(MyObject.WorldPosition, target)));

                if ((AutopilotStartPos.Y <= target.Y && MyObject.WorldPosition.Y >= target.Y) ||
                       (AutopilotStartPos.Y >= target.Y && MyObject.WorldPosition.Y <= target.Y))
                {
                    AutopilotStateY = HeroAutopilotStateYEnum.Wait;
                    AutopilotStartPos = MyObject.WorldPosition;
                    _autopilotVelocity = MyObject.Scale;
                    MyObject.MyLevel.AddWarningText(TextBundle.GetText("hud_warning_mission_completed"), new Color(255, 255, 0), true);
                }

                Utils.ChangeValueToTarget(ref _autopilotStateTimerX, 0.01f, 0.2f * elapsedTime);
                MyObject.SetScale(_autopilotStateTimerX * _autopilotStateTimerX);
            }
            else
            {
                Utils.ChangeValueToTarget(ref _autopilotStateTimerX, 0.01f, 0.5f * elapsedTime);

                MyObject.SetVelocity(MyObject.MyLevel.ScrollSpeed);
                MyObject.SetScale(_autopilotStateTimerX * _autopilotStateTimerX);
                // Tilt follows the shrink: t = 1 gives index 2 and t below 0.4 gives 0. Update
                // skips its own tilt update in this phase.
                UpdateState((int)(2.5f * _autopilotStateTimerX));
            }
        }
        /// <summary>
        /// Adds heat scaled by HeatFactor while below MaxHeat. At or above it, the amount is scaled
        /// by MaxHeat/Heat, so at heat 150 with max 100 only two thirds is added. Without El Diablo
        /// heat is capped at MaxHeat. With it, the cap is MaxBurningHeat and reaching it requests
        /// an achievement. UpdateHeat(0) applies overheating and burning at once.
        /// </summary>
        public void AddHeat(float heat)
        {
            if (this.NoHeat == false)
            {
                if (this.Heat < this.MaxHeat)
                {
                    this.Heat += heat * this.HeatFactor;
                }
                else
                {
                    this.Heat += heat * this.MaxHeat / this.Heat;
                }
            }

            if (!this.IsElDiabloEnabled)
            {
                if (this.Heat >= this.MaxHeat)
                {
                    this.Heat = this.MaxHeat;
                }
            }
            else
            {
                if (this.Heat >= this.MaxBurningHeat)
                {
                    this.Heat = this.MaxBurningHeat;

                    GameJnG.UnlockAchievement(GameAchievementEnum.ACH_HEAT_MAX);

                }

            }
            this.UpdateHeat(0f);
        }

        /// <summary>
        /// Returns heat before clamping, which goes negative when more is removed than there was:
        /// removing 25 from 10 returns −15 and leaves 0.
        /// </summary>
        public float RemoveHeat(float heat)
        {
            this.Heat -= heat;
            float result = this.Heat;
            this.Heat = Math.Max(this.Heat, 0f);
            this.UpdateHeat(0f);
            return result;
        }

        /// <summary>
        /// Caps at MaxMana only. A negative value is not floored here.
        /// </summary>
        public void AddMana(float value, Vector2 position, bool bTextParticle)
        {
            this.Mana += value;
            if (this.Mana >= this.MaxMana)
            {
                this.Mana = this.MaxMana;
            }
            if (bTextParticle)
            {
                AddManaTextParticle(value, position);
            }
        }
        /// <summary>
        /// The full-mana cheat and the test range skip the deduction. The result is clamped to [0,
        /// MaxMana].
        /// </summary>
        public void UseMana(float value)
        {
            if (Cheat.FullMana == false && GameJnG.IsTestRangeEnabled == false)
            {
                Mana -= value;
            }

            if (Mana >= this.MaxMana)
            {
                Mana = MaxMana;
            }
            else if (Mana < 0)
            {
                Mana = 0;
            }
        }
        /// <summary>
        /// Sets the back reference used by CreateDefaultSlotItems and by other code that reaches
        /// the hero through the ship.
        /// </summary>
        public void SetShip(HeroShip ship)
        {
            MyShip = ship;
            ship.MyHero = this;
        }

        /// <summary>
        /// Installs the starting weapon in the front and bottom guns (and the top gun in Casual
        /// mode), the starting bomb and the energy barrier. Each is a new HeroItem. Missing data is
        /// logged and skipped, and the configuration is rebuilt at the end.
        /// </summary>
        public void CreateDefaultSlotItems()
        {
            var item = GameCore.GetHeroItemData("weapon/start");
            if (item != null)
            {
                var instance = new HeroItem(item);

                MyShip.GetSlot(HeroSlotEnum.front_gun).SetItem(instance);
                instance = new HeroItem(item);

                MyShip.GetSlot(HeroSlotEnum.bottom_gun).SetItem(instance);

                if (GameJnG.GameMode == GameModeEnum.Casual)
                {
                    instance = new HeroItem(item);

                    MyShip.GetSlot(HeroSlotEnum.top_gun).SetItem(instance);
                }
            }
            else
            {
                GameCore.LogErr("Default hero weapon item not found");
            }

            item = GameCore.GetHeroItemData("bomb/start");
            if (item != null)
            {
                var instance = new HeroItem(item);

                MyShip.GetSlot(HeroSlotEnum.bomb).SetItem(instance);
            }
            else
            {
                GameCore.LogErr("Default hero bomb item not found");
            }

            item = GameCore.GetHeroItemData("device/energy_barrier");
            if (item != null)
            {
                var instance = new HeroItem(item);

                MyShip.GetSlot(HeroSlotEnum.primary_device).SetItem(instance);
            }
            else
            {
                GameCore.LogErr("Default hero device item not found");
            }


            MyShip.MyHero.RebuildShipConfiguration();
        }

        /// <summary>
        /// Both players share the same parts. Only the skin and the jet flame color differ by
        /// player number.
        /// </summary>
        public void CreateDefaultShip()
        {
            this.SetShip(new HeroShip(string.Format("ship_{0}", PlayerNumber)));
            if (PlayerNumber == 0)
            {
                MyShip.PartMap.SkinId = "hot_rod";
                MyShip.PartMap.AddItem("body", "hero_body_1c");
                MyShip.PartMap.AddItem("body/rudder", "hero_rudder_1");
                MyShip.PartMap.AddItem("body/nose", "hero_nose_1");
                MyShip.PartMap.AddItem("body/side_front", "hero_side_front_1");
                MyShip.PartMap.AddItem("body/side_front/wing", "hero_wing_1");
                MyShip.PartMap.AddItem("body/side_back", "hero_side_back_1");
                MyShip.PartMap.AddItem("body/side_back/wing", "hero_wing_1b");
                MyShip.PartMap.AddItem("body/jet", "hero_jet_flames_yellow");
            }
            else
            {
                MyShip.PartMap.SkinId = "shark";
                MyShip.PartMap.AddItem("body", "hero_body_1c");
                MyShip.PartMap.AddItem("body/rudder", "hero_rudder_1");
                MyShip.PartMap.AddItem("body/nose", "hero_nose_1");
                MyShip.PartMap.AddItem("body/side_front", "hero_side_front_1");
                MyShip.PartMap.AddItem("body/side_front/wing", "hero_wing_1");
                MyShip.PartMap.AddItem("body/side_back", "hero_side_back_1");
                MyShip.PartMap.AddItem("body/side_back/wing", "hero_wing_1b");
                MyShip.PartMap.AddItem("body/jet", "hero_jet_flames_blue");

            }
            CreateDefaultSlotItems();
        }

        /// <summary>
        /// Keeps the ship on screen. Past the left edge it is pushed back and its X velocity is
        /// raised to at least the scroll speed. From the twelfth consecutive frame there, a ship
        /// more than 20 units behind is killed, or under the no-damage cheat moved to the nearest
        /// safe height. Right, top and bottom edges are plain clamps, and the top and bottom ones
        /// are skipped while a jetpack is active.
        /// </summary>
        public void CheckOutOfGameView()
        {
            Vector2 position = GameCore.CurrentLevel.Camera.Position;

            // check left edge
            if (MyObject.Position.X + MyObject.VisibilityRect.Left < (int)position.X)
            {
                // Post-increment: the counter reads 0 on the first stuck frame, so the test first
                // passes on the twelfth.
                if (_stuckOnViewEdge++ > 10)
                {
                    if (MyObject.Position.X + MyObject.VisibilityRect.Left < (int)position.X - 20)
                    {
                        if (Cheat.NoDamage)
                        {
                            Vector2 safePosition = MyObject.MyLevel.GetNearestSafePosition(MyObject.WorldPosition.X);
                            // When the safe spot is off-screen, the camera Y is moved to show it
                            // and 25 HP is taken, once for below and once for above.
                            if (safePosition.Y + MyObject.VisibilityRect.Bottom >= MyObject.MyCamera.Position.Y + GameCore.VIRTUAL_SCREEN_HEIGHT)
                            {
                                MyObject.CurrentHP -= 25;

                                MyObject.MyCamera.Position.Y = safePosition.Y + MyObject.VisibilityRect.Bottom - GameCore.VIRTUAL_SCREEN_HEIGHT;
                            }
                            else if (safePosition.Y + MyObject.VisibilityRect.Top <= MyObject.MyCamera.Position.Y)
                            {
                                MyObject.CurrentHP -= 25;
                                MyObject.MyCamera.Position.Y = safePosition.Y + MyObject.VisibilityRect.Top;
                            }
                            position = GameCore.CurrentLevel.Camera.Position;
                            MyObject.SetPosition(new Vector2((int)position.X - MyObject.VisibilityRect.Left, safePosition.Y));
                        }
                        else
                        {
                            MyObject.Kill();
                        }
                    }
                    else
                    {
                        MyObject.SetPosition(new Vector2((int)position.X - MyObject.VisibilityRect.Left, MyObject.Position.Y));
                    }
                }
                else
                {
                    MyObject.SetPosition(new Vector2((int)position.X - MyObject.VisibilityRect.Left, MyObject.Position.Y));
                }


                if (MyObject.VelocityX < GameCore.CurrentLevel.ScrollSpeed.X)
                {
                    MyObject.VelocityX = GameCore.CurrentLevel.ScrollSpeed.X;
                }
            }
            else
            {
                _stuckOnViewEdge = 0;
                // check right edge
                if (MyObject.Position.X + MyObject.VisibilityRect.Right > position.X + GameCore.VIRTUAL_SCREEN_WIDTH)
                {
                    MyObject.SetPosition(new Vector2((int)position.X + GameCore.VIRTUAL_SCREEN_WIDTH - MyObject.VisibilityRect.Right, MyObject.Position.Y));

                    MyObject.VelocityX = GameCore.CurrentLevel.ScrollSpeed.X;
                }
            }

            if (!IsJetPackActive)
            {
                // check top edge
                if (MyObject.Position.Y + MyObject.VisibilityRect.Top < position.Y)
                {
                    MyObject.SetPosition(new Vector2(MyObject.Position.X, GameCore.CurrentLevel.Camera.Position.Y - MyObject.VisibilityRect.Top));

                    MyObject.VelocityY = GameCore.CurrentLevel.ScrollSpeed.Y;
                }
                //check bottom edge
                else if (MyObject.Position.Y + MyObject.VisibilityRect.Bottom > position.Y + GameCore.VIRTUAL_SCREEN_HEIGHT)
                {
                    MyObject.SetPosition(new Vector2(MyObject.Position.X, position.Y + GameCore.VIRTUAL_SCREEN_HEIGHT - MyObject.VisibilityRect.Bottom));

                    MyObject.VelocityY = GameCore.CurrentLevel.ScrollSpeed.Y;
                }
            }
        }
        /// <summary>
        /// Applies a tilt state only when the index changes, clamped to 0..6. It then restores the
        /// wing offsets that the part-state change may have overwritten.
        /// </summary>
        public void UpdateState(int index)
        {
            if (index != _currentStateIndex && MyObject != null)
            {
                _currentStateIndex = Utils.Clamp(index, 0, _partStateId.Length-1);
                MyObject.ChangePartStateToAll(_partStateId[_currentStateIndex]);

                if (_sideFrontPart != null)
                {
                    _sideFrontPart.Position.X = _sideFrontOffsetX;
                }
                if (_sideBackPart != null)
                {
                    _sideBackPart.Position.X = _sideBackOffsetX;
                }
            }

        }

        public void DestroyRigidBody()
        {
            if (MyObject != null)
            {
                GameObject.DestroyRigidBodyWithChildren(MyObject);
            }
        }
        /// <summary>
        /// Per-frame update. It clears input flags and drops destroyed drones. For a living ship it
        /// runs input or autopilot, shell ejection, heat, shield, mana, the mouse gun, the tilt
        /// state, Remcon, the object, the HP-critical part, the slots and the field sensor. A
        /// destroyed ship runs the jetpack or the multiplayer recovery instead. The HUD updates
        /// outside cutscenes, and without a living ship mana, heat and shield are zeroed.
        /// </summary>
        internal void Update(float elapsedTime)
        {
            for (int i = 0; i < this._keyDownArray.Length; i++)
            {
                this._keyDownArray[i] = false;
                this._keyPressedArray[i] = false;
            }


            // delete dropped drones 
            for (int i = this.DroneList.Count - 1; i >= 0; i--)
            {
                if (DroneList[i].IsDestroyed)
                {
                    DroneList.RemoveAt(i);
                }
            }


            if (GameCore.IsEditorEnabled == false && this.MyObject != null)
            {
                if (this.IsDestroyed == false)
                {
                    ParseInput(elapsedTime);

                    this._shellTimer -= elapsedTime;
                    if (this._shellTimer <= 0f)
                    {
                        this._shellTimer = 0.05f;
                        if (this.IsShellReady)
                        {
                            GameObject shell;
                            if (ShellGrenadierFactor > 0)
                            {
                                // A grenadier shell carries damage equal to total DPS times
                                // ShellGrenadierFactor. Both kinds inherit the ship's scale.
                                shell = MyObject.MyLayer.CreateObjectByPartData(_shellGrenadierData, _shellOutPart.WorldPosition, MyObject.Scale, _shellOutPart.WorldRotation, 1, true);
                                shell.MyHero = this;
                                shell.Damage = GetTotalDPS() * ShellGrenadierFactor;
                            }
                            else
                            {
                                shell = MyObject.MyLayer.CreateObjectByPartData(_shellData, _shellOutPart.WorldPosition, MyObject.Scale, _shellOutPart.WorldRotation, 1, true);
                            }

                            // Ejects the shell up and backward relative to the shell_out rotation,
                            // with a random spin, on top of the level's scroll speed.
                            shell.SetVelocity(this.MyObject.MyLevel.ScrollSpeed + Utils.RotateVector2(new Vector2((float)Utils.GetRandom(-80, -50), (float)Utils.GetRandom(-200, -280)), _shellOutPart.WorldRotation));
                            shell.SetRotationSpeedInDeg((float)Utils.GetRandom(-280, -400));

                            this.IsShellReady = false;
                        }
                    }
                    // Heat is frozen while paused, but shield recharge is not.
                    if (GameCore.IsPaused == false)
                    {
                        this.UpdateHeat(elapsedTime);
                    }

                    this.UpdateShield(elapsedTime);

                    // Mana is held at 0 in the main menu.
                    if (GameCore.IsMainMenuEnabled == false)
                    {
                        this.UpdateMana(elapsedTime);
                    }
                    else
                    {
                        Mana = 0;
                    }

                    if (this.MouseGun != null)
                    {
                        this.MouseGun.Update(elapsedTime);
                    }
                    int count = _partStateId.Length;

                    // Removes the SpeedRatio boost and the scroll speed, and rotates into the
                    // ship's frame. State = (int)(3·Y/MaxSpeed + 3.5): Y 0 gives 3 (Idle), −300
                    // gives 2, −900 gives 0 and 450 gives 5.
                    Vector2 position = Utils.RotateVector2(MyObject.Velocity / this.SpeedRatio - MyObject.MyLevel.ScrollSpeed, -this.MyObject.Rotation);
                    int newState = (int)((count / 2) * position.Y / this.MaxSpeed + count / 2f);

                    newState = Utils.Clamp(newState, 0, count - 1);

                    if (this.AutopilotMode != HeroAutopilotMode.BlackHole || this.AutopilotStateY == HeroAutopilotStateYEnum.ToSafeLine)
                    {
                        UpdateState(newState);
                    }

                    Remcon.Update(elapsedTime);
                    this.MyObject.Update(elapsedTime);
                    LastPosition = MyObject.WorldPosition;

                    // Switches the critical-HP part only on transitions, so its state animation is
                    // not restarted every frame.
                    if (ShipHPPercent <= HP_CRITICAL_PERCENT)
                    {
                        if (!_partHpCriticalActive)
                        {
                            PartHpCritical.ChangePartState("on");
                            _partHpCriticalActive = true;
                        }
                    }
                    else
                    {
                        if (_partHpCriticalActive)
                        {
                            PartHpCritical.ChangePartState("idle");
                            _partHpCriticalActive = false;
                        }
                    }



                    foreach (HeroSlot slot in MyShip.Slots.Values)
                    {
                        slot.Update(elapsedTime);
                    }

                    if (FieldSensorPart != null)
                    {
                        FieldSensorPart.Position = DroneCenterOffset;
                        FieldSensorPart.SetScale(DroneRadiusFactor);
                    }
                }
                else
                {
                    if (IsJetPackActive && JetPackObject.IsAlive == true)
                    {
                        UpdateAsJetPackOnly(elapsedTime);
                    }
                    else
                    {
                        // In multiplayer, once recovery is full, pressing fire, bomb or a device
                        // spawns the truck object at the camera position and clears the jetpack
                        // reference.
                        if (GameJnG.PlayerCount > 1)
                        {
                            float shipHP = GetShipMaxHP();
                            Utils.ChangeValueToTarget(ref ShipRecoveryValue, shipHP, shipHP / 20 * elapsedTime);

                            UpdateInput();
                            if (ShipRecoveryValue >= shipHP)
                            {
                                if (KeyPressed(GameInput.KeyTypeEnum.FireGuns) ||
                                    KeyPressed(GameInput.KeyTypeEnum.FireBombs) ||
                                    KeyPressed(GameInput.KeyTypeEnum.PrimaryDevice) ||
                                    KeyPressed(GameInput.KeyTypeEnum.SecondaryDevice)
                                )
                                {
                                    PartData truckPartData = GameCore.GetPartData("hero_jet_pack_truck");
                                    if (truckPartData != null && MyObject != null)
                                    {
                                        this.MyObject.MyLevel.LastMainLayer.CreateObjectByPartData(truckPartData, MyObject.MyCamera.Position, Vector2.One, 0, 999, false).MyHero = this;
                                        ShipRecoveryValue = 0f;
                                        SetJetPackObject(null);
                                    }
                                }
                            }
                        }

                    }
                }
                if (MyObject.MyLevel.CutsceneMode == 0)
                {
                    Hud.Update(elapsedTime);
                }




            }

            if (MyObject == null || MyObject.IsDestroyed)
            {
                Mana = 0;
                Heat = 0;
                Shield = 0;
            }

        }

        /// <summary>
        /// Counts one death per ship creation, since CreateSmallShip resets the flag. Deaths in
        /// menus and the test range are not counted.
        /// </summary>
        public void ReportKill()
        {
            if (!_wasKillReported)
            {
                if ((GameCore.IsMainMenuEnabled == false) && (GameCore.IsShopMenuEnabled == false) && GameJnG.IsTestRangeEnabled == false)
                {
                    StatDeathCount++;
                    GameJnG.HeroDeathCountInLevel++;
                }
                _wasKillReported = true;
            }

        }

        /// <summary>
        /// While only the jetpack flies: no panic bonus, input and mouse gun still run, and heat
        /// and ship recovery advance when not paused. Only the front gun slot is updated.
        /// </summary>
        private void UpdateAsJetPackOnly(float elapsedTime)
        {
            this.PanicAttackFactor = 0;
            UpdateInput();
            if (this.MouseGun != null)
            {
                this.MouseGun.Update(elapsedTime);
            }

            if (GameCore.IsPaused == false)
            {
                UpdateHeat(elapsedTime);
                float shipHP = GetShipMaxHP();
                Utils.ChangeValueToTarget(ref ShipRecoveryValue, shipHP, shipHP / 20 * elapsedTime);
            }
            this.MyShip.Slots[HeroSlotEnum.front_gun].Update(elapsedTime);
        }

        /// <summary>
        /// Adjusts incoming damage before it is applied. The cheat and the shop zero it. Enemy
        /// hitters, and a null hitter, scale it by DamageToHeroFactor. The shield absorbs first: 30
        /// damage on a 20-point shield leaves 10. The hull boost then multiplies, subscribers
        /// adjust, and an emptied shield restarts its wait delay.
        /// </summary>
        private void DoOnHitBegin(ref float damage, DamageTypeEnum damageType, GameObject hittingObject)
        {
            if (Cheat.NoDamage || GameCore.IsShopMenuEnabled)
            {
                damage = 0f;
            }
            if (hittingObject == null ||
                     ((hittingObject.TargetClass & TargetClass.AllEnemy) != TargetClass.None ||
                       (hittingObject.TargetClass & TargetClass.MissileEnemy) != TargetClass.None ||
                       (hittingObject.TargetClass & TargetClass.ShotEnemy) != TargetClass.None))
            {
                damage *= FactorManager.DamageToHeroFactor;
            }
            if (Shield > 0f)
            {
                float shotPartialDamage = damage;
                damage = Math.Max(shotPartialDamage - Shield, 0f);
                Shield -= shotPartialDamage;

                // Adds the damage left after the shield, not the absorbed part.
                GameJnG.AchievementManager.HeroDamageAbsorbed += damage;

                if (Shield <= 0f && ShieldWaitTimer <= 0f)
                {
                    // The shield-out effect appears only when the shield breaks outside an
                    // existing wait delay.
                    MyObject.CreateChildByPartData("hero_shield_out", false);
                }
            }

            damage *= (HullBoostHPFactor);

            OnHitBegin?.Invoke(ref damage, damageType, hittingObject);

            if (Shield <= 0f)
            {
                Shield = 0f;
                ShieldWaitTimer = this.ShieldWaitDelay;

                // With Zeldor Panzer and no shield, any positive hit becomes exactly 1 point,
                // after the subscribers have run.
                if (damage > 0f && IsZeldorPanzerEnabled)
                {
                    damage = 1;
                }
            }

        }

        public Particle AddManaTextParticle(float value, Vector2 position)
        {
            String s = TextBundle.GetText("bonus_mana_taken");
            s = s.Replace("@val", ((int)value).ToString());
            Color c;
            if (value >= 0)
            {
                c = new Color(180, 30, 255);
            }
            else
            {
                c = new Color(255, 0, 0);
            }

            return MyObject.MyLevel.AddTextParticle(s, c, position);
        }

        public Particle AddHPTextParticle(float value, Vector2 position)
        {
            Color c;
            if (value >= 0)
            {
                c = new Color(10, 255, 10);
            }
            else
            {
                c = new Color(255, 0, 0);
            }

            // Green is used for value ≥ 0 and red otherwise. A plus is printed only for positive
            // values, and the absolute value goes through Utils.FormatDecimal1.
            return MyObject.MyLevel.AddTextParticle(string.Format("{0} {1}{2}", _strHPText, value > 0 ? "+" : "-", Utils.FormatDecimal1(Math.Abs(value))), c, position);
        }

        /// <summary>
        /// Hits below 0.5 show no number. The shown value is the damage truncated to an int and
        /// negated.
        /// </summary>
        private void OnHit(float damage, DamageTypeEnum damageType, GameObject hittingObject)
        {
            GameJnG.AchievementManager.HeroDamageAbsorbed += damage;
            if (damage >= 0.5f)
            {
                AddHPTextParticle(-(int)damage, MyObject.WorldPosition + MyObject.MyLevel.HerotTextEmitterData.OffsetRange.GetRandom());
            }
        }

        /// <summary>
        /// Handles the ship's death. It reports the death unless a jetpack is active and clears
        /// recovery. It kills drones, sparing front-gun drones while a jetpack is active. It picks
        /// the explosion: small with an alarm when a jetpack is installed, final when solo or the
        /// other hero is already down, otherwise the P2 variant. In the multiplayer test range
        /// without a jetpack the hero respawns.
        /// </summary>
        private void OnKill()
        {

            if (!IsJetPackActive)
            {
                ReportKill();
            }

            ShipRecoveryValue = 0;

            foreach (GameObject drone in DroneList)
            {
                if (!IsJetPackActive || drone.MyItem == null || drone.MyItem.MySlot == null || drone.MyItem.MySlot.SlotType != HeroSlotEnum.front_gun)
                {
                    // pouze krom uprostřed pokud jetpack
                    drone.Kill();
                }
            }

            if (IsJetPackInstalled)
            {
                MyObject.MyLayer.CreateObjectByPartData("explo_hero_small", MyObject.WorldPosition, MyObject.WorldScale, 0f, 1);
                MyObject.MyLevel.AddWarningText(TextBundle.GetText("hud_warning_ship_destroyed"), new Color(255, 30, 20), true);
                GameCore.PlaySound("hero_ship_destroyed_alarm", 100, 0);
            }
            else if (GameJnG.PlayerCount < 2 || ((this != GameJnG.HeroList[0] && GameJnG.HeroList[0].IsAlive == false) || (this != GameJnG.HeroList[1] && GameJnG.HeroList[1].IsAlive == false)))
            {
                MyObject.MyLayer.CreateObjectByPartData("explo_hero_final", MyObject.WorldPosition, MyObject.WorldScale, 0.0f, 1);
            }
            else
            {
                MyObject.MyLayer.CreateObjectByPartData("explo_hero_final_P2", MyObject.WorldPosition, MyObject.WorldScale, 0.0f, 1);
            }
            MyObject.Destroy();

            if (GameJnG.IsTestRangeEnabled && GameJnG.PlayerCount > 1 && !IsJetPackInstalled)
            {
                SpawnInLevel(MyObject.MyLevel);
            }
        }

        // Part freeze ---------------------------------------
        public PartData _heatFreezeData;
        /// <summary>
        /// Visual for the heat freeze. UpdateHeat destroys it once NoHeatTimer has run out.
        /// </summary>
        public GameObject _heatFreezeObject;
        bool _partHpCriticalActive;
        /// <summary>
        /// Extends the freeze only to the larger duration, never adding: with 2 s left, 1 s keeps 2
        /// and 3 s sets 3. The visual is created only if none is alive.
        /// </summary>
        public void AddNoHeatTimer(float deltaTime)
        {
            if (NoHeatTimer < deltaTime)
            {
                NoHeatTimer = deltaTime;
                if (_heatFreezeObject == null || _heatFreezeObject.IsAlive == false)
                {
                    _heatFreezeObject = MyObject.CreateChildByPartData(_heatFreezeData, false);
                }
            }
        }

        /// <summary>
        /// No recharge while overheated or burning. Otherwise the wait delay counts down, then the
        /// shield rises toward MaxShield at ShieldRechargeSpeed per second.
        /// </summary>
        public void UpdateShield(float elapsedTime)
        {
            if (this.IsOverheated == false && this.IsBurning == false)
            {
                if (this.ShieldWaitTimer > 0)
                {
                    this.ShieldWaitTimer -= elapsedTime;
                }
                if (this.ShieldWaitTimer <= 0)
                {
                    float sh = this.Shield;
                    Utils.ChangeValueToTarget(ref sh, this.MaxShield, this.ShieldRechargeSpeed * elapsedTime);
                    this.SetShield(sh);
                }
            }
        }

        public float GetCollisionDamage()
        {
            return 20f * this.CollisionDamageFactor;
        }
        /// <summary>
        /// Sums collision damage with the base "dps" and "collision_dps" of every weapon-type slot,
        /// skipping gem, equipment and device slots. Any total over 10000 requests the DPS
        /// achievement.
        /// </summary>
        public float GetTotalDPS()
        {
            float result = this.GetCollisionDamage();
            for (HeroSlotEnum index = HeroSlotEnum.front_gun; index < HeroSlotEnum.MaxSlotCount; ++index)
            {
                HeroSlot itemSlot = this.MyShip.Slots[index];
                if (itemSlot.IsGemType == false && itemSlot.IsEquipType == false && itemSlot.IsDeviceType == false)
                {
                    var item = itemSlot.Item;
                    if (item != null)
                    {
                        float deltaPercent = 0f;
                        float baseTotalPoints = 0f;
                        if (item.TryGetBaseParamSummary("dps", out deltaPercent, out baseTotalPoints))
                        {
                            result += baseTotalPoints;
                        }
                        if (item.TryGetBaseParamSummary("collision_dps", out deltaPercent, out baseTotalPoints))
                        {
                            result += baseTotalPoints;
                        }
                    }
                }
            }
            if (result > 10000f) GameJnG.UnlockAchievement(GameAchievementEnum.ACH_DPS_1);
            return result;
        }
        /// <summary>
        /// Unlike GetTotalDPS, this sums "heat_per_sec" over every slot type, scaled by HeatFactor.
        /// UpdateShopFire treats a total of 0 or less as a reason to hold fire.
        /// </summary>
        public float GetTotalHeatPS()
        {
            float result = 0f;
            for (HeroSlotEnum index = HeroSlotEnum.front_gun; index < HeroSlotEnum.MaxSlotCount; ++index)
            {
                var item = MyShip.Slots[index].Item;
                if (item != null)
                {
                    float num;
                    float value;
                    if (item.TryGetBaseParamSummary("heat_per_sec", out num, out value))
                    {
                        result += value * this.HeatFactor;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Snapshots every filled slot into a new loadout with the given number.
        /// </summary>
        public Loadout SaveLoadout(int number)
        {
            Loadout loadout = new Loadout(number);

            foreach (HeroSlot slot in MyShip.Slots.Values)
            {
                if (slot.Item != null)
                {
                    loadout.AddItem(slot.Item);
                }
            }

            return loadout;
        }

        /// <summary>
        /// Switches to a loadout in two passes. First, every filled slot whose item differs in data
        /// or level from the entry, or has no entry, moves to the first empty cargo index; skipSlot
        /// is left alone. Then each empty slot with an entry takes the first matching cargo item.
        /// Only if something moved is the ship rebuilt, with HP ratio, heat flags and shield delay
        /// carried over.
        /// </summary>
        public void ApplyLoadout(Loadout loadout, HeroSlot skipSlot = null)
        {
            if (loadout == null) return;
            bool isConfigChanged = false; // flag pro pozděší změnu slotu

            OnBeforeApplyLoadout?.Invoke();

            // projdi vsechny sloty
            foreach (HeroSlot slot in MyShip.Slots.Values)
            {
                LoadoutEntry entry = loadout.GetEntryForSlot(slot);
                if ((slot != skipSlot) && (slot.Item != null)) // slot by neměl byt vynechan ani nesmí byt prazdny
                {
                    // pokud se jedná o jiný item v cargu nebo o jiný level itemu - odveď do cargo
                    if (entry == null || entry.ItemData != slot.Item.Data || entry.ItemLevel != slot.Item.Level)
                    {
                        int firstEmptyCargoIndex = GameJnG.Cargo.GetFirstEmptyIndex();
                        if (GameCore.IsShopMenuEnabled)
                        {
                            GameJnG.ShopMenu.ItemFlySet.StartToCargo(slot.Item, firstEmptyCargoIndex);
                        }

                        slot.Item.DoOnRemoveFromSlot(); // uklid

                        GameJnG.Cargo.SetItem(firstEmptyCargoIndex, slot.Item);
                        slot.SetItem(null);

                        isConfigChanged = true;
                    }
                }
            }

            // nyni prazdne sloty naplnime zpatky
            foreach (HeroSlot slot in MyShip.Slots.Values)
            {
                LoadoutEntry entry = loadout.GetEntryForSlot(slot);
                if (slot.Item == null && entry != null)
                {
                    HeroItem item = GameJnG.Cargo.GetFirstItem(entry.ItemData, entry.ItemLevel);
                    if (item != null)
                    {
                        GameJnG.Cargo.RemoveItem(item);
                        if (GameCore.IsShopMenuEnabled)
                        {
                            GameJnG.ShopMenu.ItemFlySet.StartToHeroSlot(item, slot.SlotType);
                        }
                        slot.SetItem(item);
                        isConfigChanged = true;
                    }
                }
            }

            if (isConfigChanged)
            {
                float shipHPCurr = MyObject.CurrentHP;
                float shipHPMax = MyObject.MaxHP;
                float oldPause = this.ShieldWaitTimer;

                bool oldOverheated = this.IsOverheated;
                bool oldBurning = this.IsBurning;

                this.RebuildShipConfiguration();

                if (shipHPMax > 0f)
                {
                    // Keeps the HP ratio across the rebuild: 60 of 100 becomes 90 of 150.
                    MyObject.CurrentHP = (shipHPCurr * (MyObject.MaxHP / shipHPMax));
                }

                this.IsOverheated = oldOverheated;
                this.IsBurning = oldBurning;
                this.ShieldWaitTimer = oldPause;

                OnApplyLoadout?.Invoke();
            }
            // Recorded even when nothing had to move.
            this.CurrLoadout = loadout;
        }

        /// <summary>
        /// Eases mana toward MaxMana at ManaRechargeSpeed per second.
        /// </summary>
        public void UpdateMana(float elapsedTime)
        {
            Utils.ChangeValueToTarget(ref this.Mana, this.MaxMana, this.ManaRechargeSpeed * elapsedTime);
        }

        /// <summary>
        /// Advances the heat state. A heat freeze holds heat at 0. At or above 100% heat, burning
        /// starts at 120%, otherwise overheating starts unless El Diablo is on. Cooling waits 0.25
        /// s after firing unless overheated or NoHeat. Below 70% both states end. Burning hits the
        /// ship for fire damage every 0.2 s.
        /// </summary>
        public void UpdateHeat(float elapsedTime)
        {
            if (this.NoHeatTimer > 0f)
            {
                this.Heat = 0f;
                this.NoHeatTimer -= elapsedTime;
            }
            else
            {
                if (this._heatFreezeObject != null)
                {
                    this._heatFreezeObject.Destroy();
                    this._heatFreezeObject = null;
                }
            }
            if (this.HeatPercent >= 1f)
            {
                // AddHeat lets heat pass MaxHeat only with El Diablo, and El Diablo also skips
                // overheating, so 120% is reached on that path.
                if (!this.IsBurning && this.Heat >= this.MaxHeat * 1.2f)
                {
                    StartBurning();
                }
                else
                {
                    if (!this.IsElDiabloEnabled && !this.IsOverheated)
                    {
                        this.StartOverheating();
                    }
                }
            }

            if (this.IsOverheated || this.IsBurning)
            {
                this._coolStartTimer = 0f;
            }
            else if (this.KeyDown(GameInput.KeyTypeEnum.FireGuns))
            {
                this._coolStartTimer = HP_CRITICAL_PERCENT;
            }
            else
            {
                Utils.ChangeValueToTarget(ref this._coolStartTimer, 0f, elapsedTime);
            }
            if (this.IsBurning)
            {
                // Burning cools only while not firing. If heat is still above MaxHeat after the
                // 0.5 s stop timer, it snaps back to MaxHeat.
                if (!this.KeyDown(GameInput.KeyTypeEnum.FireGuns))
                {
                    this.Heat -= this.GetCoolingSpeed() * elapsedTime;

                    if (this.Heat > this.MaxHeat)
                    {
                        // not burning yet shooting stopped - put fire out
                        if (Utils.ChangeValueToTarget(ref this._burningStopTimer, 0f, elapsedTime))
                        {
                            this.Heat = this.MaxHeat;
                        }
                    }
                }
            }
            else if (this.Heat > 0f)
            {
                if (this._coolStartTimer <= 0f || (this.IsOverheated || this.NoHeat))
                {
                    this.Heat -= this.GetCoolingSpeed() * elapsedTime;
                }
            }
            if (this.Heat < 0f)
            {
                this.Heat = 0f;
            }
            // At 35 per second, an overheat at 100 heat ends after about 0.86 s, once heat drops
            // below 70.
            if (this.HeatPercent < 0.7f)
            {
                if (this.IsOverheated)
                {
                    this.StopOverheating();
                }
                if (this.IsBurning)
                {
                    this.StopBurning();
                }
            }
            if (this.IsBurning)
            {
                _burningDamage = 0.4f;
                if (this.MyObject.CurrentHP > 1f)
                {
                    if (Utils.ChangeValueToTarget(ref this._burningHitTimer, 0f, elapsedTime))
                    {
                        this._burningHitTimer = 0.2f;
                        // Burning never takes the ship below 1 HP: at 1.2 HP the hit is 0.2
                        // instead of 0.4.
                        if (this.MyObject.CurrentHP - 1f < _burningDamage)
                        {
                            this.MyObject.Hit(Math.Max(0f, this.MyObject.CurrentHP - 1f), DamageTypeEnum.Fire, this.MyObject);
                        }
                        else
                        {
                            this.MyObject.Hit(_burningDamage, DamageTypeEnum.Fire, this.MyObject);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Turns on the overheat part and restarts the looping alarm only on the first call, but
        /// marks the ship overheated every time.
        /// </summary>
        private void StartOverheating()
        {
            if (!this.PartOverheated.IsEnabled)
            {
                this.PartOverheated.IsEnabled = true;
                if (this.SoundOverheated != null)
                {
                    this.SoundOverheated.Stop();
                }
                this.SoundOverheated = this.MyObject.PlaySound("hero_overheated", 100, true);
            }
            this.IsOverheated = true;
        }
        public void StopOverheating()
        {
            if (this.PartOverheated != null && this.PartOverheated.IsEnabled)
            {
                this.PartOverheated.IsEnabled = false;
            }
            if (this.SoundOverheated != null)
            {
                this.SoundOverheated.Stop();
            }
            this.IsOverheated = false;
        }
        /// <summary>
        /// Overheating ends first, so only the burning visual shows. The hit timer at 0 makes the
        /// first burn hit land on the next UpdateHeat.
        /// </summary>
        private void StartBurning()
        {
            this.StopOverheating();
            this.IsBurning = true;
            this._burningStopTimer = 0.5f;
            this._burningHitTimer = 0f;
            if (!this.PartBurning.IsEnabled)
            {
                this.PartBurning.IsEnabled = true;
            }
        }
        private void StopBurning()
        {
            this.IsBurning = false;
            this._burningStopTimer = 0f;
            if (this.PartBurning.IsEnabled)
            {
                this.PartBurning.IsEnabled = false;
            }
        }

        public void ProcessObject(GameObject go)
        {
            go.MyHero = this;
        }

        /// <summary>
        /// Draws the ship in one sprite batch and all slots in a second batch after it, so slot
        /// visuals appear over the ship. Slots are drawn from the highest index down.
        /// </summary>
        internal void Draw()
        {
            if (IsDestroyed == false && this.MyObject != null)
            {

                GameCore.EffectLight.LayerBeginDraw(MyObject.MyLayer);
                GameCore.EffectLightBasic.LayerBeginDraw(MyObject.MyLayer);



                // part main object
                GameCore.DrawBegin(MyObject.MyCamera.WorldMatrixCurrentLayer);

                MyObject.Draw(GameCore.SpriteBatch);

                GameCore.DrawEnd();

                // slots are above adventure guide
                GameCore.DrawBegin(MyObject.MyCamera.WorldMatrixCurrentLayer);

                for (int i = MyShip.Slots.Values.Count - 1; i >= 0; i--)
                {
                    MyShip.Slots[(HeroSlotEnum)i].Draw();
                }

                GameCore.DrawEnd();
            }
        }

        /// <summary>
        /// Counts down between shell ejections and is reset to 0.05 s after each tick.
        /// </summary>
        private float _shellTimer;
        PartData _shellData;
        PartData _shellGrenadierData;
        GameObject _shellOutPart;

        /// <summary>
        /// One behavior definition shared by every hero. DoOnBombStart overwrites its damage value
        /// before attaching it to each supercharged bomb.
        /// </summary>
        static BehaviorData _behSuperchargedBomb = new BehaviorData();
        /// <summary>
        /// Configures the shared bomb behavior once: on collision it creates the
        /// "hero_supercharged_bomb_lightning" object with the fixed parameters set here.
        /// </summary>
        static Hero()
        {
            _behSuperchargedBomb.SetTypeName("OnCollisionCreate");
            _behSuperchargedBomb.SetParam("object_id", new string[] { "hero_supercharged_bomb_lightning" });
            _behSuperchargedBomb.SetParam("parent_angle", new float[] { 0f });
            _behSuperchargedBomb.SetParam("normal", new float[] { 1f });
            _behSuperchargedBomb.SetParam("repeat_delay", new float[] { 200f });
            _behSuperchargedBomb.SetParam("on_contact", new float[] { 1f });
        }
    }
}
