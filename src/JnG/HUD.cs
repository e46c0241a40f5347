/*
 * Draws one hero's heads-up display: a circular HP/shield gauge built as a textured triangle fan,
 * a heat needle dial, a mana bar, a bomb meter, a ship recovery gauge, optional debug text and a
 * stack of counters kept in a private level. Update has to run each frame before Draw, because it
 * samples the hero into eased fields (_hpBarPercentage, _heatNeedlePercent, _drawManaPercent,
 * _hideAlphaFactor) and warning timers that the draw helpers only read. Draw begins and ends the
 * shared SpriteBatch around each group, and the triangle-batch passes run inside those groups. The
 * static labels come from SetTexts, which must run before any text is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel.Editor;
using SyreVel.Font.BMFont;
using SyreVel.Sound;
using SyreVel.src.JnG.HUD;
namespace SyreVel.JnG
{
    /// <summary>
    /// Inherits Position from Transformation; every dial, bar and counter is placed relative to it.
    /// </summary>
    public class HUD
        : Transformation
    {
        public Hero MyHero;
        public MiniHUD MiniHUD;
        /// <summary>
        /// Private level with a single "main" layer that holds counter visuals;
        /// GameCore.CurrentLevel is saved and restored around its Update and Draw so the game level
        /// stays current.
        /// </summary>
        public GameLevel HUDLevel;
        private TriangleBatchTextured _triangleBatchTextured;
        /// <summary>
        /// Mana fill actually drawn, eased toward Hero.ManaPercent with a fixed rate of 10 ×
        /// elapsed seconds.
        /// </summary>
        private float _drawManaPercent;
        /// <summary>
        /// Assigned from the editor font at the start of every Draw, so it is unset until the first
        /// Draw call.
        /// </summary>
        private BitmapFont _fontDebug;
        private BMFont _fontNormal;
        private BMFont _fontDigital;
        private BMFont _fontNoBorder;
        /// <summary>
        /// Recomputed in each Update as Position + (42, 50); both bomb rows are centred on it.
        /// </summary>
        private Vector2 _bombPosition;
        private SpriteBatch _spriteBatch;
        private SpriteAtlas _bgrAtlas;
        private SpriteAtlas _heatDialAtlas;
        private SpriteAtlas _circleDialAtlas;
        private SpriteAtlas _bombMeterAtlas;
        private SpriteAtlas _manaBarAtlas;
        private SpriteAtlas _shipRecoveryAtlas;
        private PartData _hitMarkerData;
        /// <summary>
        /// Opacity factor for the whole panel: eased to 0.3 while a living controlled object of any
        /// hero is over the panel area, back to 1 otherwise.
        /// </summary>
        private float _hideAlphaFactor;
        /// <summary>
        /// Random needle offset in radians, between -0.07 and 0.07, re-rolled every 0.03–0.05 s
        /// while overheated or burning, and 0 otherwise.
        /// </summary>
        private float _heatNeedleVibration;
        private float _heatNeedleVibrationTimer;
        /// <summary>
        /// Needle position as a heat fraction in the range 0 to 1.1, eased toward Hero.HeatPercent.
        /// </summary>
        private float _heatNeedlePercent;
        /// <summary>
        /// Fraction of the arc in DrawHPBar: the shield fraction while a shield is up outside the
        /// jet pack, and the HP fraction otherwise.
        /// </summary>
        private float _hpBarPercentage;
        private float _heatFreezeAlpha;
        /// <summary>
        /// Seconds since the HP warning began; it also drives the pulsing alpha of the dial and of
        /// the HP arc.
        /// </summary>
        private float _hpWarningTimer;
        private float _overheatDiodeBlink;
        private bool _hpWarningActivated;
        /// <summary>
        /// Latch that makes the mana-ready sound and text play once each time mana reaches full; it
        /// is cleared whenever mana is below full.
        /// </summary>
        private bool _manaWarningActivated;
        /// <summary>
        /// Handle to the looping warning sound, kept so the loop can be stopped later.
        /// </summary>
        private ISound2D _hpWarningSound;
        /// <summary>
        /// Localized labels shared by every HUD instance.
        /// </summary>
        private static string _strDanger;
        private static string _strHP;
        private static string _strJetPack;
        private static string _strRecovery;
        private static string _strShipReady;
        public bool IsShipRecoveryDisplayed
        {
            // && binds tighter than ||, so the player-count test pairs only with IsAnyHeroAlive: a
            // destroyed ship shows recovery either while the jet pack is active, or in multiplayer
            // while some hero lives.
            get { return MyHero.IsDestroyed && (MyHero.IsJetPackActive || GameJnG.PlayerCount > 1 && GameJnG.IsAnyHeroAlive); }
        }
        public HUD(Hero hero)
        {
            MyHero = hero;
            // Player 0 anchors on the left at (150, 90); every other player number uses the right
            // side at (1520, 90).
            if (hero.PlayerNumber == 0)
                Position = new Vector2(150, 90);
            else
                Position = new Vector2(1520, 90);
            _bgrAtlas = GameCore.GetSpriteAtlas("hud_bgr", false);
            _circleDialAtlas = GameCore.GetSpriteAtlas("hud_circle_dial", false);
            _heatDialAtlas = GameCore.GetSpriteAtlas("hud_heat_dial", false);
            _bombMeterAtlas = GameCore.GetSpriteAtlas("hud_bomb_meter", false);
            _manaBarAtlas = GameCore.GetSpriteAtlas("hud_mana_meter", false);
            _shipRecoveryAtlas = GameCore.GetSpriteAtlas("hud_ship_recovery", false);
            _hitMarkerData = GameCore.GetPartData("hud_hit_marker", true);
            _fontNormal = GameCore.GetBMFont("shop_font", true);
            _fontDigital = GameCore.GetBMFont("digital_font", true);
            _fontNoBorder = GameCore.GetBMFont("level_font", true);
            // The HUD owns its own SpriteBatch and triangle batch, so its Begin/End pairs never
            // mix with other drawing.
            _spriteBatch = new SpriteBatch(GameCore.GraphicsDeviceStatic);
            MiniHUD = new MiniHUD(MyHero);
            HUDLevel = new GameLevel();
            HUDLevel.Init();
            Layer layer = HUDLevel.CreateLayer("main");
            layer.Init();
            // Setting MainLayer here is what lets ClearCounters clear it later.
            HUDLevel.MainLayer = layer;
            _triangleBatchTextured = new TriangleBatchTextured(GameCore.GraphicsDeviceStatic);
        }
        /// <summary>
        /// Static, so one call fills the labels for every HUD; nothing inside this class calls it.
        /// </summary>
        public static void SetTexts()
        {
            _strHP = TextBundle.GetText("hud_hp");
            _strDanger = TextBundle.GetText("hud_danger");
            _strJetPack = TextBundle.GetText("hud_jet_pack");
            _strRecovery = TextBundle.GetText("hud_recovery");
            _strShipReady = TextBundle.GetText("hud_ship_ready");
        }
        public void Clear()
        {
            _hpWarningActivated = false;
            // Setting the latch to true means mana that is already full after a reset does not
            // announce again until it first drops below full.
            _manaWarningActivated = true;
            // The HP arc restarts empty and eases up to the real value during the following
            // Updates.
            _hpBarPercentage = 0;
        }
        public void ClearCounters()
        {
            // Removes both the counter objects and every object on the HUD level's main layer.
            _hudCounterList?.Clear();
            HUDLevel.MainLayer.Clear();
        }
        public void UpdateWarnings(float elasedTime)
        {
            // The warning switches on when the HP fraction is in (0, 0.25]. It switches off only
            // when it has been on for at least 1 s and HP is back above 0.25. Example: HP falls to
            // 0.2 at t = 0 and heals to 0.3 at t = 0.4; the warning stays on until the timer
            // reaches 1.
            if (!_hpWarningActivated && _currentHPPercent <= 0.25f && _currentHPPercent > 0)
            {
                _hpWarningActivated = true;
                _hpWarningTimer = 0;
                // Inside the shop the warning still activates, so the dial still pulses, but no
                // sound or warning text is started.
                if (!GameCore.IsShopMenuEnabled)
                {
                    _hpWarningSound = GameCore.PlaySound("hud_hp_warning", 100, 0, true);
                    GameCore.PlaySound("voice_warning", 100, 0);
                    MyHero.MyObject.MyLevel.AddWarningText(TextBundle.GetText("hud_warning_hull_critical"), new Color(255, 000, 000));
                }
            }
            else if (_hpWarningActivated && _hpWarningTimer >= 1 && _currentHPPercent > 0.25f)
            {
                _hpWarningActivated = false;
                _hpWarningTimer = 0;
            }
            if (_hpWarningActivated)
                _hpWarningTimer += elasedTime;
            // At zero HP the flag stays on (the off branch needs HP above 0.25), so this test also
            // stops the looping sound once the hero's HP reaches zero.
            if (!_hpWarningActivated || _currentHPPercent <= 0)
            {
                if (_hpWarningSound != null)
                {
                    _hpWarningSound.Stop();
                    _hpWarningSound = null;
                }
            }
            // Fires the mana-ready sound and text once on reaching full mana; falling below full
            // re-arms it.
            if (MyHero.ManaPercent >= 1)
            {
                if (!_manaWarningActivated)
                {
                    _manaWarningActivated = true;
                    GameCore.PlaySound("voice_mana_ready", 100, 0);
                    MyHero.MyObject.MyLevel.AddWarningText(TextBundle.GetText("hud_warning_mana_rady"), new Color(240, 000, 255));
                }
            }
            else
                _manaWarningActivated = false;
        }
        /// <summary>
        /// Looks counters up by Id with a linear search using Utils.Equals. The list is created
        /// lazily, and a freshly created list skips the search. New counters are appended, so they
        /// stack at the bottom of the column laid out in Update.
        /// </summary>
        public HUDCounter GetOrCreateCounter(string id)
        {
            HUDCounter counter = null;
            if (_hudCounterList == null)
                _hudCounterList = new List<HUDCounter>();
            else
                counter = _hudCounterList.FirstOrDefault(c => Utils.Equals(c.Id, id));
            if (counter == null)
            {
                counter = new HUDCounter(this, id);
                _hudCounterList.Add(counter);
            }
            return counter;
        }
        /// <summary>
        /// Returns the live list, or null, not a copy; changing it changes the HUD's counters.
        /// </summary>
        public List<HUDCounter> GetCounterList()
        {
            return _hudCounterList;
        }
        public void SetCounterList(List<HUDCounter> hudCounterList)
        {
            // Copies the list container so later edits to the caller's list don't affect the HUD;
            // the HUDCounter objects themselves are shared.
            if (hudCounterList != null)
                _hudCounterList = new List<HUDCounter>(hudCounterList);
            else
                _hudCounterList = null;
        }
        /// <summary>
        /// Phase for the pulsing shield icon. The reset value -π/2 makes Sin start at -1, so the
        /// pulse begins at alpha 0.4 − 0.4 = 0.
        /// </summary>
        private float _shieldChargeTimer;
        private float _currentHPPercent;
        private float _currShieldPercent;
        private List<HUDCounter> _hudCounterList;
        /// <summary>
        /// Samples the hero into the fields the draw helpers read, then updates warnings, the mini
        /// HUD, the HUD level and the counter layout.
        /// </summary>
        public void Update(float elapsedTime)
        {
            if (MyHero.IsJetPackActive)
            {
                // The jet pack has no shield here, so the shield fraction is forced to 0; that
                // also keeps GetHPColor off the shield colour.
                _currentHPPercent = MyHero.JetPackObject.HPPercent;
                _currShieldPercent = 0;
            }
            else
            {
                _currentHPPercent = MyHero.MyObject.HPPercent;
                _currShieldPercent = MyHero.ShieldPercent;
            }
            if (MyHero.IsShieldWaiting)
                _shieldChargeTimer += 10 * elapsedTime;
            else
                _shieldChargeTimer = -MathHelper.PiOver2;
            if (MyHero.IsOverheated || MyHero.IsBurning)
            {
                _heatNeedleVibrationTimer -= elapsedTime;
                if (_heatNeedleVibrationTimer <= 0)
                {
                    _heatNeedleVibrationTimer = Utils.GetRandom(0.03f, 0.05f);
                    _heatNeedleVibration = Utils.GetRandom(-0.07f, 0.07f);
                }
            }
            else
                _heatNeedleVibration = 0;
            // Capped at 1.1, so the needle can swing a little past full. The rate passed is
            // proportional to the remaining gap (20 × gap × elapsed), unlike the fixed mana rate
            // on the next line.
            float targetHeatNeedlePercent = Math.Min(1.1f, MyHero.HeatPercent);
            Utils.ChangeValueToTarget(ref _heatNeedlePercent, targetHeatNeedlePercent, Math.Abs(_heatNeedlePercent - targetHeatNeedlePercent) * 20 * elapsedTime);
            Utils.ChangeValueToTarget(ref _drawManaPercent, MyHero.ManaPercent, (10) * elapsedTime);
            float hpPercent;
            // An active shield takes over the arc, except while the jet pack is active.
            if (MyHero.Shield > 0 && !MyHero.IsJetPackActive)
                hpPercent = MyHero.ShieldPercent;
            else
                hpPercent = _currentHPPercent;
            Utils.ChangeValueToTarget(ref _hpBarPercentage, hpPercent, Math.Abs(_hpBarPercentage - hpPercent) * 5 * elapsedTime);
            // Below 0.5 the freeze overlay alpha is twice the timer (0.25 gives 0.5). Above 0.5 it
            // eases toward 1 at 2 per second. At exactly 0.5 it is 0.
            if (MyHero.NoHeatTimer < 0.5f)
                _heatFreezeAlpha = MyHero.NoHeatTimer * 2;
            else if (MyHero.NoHeatTimer > 0.5f)
                Utils.ChangeValueToTarget(ref _heatFreezeAlpha, 1, 2 * elapsedTime);
            else
                _heatFreezeAlpha = 0;
            _bombPosition = Position + new Vector2(42, 50);
            bool isBehindHero = false;
            foreach (Hero hero in GameJnG.HeroList)
            {
                GameObject obj = hero.GetControlledObject();
                // Any living controlled object whose virtual screen position lies in the 450 × 220
                // rectangle at Position + (100, 0) counts as behind the panel.
                if (obj != null && Utils.IsPointInFixedRect(obj.VirtualScreenPosition, Position + new Vector2(100, 0), 450, 220) && obj.IsAlive)
                    isBehindHero = true;
            }
            Utils.ChangeValueToTarget(ref _hideAlphaFactor, isBehindHero ? 0.3f : 1, 3 * elapsedTime);
            UpdateWarnings(elapsedTime);
            if (Options.IsMiniHUDVisible)
                MiniHUD.Update(elapsedTime);
            // The current level is saved and put back so the game level stays current after the
            // HUD level updates.
            GameLevel prevLevel = GameCore.CurrentLevel;
            HUDLevel.Update(elapsedTime);
            GameCore.CurrentLevel = prevLevel;
            if (_hudCounterList != null)
            {
                // Counters stack down from y = 210 when the big HUD is shown and from 75
                // otherwise, and shift 58 lower while the recovery gauge is visible. Each next
                // counter is 35 lower: with the big HUD and recovery shown, three counters sit at
                // 268, 303 and 338.
                float y = Options.HUDMode == HUDModeEnum.Both || Options.HUDMode == HUDModeEnum.BigOnly ? 210 : 75;
                if (IsShipRecoveryDisplayed)
                    y = y + 58;
                foreach (HUDCounter counter in _hudCounterList)
                {
                    counter.Position = new Vector2(65, y);
                    counter.Update(elapsedTime);
                    y += 35;
                }
            }
        }
        /// <summary>
        /// Draws the HUD level into the main viewport, then each counter through the sprite batch
        /// that Draw has already begun.
        /// </summary>
        private void DrawHUDCounters()
        {
            GameLevel prevLevel = GameCore.CurrentLevel;
            HUDLevel.Camera.SetViewPort(GameCore.MainViewPort);
            HUDLevel.Draw(true);
            GameCore.CurrentLevel = prevLevel;
            if (_hudCounterList != null)
            {
                foreach (HUDCounter counter in _hudCounterList)
                    counter.Draw(_spriteBatch);
            }
        }
        private void DrawDebugInfo()
        {
            var killsStr = "Kills: ";
            var bonusStr = "";
            // Walks the enum by integer value, so it relies on the kill-count members being
            // consecutive from KillCountAirEnemy to KillCountBoss.
            for (int i = (int)AchievementCountTypeEnum.KillCountAirEnemy; i <= (int)AchievementCountTypeEnum.KillCountBoss; i++)
            {
                if (i != (int)AchievementCountTypeEnum.KillCountAirEnemy)
                    killsStr += ", ";
                // Each entry is labelled with the character at index 9 of the enum member's name,
                // followed by achieved/available=percent.
                killsStr += $"{((AchievementCountTypeEnum)i).ToString()[9]}:{GameJnG.AchievementManager.LevelAchievedCountArray[i]}/{GameJnG.AchievementManager.LevelAvailableCountArray[i]}={GameJnG.AchievementManager.GetLevelCountPercent((AchievementCountTypeEnum)i)}%";
            }
            bonusStr = $"Bns: {GameJnG.AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.BonusCount]}/{GameJnG.AchievementManager.LevelAvailableCountArray[(int)AchievementCountTypeEnum.BonusCount]}={GameJnG.AchievementManager.GetLevelCountPercent(AchievementCountTypeEnum.BonusCount)}%";
            var pos = new Vector2(50, 911) + new Vector2(0, 9); 
            _fontDebug.Write(_spriteBatch, $"Score: {GameJnG.LevelScore}, {killsStr}, {bonusStr}", pos.X, pos.Y, new Color(255, 255, 0), TextAlign.Left);
            int hp = (int)(MyHero.HPPercent * 100);
            Color col;
            if (hp <= 25) col = new Color(255, 000, 000);
            else if (hp <= 50) col = new Color(255, 255, 0);
            else col = new Color(155, 155, 155);
            _fontDebug.Write(_spriteBatch, $"HP: {hp}% ({Utils.FormatFloat2((float)MyHero.MyObject.CurrentHP)} / {Utils.FormatFloat2((float)MyHero.MyObject.MaxHP)}), DmgCaus: {GameJnG.AchievementManager.DamageCaused}, DmgAbs: {GameJnG.AchievementManager.HeroDamageAbsorbed}, Shots: {GameJnG.AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.FiredShots]}", pos.X, pos.Y += 20, col, TextAlign.Left);
            if (MyHero.Shield < 0.25f) col = new Color(255, 000, 000);
            else if (MyHero.Shield < 0.75f) col = new Color(255, 150, 000);
            else col = new Color(155, 155, 255);
            _fontDebug.Write(_spriteBatch, $"Shield: {Utils.FormatDecimal1(MyHero.ShieldPercent * 100)}% ({Utils.FormatDecimal1(MyHero.Shield)} / {(int)MyHero.MaxShield}) +{Utils.FormatDecimal1(MyHero.ShieldRechargeSpeed)} / sec, delay: {MyHero.ShieldWaitDelay}", pos.X, pos.Y += 20, col, TextAlign.Left);
            // hp is reused here to hold heat as a whole percentage of MaxHeat.
            hp = (int)(MyHero.Heat / MyHero.MaxHeat * 100);
            if (MyHero.IsBurning) col = Color.Red;
            else if (MyHero.IsOverheated) col = Color.Yellow;
            else col = new Color(000, 150, 255);
            _fontDebug.Write(_spriteBatch, $"Heat: {hp}%, Cooling: {MyHero.GetCoolingSpeed()} / sec, Max: {MyHero.MaxHeat}", pos.X, pos.Y += 20, col, TextAlign.Left);
            if (MyHero.ManaPercent < 0.25f) col = new Color(255, 000, 000);
            else if (MyHero.ManaPercent < 0.75f) col = new Color(255, 200, 000);
            else col = new Color(255, 255, 000);
            _fontDebug.Write(_spriteBatch, $"Mana: {Utils.FormatDecimal1(MyHero.ManaPercent * 100)}% ({Utils.FormatDecimal1(MyHero.Mana)} / {(int)MyHero.MaxMana}) +{Utils.FormatDecimal1(MyHero.ManaRechargeSpeed)} / sec", pos.X, pos.Y += 20, col, TextAlign.Left);
        }
        /// <summary>
        /// Up to 12 bombs fit in one row. Above 12, the first row holds half the count (at most 12)
        /// and the rest go in a second row 12 pixels lower. Example: 16 bombs give 8 per row, each
        /// row starting 35 px left of _bombPosition with icons 10 px apart.
        /// </summary>
        private void DrawBombMeter()
        {
            if (MyHero.MaxBombCount <= 0)
                return;
            int maxBombCount = 0;
            if (MyHero.MaxBombCount > 12)
                maxBombCount = Math.Min(12, MyHero.MaxBombCount / 2);
            else
                maxBombCount = MyHero.MaxBombCount;
            Transformation tBomb = Transformation.CreateByPosition(_bombPosition);
            // Integer arithmetic centres the row: (count − 1) × 10 / 2, so 5 icons start 20 px
            // left.
            tBomb.Position.X -= (maxBombCount - 1) * 10 / 2;
            if (MyHero.IsBombDuplicatorEnabled)
                _fontNormal.Write(_spriteBatch, "x 2", _bombPosition.X + 5 * (maxBombCount + 1) + 3, _bombPosition.Y - (MyHero.MaxBombCount > 12 ? 2 : -1), new Vector2(0.4f), new Color(255, 220, 0), TextAlign.Left, 0, _hideAlphaFactor);
            for (int i = 0; i < MyHero.MaxBombCount; i++)
            {
                // Filled bombs use frame 0; spent slots use frame 1 at half the panel alpha.
                if (i < MyHero.CurrentBombCount)
                    _bombMeterAtlas.DrawFrame(_spriteBatch, 0, new Color(1f, 1f, 1f, _hideAlphaFactor), tBomb);
                else
                    _bombMeterAtlas.DrawFrame(_spriteBatch, 1, new Color(1f, 1f, 1f, _hideAlphaFactor * 0.5f), tBomb);
                tBomb.Position.X += 10;
                // After the last icon of the first row, the cursor jumps back and re-centres for
                // the remaining bombs.
                if (i == maxBombCount - 1)
                {
                    tBomb.Position = _bombPosition;
                    tBomb.Position.X -= (MyHero.MaxBombCount - maxBombCount - 1) * 10 / 2;
                    tBomb.Position.Y += 12;
                }
            }
        }
        /// <summary>
        /// An active shield always wins with blue. Otherwise HP below 0.25 is red, below 0.5 amber,
        /// and anything else green.
        /// </summary>
        private Color GetHPColor()
        {
            if (_currShieldPercent > 0) return new Color(050, 200, 255);
            if (_currentHPPercent < 0.25f) return new Color(255, 050, 000);
            if (_currentHPPercent < 0.50f) return new Color(255, 200, 000);
            return new Color(000, 255, 000);
        }
        private void DrawShipRecovery()
        {
            Transformation t;
            // With the big HUD the gauge sits below it at Y + 95; otherwise it sits above the
            // anchor at Y − 35.
            if (Options.HUDMode == HUDModeEnum.BigOnly || Options.HUDMode == HUDModeEnum.Both)
                t = Transformation.CreateByPosition(new Vector2(Position.X - 47, Position.Y + 95));
            else
                t = Transformation.CreateByPosition(new Vector2(Position.X - 47, Position.Y - 35));
            Color col = new Color(Color.White, _hideAlphaFactor);
            _shipRecoveryAtlas.DrawFrame(_spriteBatch, 0, col, t, BlendModeEnum.Additive);
            _shipRecoveryAtlas.GetFrameUV(1, out var uv1, out var uv2);
            var p = t.Position;
            p.X -= 59;
            p.Y -= 21;
            // Fill fraction is the recovered value over the ship's MaxHP. The right UV edge is
            // scaled by the same fraction, so frame 1 is cropped, not squeezed. Example: 300 of
            // 1200 draws the left quarter of the frame at a quarter of its width.
            float percent = (float)(MyHero.ShipRecoveryValue / MyHero.MyObject.MaxHP);
            var rect = _shipRecoveryAtlas.GetFrameRectangle(1);
            _triangleBatchTextured.Begin(BlendState.Additive, GameCore.ViewPortMatrix);
            _triangleBatchTextured.DrawRect(p, p + new Vector2(rect.Width * percent, rect.Height), col, _shipRecoveryAtlas.Texture, uv1, new Vector2(uv1.X + (uv2.X - uv1.X) * percent, uv2.Y));
            _triangleBatchTextured.End();
            // Below GetShipMaxHP the progress text is shown; at or above it the ready label
            // replaces it in brighter cyan.
            if (MyHero.ShipRecoveryValue < MyHero.GetShipMaxHP())
                _fontNoBorder.Write(_spriteBatch, $"{_strRecovery}: {(int)MyHero.ShipRecoveryValue}/{(int)MyHero.MyObject.MaxHP}", t.Position.X, t.Position.Y + 12, new Vector2(0.46f), new Color(00f, 0.5f, 1f, _hideAlphaFactor), TextAlign.Center, 0, 1f, -1f, BlendModeEnum.Additive);
            else
                _fontNoBorder.Write(_spriteBatch, _strShipReady, t.Position.X, t.Position.Y + 12, new Vector2(0.46f), new Color(00f, 1.0f, 1f, _hideAlphaFactor), TextAlign.Center, 0, 1f, -1f, BlendModeEnum.Additive);
        }
        private void DrawHPDial()
        {
            float alpha;
            var t = Transformation.CreateByPosition(Position.X - 54, Position.Y);
            // While the warning is active, alpha pulses between 0.2 and 1.0 at 10 radians per
            // second of warning time.
            if (_hpWarningActivated)
                alpha = 0.6f + (float)Utils.Sin(_hpWarningTimer * 10) * 0.4f;
            else
                alpha = 0.8f;
            // At zero HP only frame 6 is drawn, at Position rather than at the dial offset.
            if (MyHero.HPPercent <= 0)
                _circleDialAtlas.DrawFrame(_spriteBatch, 6, new Color(1f, 1f, 1f, _hideAlphaFactor), Transformation.CreateByPosition(Position));
            else
            {
                Color col = GetHPColor();
                _circleDialAtlas.DrawFrame(_spriteBatch, 3, new Color(col, alpha * _hideAlphaFactor), t, BlendModeEnum.Additive);
                int hpPercent;
                string hpStr;
                if (MyHero.IsJetPackActive)
                {
                    hpPercent = (int)MyHero.JetPackObject.CurrentHP;
                    hpStr = _strJetPack;
                }
                else
                {
                    hpPercent = (int)MyHero.MyObject.CurrentHP;
                    hpStr = _strHP;
                }
                // The value shown is current HP, not a percentage; it is clamped to at least 1, so
                // a dial drawn with HPPercent above zero never reads 0.
                if (hpPercent <= 0)
                    hpPercent = 1;
                _fontDigital.Write(_spriteBatch, $"{hpPercent}", Position.X - 48, Position.Y - 28, Vector2.One, new Color(col, 0.7f * alpha * _hideAlphaFactor), TextAlign.Center, 0, 1f, -1f, BlendModeEnum.Additive);
                // The danger label replaces the HP or jet-pack label while the warning is active,
                // two pixels higher.
                if (_hpWarningActivated)
                    _fontNoBorder.Write(_spriteBatch, _strDanger, Position.X - 48, Position.Y + 22, new Vector2(0.38f), new Color(1.0f, 0f, 0, 0.7f * alpha * _hideAlphaFactor), TextAlign.Center, 0, 1f, -1f, BlendModeEnum.Additive);
                else
                    _fontNoBorder.Write(_spriteBatch, hpStr, Position.X - 48, Position.Y + 24, new Vector2(0.38f), new Color(col, 0.7f * alpha * _hideAlphaFactor), TextAlign.Center, 0, 1f, -1f, BlendModeEnum.Additive);
            }
            // Frame 4 is drawn in every case, 14 px right of and 2 px below the dial.
            t.Position.X += 14;
            t.Position.Y += 2;
            _circleDialAtlas.DrawFrame(_spriteBatch, 4, new Color(1f, 1f, 1f, _hideAlphaFactor), t);
        }
        private void DrawHeatDial()
        {
            var t = Transformation.CreateByPosition(Position);
            t.Position.X += 45;
            t.Position.Y += 6;

            // The diode blinks only while overheated or burning; its phase resets otherwise, so
            // each blink starts from mid brightness.
            if (MyHero.IsOverheated || MyHero.IsBurning)
            {
                // Uses GameCore.ElapsedTime because this runs during Draw, which receives no
                // elapsed time.
                _overheatDiodeBlink += 10 * GameCore.ElapsedTime;
                _heatDialAtlas.DrawFrame(_spriteBatch, 1, new Color(Color.White, (0.5f + Utils.Sin(_overheatDiodeBlink) / 2) * _hideAlphaFactor), t, BlendModeEnum.Additive);
            }
            else
                _overheatDiodeBlink = 0;
            var col1 = new Color(Color.White, _hideAlphaFactor);
            // Maps 0 to −152° and 1 to +148° (a 300° sweep); the 1.1 cap reaches 178°. The
            // vibration offset is added in radians.
            t.Rotation = Utils.DegToRad(-152f + 300f * _heatNeedlePercent) + _heatNeedleVibration;
            _heatDialAtlas.DrawFrame(_spriteBatch, 0, col1, t);
            t = Transformation.CreateByPosition(Position + new Vector2(43, 0));
            if (_heatFreezeAlpha > 0)
                _heatDialAtlas.DrawFrame(_spriteBatch, 3, new Color(1f, 1f, 1f, _heatFreezeAlpha * _hideAlphaFactor), t);
            if (MyHero.IsElDiabloEnabled)
            {
                // With this mode enabled, the raw heat value is also printed in red beside the
                // dial.
                t = Transformation.CreateByPosition(Position + new Vector2(74, 25));
                _heatDialAtlas.DrawFrame(_spriteBatch, 2, col1, t);
                col1 = new Color(1f, 0, 0, _hideAlphaFactor);
                _fontDigital.Write(_spriteBatch, $"{(int)MyHero.Heat}", t.Position.X, t.Position.Y + 3, new Vector2(0.3f), col1, TextAlign.Center, 80);
            }
        }
        /// <summary>
        /// Builds a triangle fan: vertex 0 at the centre, points on the circle every 60° from a
        /// 130° start, and a last point exactly at the sweep end of 287° × _hpBarPercentage. The
        /// UVs follow the same angles, so the fan reveals a pie slice of the bar image. Example:
        /// 0.5 sweeps 143.5°, giving points at 0°, 60°, 120° and 143.5°, five vertices in all.
        /// </summary>
        private void DrawHPBar()
        {
            var p = Position - new Vector2(50, 0);
            BatchVertextTextured[] verts;
            const float shieldCircleRotate = (float)(130 * MathHelper.Pi / 180.0);
            const float lineRotate = (float)(60 * MathHelper.Pi / 180.0);
            float maxCircleRotation = _hpBarPercentage * 287 * (float)(MathHelper.Pi / 180);
            int circleBuildCount = (int)(maxCircleRotation / lineRotate);
            float rotation = 0;
            int animIndex;
            float alpha;
            // Frame 0 is the HP arc, pulsing with the warning timer (a steady 0.7 while the timer
            // is 0); frame 1 is the shield arc at full panel alpha.
            if (MyHero.Shield <= 0 || MyHero.IsJetPackActive)
            {
                animIndex = 0;
                alpha = (0.7f + (float)Utils.Sin(_hpWarningTimer * 10) * 0.3f) * _hideAlphaFactor;
            }
            else
            {
                animIndex = 1;
                alpha = _hideAlphaFactor;
            }
            Color col = new Color(Color.White, alpha);
            // The jet-pack frame takes priority; the shield ring is drawn only outside the jet
            // pack.
            if (MyHero.IsJetPackActive)
                _circleDialAtlas.DrawFrame(_spriteBatch, 5, new Color(1f, 1f, 1f, _hideAlphaFactor), Transformation.CreateByPosition(Position.X - 110, Position.Y - 50));
            else if (MyHero.IsShieldEnabled)
            {
                Color sCol;
                if (MyHero.IsShieldWaiting)
                    sCol = new Color(1f, 1f, 1f, (0.4f + 0.4f * Utils.Sin(_shieldChargeTimer)) * _hideAlphaFactor);
                else
                    sCol = new Color(1f, 1f, 1f, _hideAlphaFactor);
                _circleDialAtlas.DrawFrame(_spriteBatch, 2, sCol, Transformation.CreateByPosition(Position.X - 100, Position.Y - 50));
            }
            // Sized for the centre, circleBuildCount + 1 step points and one end point; the array
            // goes back to the allocator after drawing.
            verts = GameCore.Allocator.GetBatchVertextTextured(circleBuildCount + 3);
            _circleDialAtlas.GetFrameUV(animIndex, out var circleBarUV1, out var circleBarUV2);
            var rect = _circleDialAtlas.GetFrameRectangle(animIndex);
            float maxRadius = rect.Height / 2f;
            // Frame size in UV units; half of it scales the unit circle to the frame's edge in
            // texture space.
            var circleDialUVMax = new Vector2((float)rect.Width / _circleDialAtlas.Texture.Width, (float)rect.Height / _circleDialAtlas.Texture.Height);
            // The midpoint of the frame's UV rectangle, used as the fan centre's texture
            // coordinate.
            var circleUVCenter = new Vector2((circleBarUV1.X + (circleBarUV2.X - circleBarUV1.X) / 2f), (circleBarUV1.Y - (circleBarUV1.Y - circleBarUV2.Y) / 2f));
            verts[0] = default(BatchVertextTextured);
            verts[0].TextureCoordinate = circleUVCenter;
            verts[0].Position = p;
            verts[0].Color = col;
            int fe = 1;
            int i;
            for (i = 1; i <= circleBuildCount + 1; i++)
            {
                float x = Utils.Sin(rotation + shieldCircleRotate);
                float y = -(float)Utils.Cos(rotation + shieldCircleRotate);
                verts[i] = default(BatchVertextTextured);
                verts[i].TextureCoordinate = new Vector2(circleUVCenter.X + x * circleDialUVMax.X * 0.5f, circleUVCenter.Y + y * circleDialUVMax.Y * 0.5f);
                verts[i].Position = p + new Vector2(x * maxRadius, y * maxRadius);
                verts[i].Color = col;
                rotation += lineRotate;
                fe++;
            }
            // rotation − lineRotate is the last angle emitted; if it falls short of the sweep, one
            // more point closes the arc exactly at the sweep end.
            if (rotation - lineRotate < maxCircleRotation)
            {
                float x = Utils.Sin(maxCircleRotation + shieldCircleRotate);
                float y = -(float)Utils.Cos(maxCircleRotation + shieldCircleRotate);
                verts[i] = default(BatchVertextTextured);
                verts[i].TextureCoordinate = new Vector2(circleUVCenter.X + x * circleDialUVMax.X * 0.5f, circleUVCenter.Y + y * circleDialUVMax.Y * 0.5f);
                verts[i].Position = p + new Vector2(x * maxRadius, y * maxRadius);
                verts[i].Color = col;
                fe++;
            }
            _triangleBatchTextured.Begin(BlendState.Additive, GameCore.ViewPortMatrix);
            _triangleBatchTextured.DrawFan(verts, fe, _circleDialAtlas.Texture);
            _triangleBatchTextured.End();
            GameCore.Allocator.DeleteBatchVertextTextured(verts);
        }
        /// <summary>
        /// Ending the deferred sprite batch submits the frame-3 backing before the additive
        /// triangle fill, so the fill lands on top of it. Frame 0 then goes into the restarted
        /// batch and draws over the fill. Frame 1 is used while filling and frame 2 when full,
        /// cropped by UV like the recovery gauge.
        /// </summary>
        private void DrawManaBar()
        {
            var col = new Color(Color.White, _hideAlphaFactor);
            Transformation t = Transformation.CreateByPosition(Position + new Vector2(62, -35));
            _manaBarAtlas.DrawFrame(_spriteBatch, 3, col, t);

            _spriteBatch.End();
            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, GameCore.ViewPortMatrix);

            t = Transformation.CreateByPosition(Position + new Vector2(87, -34));

            _manaBarAtlas.GetFrameUV(_drawManaPercent < 1 ? 1 : 2, out var uv1, out var uv2);
            var rect = _manaBarAtlas.GetFrameRectangle(_drawManaPercent < 1 ? 1 : 2);
            _triangleBatchTextured.Begin(BlendState.Additive, GameCore.ViewPortMatrix);
            _triangleBatchTextured.DrawRect(t.Position, t.Position + new Vector2(rect.Width * _drawManaPercent, rect.Height), col, _manaBarAtlas.Texture, uv1, new Vector2(uv1.X + (uv2.X - uv1.X) * _drawManaPercent, uv2.Y));
            _triangleBatchTextured.End();

            _manaBarAtlas.DrawFrame(_spriteBatch, 0, col, Transformation.CreateByPosition(Position + new Vector2(62, -35)));
        }

        /// <summary>
        /// Creates a hit-marker object on the hero's level and parents it to the hero's ship object
        /// at the given rotation.
        /// </summary>
        public void AddHit(float rotation)
        {
            var o = MyHero.MyObject.MyLevel.LastMainLayer.CreateObjectByPartData(_hitMarkerData, Vector2.Zero, Vector2.One, rotation, 9999, false);
            o.ParentObject = MyHero.MyObject;
        }
        /// <summary>
        /// Draw order is mini HUD, then debug text and counters, then the big HUD with the
        /// background in its own batch before the dials, then the recovery gauge.
        /// </summary>
        public void Draw()
        {
            if (Options.IsMiniHUDVisible)
                MiniHUD.Draw();
            if (Options.ShowHeroColisoid && !MyHero.IsDestroyed)
                MiniHUD.DrawColisoid();
            _fontDebug = Editor.Editor.Font;

            // Only player 0 draws the debug text and counters, so with two players they appear
            // once.
            if (MyHero.PlayerNumber == 0)
            {
                _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, GameCore.ViewPortMatrix);
                if (Options.DebugInfoMode != 0)
                    DrawDebugInfo();
                DrawHUDCounters();
                _spriteBatch.End();
            }
            if (Options.IsBigHUDVisible)
            {
                _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, GameCore.ViewPortMatrix);
                _bgrAtlas.DrawFrame(_spriteBatch, 0, new Color(Color.White, _hideAlphaFactor), Transformation.CreateByPosition(Position));
                _spriteBatch.End();
                _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, GameCore.ViewPortMatrix);
                DrawHPDial();
                DrawHPBar();
                DrawHeatDial();
                DrawManaBar();
                DrawBombMeter();
                _spriteBatch.End();
            }
            if (IsShipRecoveryDisplayed)
            {
                _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, GameCore.ViewPortMatrix);
                DrawShipRecovery();
                _spriteBatch.End();
            }
        }
    }
}
