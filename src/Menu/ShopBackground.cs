/*
 * Draws and animates the shop menu's backdrop: a two-part sliding gate, a small gate TV button
 * that toggles it, blinking diodes, sparks, fog, and hangar pods that fly across the screen at
 * random intervals. The ShopBackground constructor builds every effect object once.
 * ShopBackground.Update then reads mouse or key input, steps the gate state machine, refreshes
 * alpha from the menu's ShowHidePercentage and advances the animations. ShopBackground.Draw
 * renders an unlit sprite pass followed by a lit pass, painted back to front. ShopObject wraps one
 * GameObject and handles ending and restarting the menu's lit sprite batch whenever a part needs
 * its own render state.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.Menu
{
    public class ShopBackground
    {
        /// <summary>
        /// Owning menu. It supplies the layers, sprite batches, cursor, input, position and fade
        /// percentage used throughout this class.
        /// </summary>
        private ShopMenu _shopMenu;

        private SpriteAtlas _atlasBackgroundLeft;
        private SpriteAtlas _atlasBackgroundRight;
        private SpriteAtlas _atlasGate;
        private SpriteAtlas _atlasGateTV;
        /// <summary>
        /// Only OpenGate, CloseGate, ToggleGate, SetGateClosed and the Opening/Closing steps in
        /// Update change this state.
        /// </summary>
        public GateStateEnum GateState { get; private set; }
        public bool IsGateTVSelected { get; private set; }
        /// <summary>
        /// Seconds to wait before the gate halves start moving. OpenGate sets it to 1, and Update
        /// counts it down to 0.
        /// </summary>
        private float _gateDelay;
        /// <summary>
        /// How far each gate half has slid from its closed position, from 0 (closed) to 200 (open).
        /// Draw moves the upper half up by this amount and the lower half down by the same amount.
        /// </summary>
        private float _gateOpenY;
        /// <summary>
        /// Opacity of the TV highlight frame, from 0 to 1. Update moves it at 5 per second, so a
        /// full fade in or out takes 0.2 s.
        /// </summary>
        private float _gateTVHighliteFactor;
        /// <summary>
        /// Parented to the shop menu, so the gate positions set in Draw are relative to the menu
        /// and follow it as it moves.
        /// </summary>
        private Transformation _gateTransform;

        /// <summary>
        /// Countdown, in seconds, before the next pod flies. Its default of 0 lets the first pod
        /// launch on the first Hidden update.
        /// </summary>
        private float _podTimer;
        /// <summary>
        /// Side used by the last launch: 0 means pod 1 flying left, 1 means pod 2 flying right.
        /// </summary>
        private int _lastPodMode;
        /// <summary>
        /// Set to 1 after a launch repeats the previous side. This forces the next launch to
        /// alternate, so one side never flies more than twice in a row.
        /// </summary>
        private int _podModeCount;
        private HangarPodStateEnum _podState;

        private Layer _layerBack;
        private Layer _layerFront;

        private List<ShopObject> _diodeList;
        private ShopObject _objHangarPod1;
        private ShopObject _objHangarPod2;
        private GameObject _objHangarSpine;
        private ShopObject _objFogBack;
        private ShopObject _objFogFront;
        private ShopObject _objSparks;
        private ShopObject _objSparks2;

        /// <summary>
        /// Position of the gate TV relative to the menu. It is used both for drawing the TV and for
        /// the mouse hit box.
        /// </summary>
        private Vector2 _gateTVOffset;

        public ShopBackground(ShopMenu shopMenu)
        {
            _shopMenu = shopMenu;

            _layerBack = _shopMenu.GUILevel.GetLayerById("shop_bgr_back");
            _layerFront = _shopMenu.GUILevel.GetLayerById("shop_bgr_front");

            _atlasBackgroundLeft = GameCore.GetSpriteAtlas("shop_menu_bgr_l", true);
            _atlasBackgroundRight = GameCore.GetSpriteAtlas("shop_menu_bgr_r", true);
            _atlasGate = GameCore.GetSpriteAtlas("shop_gate", true);
            _atlasGateTV = GameCore.GetSpriteAtlas("shop_gate_tv", true);

            _gateTransform = new Transformation();
            // Because of this parent link, the gate moves with the menu during show/hide
            // transitions.
            _gateTransform.ParentTransformation = _shopMenu;

            _diodeList = new List<ShopObject>();

            _gateTVOffset = new Vector2(1463, 97);

            PartData partData = GameCore.GetPartData("shop_hangar_pod_1");
            _objHangarPod1 = new ShopObject(_shopMenu, _shopMenu.LayerShopBackground, GameObject.CreateByPartDataSimple(partData));
            // Both pods start just off screen, pod 1 past the right edge and pod 2 past the left.
            // UpdatePod repositions them before each flight anyway.
            _objHangarPod1.SetPosition(new Vector2(2120, Utils.GetRandom(150, 350)));

            partData = GameCore.GetPartData("shop_hangar_pod_2");
            _objHangarPod2 = new ShopObject(_shopMenu, _shopMenu.LayerShopBackground, GameObject.CreateByPartDataSimple(partData));
            _objHangarPod2.SetPosition(new Vector2(-200, Utils.GetRandom(150, 350)));

            partData = GameCore.GetPartData("shop_fog_back");
            _objFogBack = new ShopObject(_shopMenu, _shopMenu.LayerShopBackground, GameObject.CreateByPartDataSimple(partData));
            _objFogBack.SetPosition(new Vector2(730, 740));

            partData = GameCore.GetPartData("shop_fog_front");
            _objFogFront = new ShopObject(_shopMenu, _shopMenu.LayerShopBackground, GameObject.CreateByPartDataSimple(partData));
            _objFogFront.SetPosition(new Vector2(730, 760));

            partData = GameCore.GetPartData("shop_sparks");
            _objSparks = new ShopObject(_shopMenu, _shopMenu.LayerShopBackground, GameObject.CreateByPartDataSimple(partData));
            _objSparks.SetPosition(new Vector2(1062, 105));

            partData = GameCore.GetPartData("shop_sparks_2");
            _objSparks2 = new ShopObject(_shopMenu, _shopMenu.LayerShopBackground, GameObject.CreateByPartDataSimple(partData));
            _objSparks2.SetPosition(new Vector2(480, 375));

            partData = GameCore.GetPartData("shop_diode_3");
            // Diodes stay in this list so that Update, UpdateAlpha and Draw can handle them
            // together.
            ShopObject shopObject = new ShopObject(_shopMenu, _shopMenu.LayerShopBackground, GameObject.CreateByPartDataSimple(partData));
            shopObject.MyObject.SetPosition(770, 110);
            _diodeList.Add(shopObject);

            partData = GameCore.GetPartData("shop_diode_1");
            shopObject = new ShopObject(_shopMenu, _shopMenu.LayerShopBackground, GameObject.CreateByPartDataSimple(partData));
            shopObject.MyObject.SetPosition(838, 110);
            _diodeList.Add(shopObject);

            partData = GameCore.GetPartData("shop_diode_2");
            shopObject = new ShopObject(_shopMenu, _shopMenu.LayerShopBackground, GameObject.CreateByPartDataSimple(partData));
            shopObject.MyObject.SetPosition(644, 376);
            _diodeList.Add(shopObject);

            // Reuses the shop_diode_2 part data for a second, smaller diode, scaled to 0.8 and
            // rotated 45 degrees.
            shopObject = new ShopObject(_shopMenu, _shopMenu.LayerShopBackground, GameObject.CreateByPartDataSimple(partData));
            shopObject.MyObject.SetPosition(1565, 475);
            shopObject.MyObject.SetScale(0.8f);
            shopObject.MyObject.SetRotation(Utils.DegToRad(45));
            _diodeList.Add(shopObject);

            partData = GameCore.GetPartData("shop_diode_lock_on");
            shopObject = new ShopObject(_shopMenu, _shopMenu.LayerShopBackground, GameObject.CreateByPartDataSimple(partData));
            // Sits at nearly the same spot as _gateTVOffset (1463, 97), so it overlays the gate
            // TV.
            shopObject.MyObject.SetPosition(1463, 94);
            _diodeList.Add(shopObject);

            partData = GameCore.GetPartData("shop_random_spine");
            // Created directly on the front layer rather than as a ShopObject. It is therefore
            // drawn by _layerFront.Draw and faded by the front-layer loop in UpdateAlpha.
            _objHangarSpine = _layerFront.CreateObjectByPartData("shop_random_spine", new Vector2(960, 540), Vector2.One, 0f);
        }

        public void Show()
        {
            _gateTVHighliteFactor = 0;
            // The state is forced to Closed first, so OpenGate treats this as a fresh open: the
            // gate starts shut and waits the full one-second delay.
            SetGateClosed();
            OpenGate();
        }

        public void OpenGate()
        {
            // The delay and offset reset only on a fresh open. A call while the gate is already
            // opening or open does not restart the animation.
            if (GateState != GateStateEnum.Opening && GateState != GateStateEnum.Opened)
            {
                _gateDelay = 1;
                _gateOpenY = 0;
            }
            GateState = GateStateEnum.Opening;
        }

        public void CloseGate()
        {
            if (GateState != GateStateEnum.Closing && GateState != GateStateEnum.Closed)
                GateState = GateStateEnum.Closing;
        }

        /// <summary>
        /// Reverses the gate's direction. Unlike OpenGate, this leaves _gateDelay and _gateOpenY as
        /// they are, so the motion continues from the current offset.
        /// </summary>
        public void ToggleGate()
        {
            if (GateState != GateStateEnum.Closing && GateState != GateStateEnum.Closed)
            {
                GateState = GateStateEnum.Closing;
            }
            else if (GateState != GateStateEnum.Opened)
            {
                GateState = GateStateEnum.Opening;
            }
        }

        /// <summary>
        /// Sets only the state, not _gateOpenY. Callers such as Show follow it with OpenGate, which
        /// resets the offset.
        /// </summary>
        public void SetGateClosed()
        {
            GateState = GateStateEnum.Closed;
        }

        /// <summary>
        /// Pod state machine. While Hidden, the delay counts down and then one pod launches. While
        /// a pod is flying, only that pod is updated, until it passes the far edge.
        /// </summary>
        private void UpdatePod(float elapsedTime)
        {
            switch (_podState)
            {
                case HangarPodStateEnum.Hidden:
                    if (Utils.ChangeValueToTarget(ref _podTimer, 0, elapsedTime))
                    {
                        int mode;
                        // The previous side is repeated only when the last launch did not already
                        // repeat and the random roll comes up 0. Otherwise the side alternates and
                        // the repeat counter clears.
                        if (_podModeCount == 0 && Utils.GetRandom(3) == 0)
                        {
                            mode = _lastPodMode;
                            _podModeCount += 1;
                        }
                        else
                        {
                            mode = _lastPodMode == 0 ? 1 : 0;
                            _lastPodMode = mode;
                            _podModeCount = 0;
                        }
                        switch (mode)
                        {
                            case 0:
                                _podState = HangarPodStateEnum.FlyLeft1;
                                _objHangarPod1.SetPosition(new Vector2(2120, Utils.GetRandom(100, 380)));
                                _objHangarPod1.MyObject.SetVelocity(-300, 0);
                                // Re-applying the current part state restarts the pod's part
                                // animation at each launch.
                                _objHangarPod1.MyObject.ApplyPartState(_objHangarPod1.MyObject.CurrentState);
                                break;
                            case 1:
                                _podState = HangarPodStateEnum.FlyRight2;
                                _objHangarPod2.SetPosition(new Vector2(-200, Utils.GetRandom(100, 380)));
                                _objHangarPod2.MyObject.SetVelocity(300, 0);
                                _objHangarPod2.MyObject.ApplyPartState(_objHangarPod2.MyObject.CurrentState);
                                break;
                        }
                    }
                    break;

                case HangarPodStateEnum.FlyLeft1:
                    // Pod 1 starts at x = 2120 and moves at 300 units per second leftward. It
                    // needs about 7.4 s to pass -100 and hide.
                    if (_objHangarPod1.MyObject.WorldPosition.X <= -100)
                    {
                        _podState = HangarPodStateEnum.Hidden;
                        SetPodStartDelay();
                    }
                    _objHangarPod1.Update(elapsedTime);
                    break;

                case HangarPodStateEnum.FlyRight2:
                    // Pod 2 starts at x = -200 and moves right at 300 units per second. It reaches
                    // 2120 after about 7.7 s.
                    if (_objHangarPod2.MyObject.WorldPosition.X >= 2120)
                    {
                        _podState = HangarPodStateEnum.Hidden;
                        SetPodStartDelay();
                    }
                    _objHangarPod2.Update(elapsedTime);
                    break;
            }
        }

        /// <summary>
        /// Chooses the pause before the next pod. When GetRandom(4) returns 0, the pause comes from
        /// the 0.5–1.5 range; otherwise from GetRandom(1, 2).
        /// </summary>
        public void SetPodStartDelay()
        {
            if (Utils.GetRandom(4) == 0)
                _podTimer = Utils.GetRandom(0.5f, 1.5f);
            else
                _podTimer = Utils.GetRandom(1, 2);
        }

        /// <summary>
        /// Recomputed every frame so the background fades with the menu's show/hide transition. For
        /// example, a part-state alpha of 200 at ShowHidePercentage 0.5 gives 100.
        /// </summary>
        public void UpdateAlpha()
        {
            _objSparks2.MyObject.Alpha = (byte)(_objSparks2.MyObject.CurrentState.Color.A * _shopMenu.ShowHidePercentage);
            _objFogBack.MyObject.Alpha = (byte)(_objFogBack.MyObject.CurrentState.Color.A * _shopMenu.ShowHidePercentage);
            _objFogFront.MyObject.Alpha = (byte)(_objFogBack.MyObject.CurrentState.Color.A * _shopMenu.ShowHidePercentage);
            _objSparks.MyObject.Alpha = (byte)(_objSparks.MyObject.CurrentState.Color.A * _shopMenu.ShowHidePercentage);

            // Diodes, pods and front-layer objects use full opacity scaled by the fade. For
            // example, 0.5 gives 127 after the byte cast.
            byte alpha = (byte)(255 * _shopMenu.ShowHidePercentage);
            foreach (ShopObject shopObject in _diodeList)
            {
                shopObject.MyObject.Alpha = alpha;
            }
            _objHangarPod1.MyObject.Alpha = alpha;
            _objHangarPod2.MyObject.Alpha = alpha;

            foreach (GameObject go in _layerFront.GameObjectList)
            {
                go.Alpha = alpha;
            }
        }

        public void ParseInput()
        {
            if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse)
            {
                // Mouse hit box is a 60×60 square centered on the gate TV. With the menu at (0,
                // 0), it spans x 1433–1493 and y 67–127.
                if (_shopMenu.Cursor.IsInRect(_shopMenu.Position.X + _gateTVOffset.X - 30,
                    _shopMenu.Position.Y + _gateTVOffset.Y - 30, 60, 60))
                    SelectGateTV();
                else
                    IsGateTVSelected = false;
            }

            // A selected gate TV owns navigation. Select toggles the gate, and direction keys hand
            // focus to neighbouring controls.
            if (IsGateTVSelected)
            {
                _shopMenu.SetHintText("hint_toggle_gate");
                if (_shopMenu.ShopInput.KeyPressed(ShopMenuKeys.Select))
                {
                    ToggleGate();
                }
                if (_shopMenu.KeyPressed(ShopMenuKeys.MoveDown, false))
                {
                    _shopMenu.SelectTestRangeButton();
                }
                else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveUp, false) ||
                    _shopMenu.KeyPressed(ShopMenuKeys.MoveLeft, false))
                {
                    // Up and Left both move the selection to the top-row button with index 4.
                    _shopMenu.SelectTopButton(4);
                }
                else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveRight, false))
                {
                    CancelSelection();
                    // Where Right leads depends on the screen: the shop panel on the Shop screen,
                    // or the first ship-parameter slider on HeroProfile.
                    if (_shopMenu.CurrentScreen == ShopScreenEnum.Shop)
                        _shopMenu.ChangeFocus(_shopMenu.PanelShop);
                    else if (_shopMenu.CurrentScreen == ShopScreenEnum.HeroProfile)
                    {
                        CancelSelection();
                        _shopMenu.PanelShipParams.SelectSlider(0);
                    }
                }
            }
        }

        public void CancelSelection()
        {
            IsGateTVSelected = false;
        }

        public void SelectGateTV()
        {
            // The select sound plays only when the selection changes, not on every frame the
            // cursor stays over the TV.
            if (!IsGateTVSelected)
            {
                GameCore.PlaySound("menu_button_select", 100, 0, false);
                IsGateTVSelected = true;
            }
        }

        public void Update(float elapsedTime)
        {
            // Input is skipped while a popup menu is open, so clicks and keys aimed at the popup
            // do not toggle the gate.
            if (!_shopMenu.IsAnyPopupMenuVisible)
                ParseInput();

            switch (GateState)
            {
                case GateStateEnum.Opening:
                    // The halves move only after the delay reaches 0. Opening covers 200 units at
                    // 300 per second (about 0.67 s) and then switches to Opened.
                    if (Utils.ChangeValueToTarget(ref _gateDelay, 0, elapsedTime))
                    {
                        if (Utils.ChangeValueToTarget(ref _gateOpenY, 200, 300 * elapsedTime))
                            GateState = GateStateEnum.Opened;
                    }
                    break;
                case GateStateEnum.Closing:
                    // Closing skips the delay and moves faster, at 700 per second, so 200 units
                    // take about 0.29 s.
                    if (Utils.ChangeValueToTarget(ref _gateOpenY, 0, 700 * elapsedTime))
                        GateState = GateStateEnum.Closed;
                    break;
            }

            UpdateAlpha();

            if (IsGateTVSelected)
                Utils.ChangeValueToTarget(ref _gateTVHighliteFactor, 1, 5 * elapsedTime);
            else
                Utils.ChangeValueToTarget(ref _gateTVHighliteFactor, 0, 5 * elapsedTime);

            foreach (ShopObject shopObject in _diodeList)
            {
                shopObject.Update(elapsedTime);
            }
            UpdatePod(elapsedTime);
            _objFogBack.Update(elapsedTime);
            _objFogFront.Update(elapsedTime);
            _objSparks.Update(elapsedTime);
            _objSparks2.Update(elapsedTime);
        }

        public void Draw()
        {
            // First pass uses the unlit batch. The fade is applied by darkening the RGB channels
            // toward black, while alpha stays at 255.
            _shopMenu.SpriteBatchBegin(false);
            int spriteAlpha = (int)(255 * _shopMenu.ShowHidePercentage);
            Color color = new Color(spriteAlpha, spriteAlpha, spriteAlpha, 255);
            // Once the gate is fully open, it is not drawn at all.
            if (GateState != GateStateEnum.Opened)
            {
                // Frame 0 is the upper half at y = 300 − _gateOpenY. The same transform is then
                // shifted down by twice that amount to place frame 1, the lower half, at 300 +
                // _gateOpenY. Fully open, the halves sit at 100 and 500.
                _gateTransform.Position = new Vector2(1345, 300 - _gateOpenY);
                _atlasGate.DrawFrame(_shopMenu.SpriteBatchNoLight, 0, color, _gateTransform, BlendModeEnum.Normal);
                _gateTransform.Position.Y += 2 * _gateOpenY;
                _atlasGate.DrawFrame(_shopMenu.SpriteBatchNoLight, 1, color, _gateTransform, BlendModeEnum.Normal);
            }

            _shopMenu.DrawSummaryStats();
            
            // The background frames are drawn after the gate and summary stats, so they are
            // painted over them.
            _atlasBackgroundLeft.DrawFrame(_shopMenu.SpriteBatchNoLight, 0, color, _shopMenu, BlendModeEnum.Normal);
            _atlasBackgroundRight.DrawFrame(_shopMenu.SpriteBatchNoLight, 0, color, _shopMenu, BlendModeEnum.Normal);

            Transformation tr = Transformation.CreateByPosition(_shopMenu.Position + _gateTVOffset);
            // Frame 1 shows while the gate is closed or closing, and frame 0 otherwise. Frame 2 is
            // the highlight, blended in at _gateTVHighliteFactor.
            int frame = (GateState == GateStateEnum.Closed || GateState == GateStateEnum.Closing) ? 1 : 0;
            _atlasGateTV.DrawFrame(_shopMenu.SpriteBatchNoLight, frame, color, tr, BlendModeEnum.Normal);
            if (_gateTVHighliteFactor > 0)
                _atlasGateTV.DrawFrame(_shopMenu.SpriteBatchNoLight, 2, new Color(color, _gateTVHighliteFactor), tr, BlendModeEnum.Normal);
            
            _shopMenu.SpriteBatchEnd(false);
            // Second pass uses the lit batch. Draw order sets depth: diodes and sparks, back
            // layer, the flying pod, back fog, the menu's big ship, front layer, then front fog on
            // top.
            _shopMenu.SpriteBatchBegin();

            foreach (ShopObject shopObject in _diodeList)
            {
                shopObject.Draw();
            }
            _objSparks.Draw();
            _objSparks2.Draw();

            _layerBack.Draw();

            // Only the pod that is currently flying is drawn, so a hidden pod never appears even
            // if it is left on screen.
            switch (_podState)
            {
                case HangarPodStateEnum.FlyLeft1:
                    _objHangarPod1.Draw();
                    break;
                case HangarPodStateEnum.FlyRight2:
                    _objHangarPod2.Draw();
                    break;
            }

            _objFogBack.Draw();
            _shopMenu.BigShip.Draw();

            _layerFront.Draw();

            _objFogFront.Draw();

            _shopMenu.SpriteBatchEnd();
        }
    }

    /// <summary>
    /// Binds a GameObject to a menu layer and activates it. Draw reproduces the object's drawing
    /// steps on the shop menu's lit sprite batch.
    /// </summary>
    public class ShopObject
    {
        public GameObject MyObject;
        private ShopMenu _shopMenu;
        /// <summary>
        /// Light factor saved by the most recent DrawRestore. The sprite path writes it back after
        /// drawing with the object's own factor.
        /// </summary>
        private float _oldFactor;

        public ShopObject(ShopMenu shopMenu, Layer layer, GameObject go)
        {
            _shopMenu = shopMenu;
            MyObject = go;
            MyObject.SetLayer(layer);
            MyObject.Activate();
        }

        public void Update(float elapsedTime)
        {
            MyObject.Update(elapsedTime);
        }

        public void SetPosition(Vector2 pos)
        {
            MyObject.SetPosition(pos);
        }

        /// <summary>
        /// Saves the current light factor and applies this object's factor and light maps. It then
        /// reopens the menu's lit batch, which the polygon, spine and sprite paths have ended.
        /// </summary>
        private void DrawRestore()
        {
            _oldFactor = GameCore.EffectLight.LightFactor;
            GameCore.EffectLight.SetLightFactor(MyObject.MyLayer, MyObject.PartData.LightFactor);
            GameCore.EffectLight.SetLightMaps(true);
            _shopMenu.SpriteBatchBegin(true);
        }

        public void Draw()
        {
            // Disabled or invisible objects draw nothing, including their particles and children.
            if (!MyObject.IsEnabled || !MyObject.IsVisible)
                return;

            // Drawing particles can change the light factor, so the object's own factor is applied
            // again before drawing its body.
            if (MyObject.ParticleListBack != null)
            {
                Particle.DrawParticleList(MyObject.MyLayer, MyObject.ParticleListBack);
                if (MyObject.PartData != null)
                    GameCore.EffectLight.SetLightFactor(MyObject.MyLayer, MyObject.PartData.LightFactor);
            }

            if (MyObject.ChildObjectListBack != null)
            {
                foreach (GameObject go in MyObject.ChildObjectListBack)
                {
                    go.Draw(_shopMenu.SpriteBatchLight);
                }
            }

            if (MyObject.PolygonRenderer != null)
            {
                // Polygon renderers draw through the textured triangle batch. The lit sprite batch
                // is therefore ended, and the triangle batch is restarted with this part's blend
                // mode, sampler and light factor.
                _shopMenu.SpriteBatchLight.End();
                GameCore.TriangleBatchTextured.End();
                GameCore.TriangleBatchTextured.Begin(DataUtils.BlendMode2State(MyObject.PartData.BlendMode), GameCore.LevelMatrix,
                    MyObject.PolygonRenderer.Data.SamplerState, MyObject.PartData.LightFactor);
                GameCore.EffectLightBasic.SetHitFactor(MyObject.HitEffectTimer * Options.HitEffectFactor);
                MyObject.PolygonRenderer.SetColor(MyObject.Color.R, MyObject.Color.G, MyObject.Color.B, MyObject.Color.A);
                MyObject.PolygonRenderer.Draw(GameCore.TriangleBatchTextured);
                GameCore.TriangleBatchTextured.End();
                DrawRestore();
            }

            if (MyObject.SpineRenderer != null)
            {
                // Spine renderers draw on their own, so the lit sprite batch is ended first and
                // then reopened by DrawRestore.
                _shopMenu.SpriteBatchLight.End();
                MyObject.SpineRenderer.SetColor(MyObject.Color.R, MyObject.Color.G, MyObject.Color.B, MyObject.Color.A);
                MyObject.SpineRenderer.Draw(MyObject.WorldMatrix, MyObject.PartData.LightFactor);
                DrawRestore();
            }

            // Only parts with LightOrShadow equal to 0 take this sprite path.
            if (MyObject.PartData != null && MyObject.PartData.LightOrShadow == 0 && MyObject.SpriteRenderer != null)
            {
                MyObject.SpriteRenderer.Color = MyObject.Color;
                // The batch is restarted when the hit timer differs from the effect's hit factor.
                // It is also restarted when the light or shadow factor differs, provided the
                // resolved blend mode is not additive. Otherwise the sprite draws into the open
                // batch.
                if (MyObject.HitEffectTimer != GameCore.EffectLight.HitFactor ||
                    (MyObject.PartData.LightFactor != GameCore.EffectLight.LightFactor ||
                    GameCore.EffectLight.ShadowFactor != MyObject.MyLayer.ShadowMapFactor * GameCore.EffectLight.LightFactor) &&
                    MyObject.SpriteRenderer.Atlas.GetCurentBlendMode(GameCore.SpriteBatch, MyObject.PartData.BlendMode) != BlendModeEnum.Additive)
                {
                    _shopMenu.SpriteBatchLight.End();
                    DrawRestore();
                    MyObject.SpriteRenderer.Draw(MyObject.WorldTransformation, _shopMenu.SpriteBatchLight, MyObject.PartData.BlendMode);
                    _shopMenu.SpriteBatchLight.End();
                    // Restores the light factor saved before this object and reopens the lit batch
                    // with the layer's render effect. Later draws then see the same state they
                    // would have seen without this object.
                    GameCore.EffectLight.SetLightFactor(MyObject.MyLayer, _oldFactor);
                    _shopMenu.SpriteBatchLight.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null,
                        GameCore.RasterizerState, GameCore.GetRenderEffect(MyObject.MyLayer), GameCore.ViewPortMatrix);
                }
                else
                    MyObject.SpriteRenderer.Draw(MyObject.WorldTransformation, _shopMenu.SpriteBatchLight, MyObject.PartData.BlendMode);
            }

            // Front children are drawn last, so they appear over the object's own body.
            if (MyObject.ChildObjectListFront != null)
            {
                foreach (GameObject go in MyObject.ChildObjectListFront)
                {
                    go.Draw(_shopMenu.SpriteBatchLight);
                }
            }
        }
    }
}
