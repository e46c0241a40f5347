/*
 * Adds a slider to a shop panel and animates its glow. Init builds the slider from the shop_slider
 * part data, parents it to the panel and finds its flare and light children. The cursor and drag
 * flags are read by UpdateSliderLight, which fades three alphas toward active or idle levels.
 */
using Microsoft.Xna.Framework;


namespace SyreVel.Menu
{
    public abstract class PanelWithSlider : ShopMenuPanel
    {

        protected ShopObject _sliderObject;
        protected GameObject _sliderFlarePart;
        protected GameObject _sliderLightPart;
		protected float _currSliderLightAlpha;
		protected float _currSliderFlareAlpha;
		protected float _currSliderBarLightAlpha;

        protected bool _isSliderUnderCursor;
        protected bool _isSliderBarUnderCursor;
        protected bool _isSliderDragged; // dragged by mouse
        protected float _currsorSliderOffset; // offset between slider position and cursor x position


        public PanelWithSlider(ShopMenu shopMenu) : base(shopMenu)
        {
            
        }


        /// <summary>
        /// When the part data is absent, _sliderObject and both parts stay null, so
        /// UpdateSliderLight must not be called.
        /// </summary>
        public override void Init()
        {
            base.Init();

            PartData slider_part_data = GameCore.GetPartData("shop_slider", true);
            if (slider_part_data != null)
            {
                _sliderObject = new ShopObject(_shopMenu, _shopMenu.LayerShop, GameObject.CreateByPartDataSimple(slider_part_data));
                _sliderObject.MyObject.ParentTransformation = this;
                _sliderFlarePart = _sliderObject.MyObject.GetChildByIdDeep("flare");
                _sliderLightPart = _sliderObject.MyObject.GetChildByIdDeep("light");
            }
        }


        /// <summary>
        /// Each show starts with the flare off and the light at its idle level of 150.
        /// </summary>
        public override void Show(float showDelay)
        {
            base.Show(showDelay);
            _currSliderFlareAlpha = 0;
            _currSliderLightAlpha = 150;
        }


        /// <summary>
        /// The alphas use a 0 to 255 scale and are cast to byte. While active (hovered, dragged or
        /// forced), the flare rises at 1000 per second and the light at 750 per second, both toward
        /// 255. While idle, the flare falls at 900 per second to 0, and the light returns to 150.
        /// </summary>
        protected void UpdateSliderLight(float elapsedTime, bool bForceLight)
        {
            if (_isSliderUnderCursor || _isSliderDragged || bForceLight)
            {
                Utils.ChangeValueToTarget(ref _currSliderFlareAlpha, 255, 1000 * elapsedTime);


                Utils.ChangeValueToTarget(ref _currSliderLightAlpha, 255, 750 * elapsedTime);
            }
            else
            {
                Utils.ChangeValueToTarget(ref _currSliderFlareAlpha, 0, 900 * elapsedTime);
                Utils.ChangeValueToTarget(ref _currSliderLightAlpha, 150, 750 * elapsedTime);
            }

            _sliderFlarePart.Alpha = (byte)(_currSliderFlareAlpha);
            _sliderLightPart.Alpha = (byte)(_currSliderLightAlpha);


            // The bar glows only when the bar is hovered and the knob is not, or while dragging or
            // forced. This keeps the bar and knob from glowing for the same hover.
            if ((_isSliderBarUnderCursor && !_isSliderUnderCursor) || _isSliderDragged || bForceLight)
            {
                Utils.ChangeValueToTarget(ref _currSliderBarLightAlpha, 255, 750 * elapsedTime);
            }
            else
            {
                Utils.ChangeValueToTarget(ref _currSliderBarLightAlpha, 0, 750 * elapsedTime);
            }
        }
    }
}
