/*
 * Shows a single shop item as a model in its own small level drawn over a dimmed shop scene. Show
 * stores the item, closes the shop gate if it was open and starts FadeIn; Update moves _alpha at
 * five units per second through FadeIn, Visible (where any input calls Hide), FadeOut and Hidden.
 * Leaving through FadeOut reopens the gate only if Show had closed it. Draw composites the shop's
 * render target first, then the dim backdrop and the item level, blending them by _alpha while
 * fading.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Menu
{
    public class ItemView
    {
        public ItemViewStateEnum State;
        public GameLevel MyLevel;
        public Layer MyLayer;
        public HeroItem MyItem;
        public GameObject MyObject;

        private ShopMenu _shopMenu;
        /// <summary>
        /// Fade progress from 0 to 1; it drives both the backdrop darkness and the overlay's
        /// opacity.
        /// </summary>
        private float _alpha;
        /// <summary>
        /// Darkest backdrop alpha, reached at full visibility; with _alpha at 0.5 the clear alpha
        /// is 90.
        /// </summary>
        private const int _maxAlpha = 180;
        /// <summary>
        /// Records whether Show closed the gate, so FadeOut reopens it only in that case.
        /// </summary>
        private bool _wasGateOpened;

        public ItemView(ShopMenu shopMenu)
        {
            _shopMenu = shopMenu;
            // A separate level holding one layer, so the item's object never mixes with the shop
            // level's objects.
            MyLevel = new GameLevel();
            MyLevel.Init();
            MyLevel.Begin();
            MyLayer = MyLevel.CreateLayer("main");
            MyLayer.LightMapFactorArray[0] = 0;
            MyLayer.LightMapFactorArray[1] = 1;
            MyLayer.LightMapFactorArray[2] = 0;
            MyLayer.LightToMapNumber = 1;
            MyLevel.MainLayer = MyLayer;
            MyLevel.AfterLoad(true, false);
        }

        public void SetState(ItemViewStateEnum state)
        {
            State = state;
            switch (State)
            {
                case ItemViewStateEnum.Hidden:
                    MyLevel.Clear();
                    MyItem = null;
                    MyObject = null;
                    break;
                case ItemViewStateEnum.FadeOut:
                    // The gate is toggled only when it is closed or closing, so one that is
                    // already reopening is left alone.
                    if (_wasGateOpened && (_shopMenu.ShopBackground.GateState == GateStateEnum.Closed || _shopMenu.ShopBackground.GateState == GateStateEnum.Closing))
                    {
                        _shopMenu.ShopBackground.ToggleGate();
                    }
                    break;
                case ItemViewStateEnum.Visible:
                    _alpha = 1;
                    if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse)
                    {
                        _shopMenu.PanelInfo.UnselectAllButtons();
                    }
                    break;
                case ItemViewStateEnum.FadeIn:
                    _alpha = 0;
                    // With no view part data no object is created, but the fade still runs over an
                    // empty level.
                    if (MyItem != null && MyItem.Data.ViewPartData != null)
                    {
                        // The object is placed at (960, 540) at unit scale.
                        MyObject = MyLayer.CreateObjectByPartData(MyItem.Data.ViewPartData, new Vector2(960f, 540f), Vector2.One, 0, 0, true);
                    }
                    break;
            }
        }

        public void Show(HeroItem item)
        {
            MyItem = item;
            MyObject = null;
            MyLevel.Clear();
            _wasGateOpened = _shopMenu.ShopBackground.GateState == GateStateEnum.Opened || _shopMenu.ShopBackground.GateState == GateStateEnum.Opening;
            if (_wasGateOpened)
            {
                _shopMenu.ShopBackground.ToggleGate();
            }
            SetState(ItemViewStateEnum.FadeIn);
            GameCore.PlaySound("menu_yesno_show", 100, 0, false);
        }

        public void Hide()
        {
            SetState(ItemViewStateEnum.FadeOut);
            GameCore.PlaySound("menu_yesno_hide", 100, 0, false);
        }

        public void Update(float elapsedTime)
        {
            // At five units per second each fade takes about 0.2 s.
            float alphaFactor = 5 * elapsedTime;
            switch (State)
            {
                case ItemViewStateEnum.FadeIn:
                    if (Utils.ChangeValueToTarget(ref _alpha, 1, alphaFactor))
                    {
                        SetState(ItemViewStateEnum.Visible);
                        // Returning here skips the input check on the frame the view becomes
                        // Visible.
                        return;
                    }
                    break;
                case ItemViewStateEnum.FadeOut:
                    if (Utils.ChangeValueToTarget(ref _alpha, 0, alphaFactor))
                    {
                        SetState(ItemViewStateEnum.Hidden);
                        return;
                    }
                    break;
            }

            if (State == ItemViewStateEnum.Visible)
            {
                if (
                    GameInput.AnySystemKeyPressed() ||
                    GameInput.AnyMouseButtonPressed() ||
                    GameInput.AnyGamepadButtonPressedAll())
                {
                    Hide();
                }
            }

            // The item level is updated only while it is on screen; Hidden skips it.
            if (State == ItemViewStateEnum.FadeIn || State == ItemViewStateEnum.FadeOut || State == ItemViewStateEnum.Visible)
            {
                MyLevel.Camera.SetViewPort(GameCore.MainViewPort);
                MyLevel.Update(elapsedTime);
            }
        }

        public void Draw()
        {
            // Draws whatever is already in the level render target before it is reused for the
            // item overlay.
            GameCore.DrawLevelRenderTarget(false, Color.White);
            GameCore.GraphicsDeviceStatic.SetRenderTarget(GameCore.LevelRenderTarget);
            GameCore.GraphicsDeviceStatic.Clear(new Color(0, 0, 0, (int)(_maxAlpha * _alpha)));
            MyLevel.Draw(false);
            // While fading, the overlay is composited at alpha 255 × _alpha and the target is
            // cleared to transparent afterwards; at full visibility it is left in the target.
            if (_alpha < 1)
            {
                GameCore.DrawLevelRenderTarget(false, Color.FromNonPremultiplied(255, 255, 255, (int)(255 * _alpha)));
                GameCore.GraphicsDeviceStatic.SetRenderTarget(GameCore.LevelRenderTarget);
                GameCore.GraphicsDeviceStatic.Clear(Color.Transparent);
            }
        }
    }
}
