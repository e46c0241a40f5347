/*
 * Base class for shop panels that slide into and out of place. Show stores a delay and sets
 * Showing, and Hide sets Hiding. UpdateMove moves Position toward TargetPosition at 3000 units per
 * second and switches to Visible or Hidden on arrival. The same TargetPosition serves both
 * directions, so it has to hold the destination of whichever transition is running.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Menu
{
    public abstract class ShopMenuPanel : ShopMenuSection
    {
        public ShopMenuState State;

        protected ShopMenu _shopMenu;
        protected Vector2 TargetPosition;

		protected SpriteAtlas _atlasFrame;
		protected SpriteAtlas _atlasBackground;

        protected SpriteRenderer _spriteRenderer;

        protected int _showBounceCount;
        protected float _showDelay;


        public ShopMenuPanel(ShopMenu shopMenu)
        {
            _shopMenu = shopMenu;
        }


        public virtual void Show(float showDelay)
        {
            _showDelay = showDelay;
            State = ShopMenuState.Showing;
        }


        public virtual void Hide()
        {
            State = ShopMenuState.Hiding;
        }


        /// <summary>
        /// Subclasses call this first; PanelWithSlider does so before building its slider.
        /// </summary>
        public virtual void Init()
        {
            _spriteRenderer = GameCore.Allocator.GetSpriteRenderer(null, null);
        }


        /// <summary>
        /// While Showing, the delay counts down before any movement. For example, a delay of 0.2 at
        /// elapsedTime 0.05 waits four frames. Each arrival adds to _showBounceCount, which stops
        /// at 5. Hiding starts moving at once, with no delay.
        /// </summary>
        public virtual void UpdateMove(float elapsedTime)
        {
            if(State == ShopMenuState.Hiding)
            {
                if(Utils.ChangeValueToTarget(ref Position, TargetPosition, 3000 * elapsedTime))
                {
                    State = ShopMenuState.Hidden;
                }
            }
            else if(State == ShopMenuState.Showing)
            {
                _showDelay -= elapsedTime;
                if(_showDelay <= 0)
                {
                    if(Utils.ChangeValueToTarget(ref Position, TargetPosition, 3000 * elapsedTime))
                    {
                        if(_showBounceCount < 5)
                        {
                            _showBounceCount++;
                        }

                        State = ShopMenuState.Visible;
                    }
                }
            }
        }


        /// <summary>
        /// The precalculations are reset before Position moves.
        /// </summary>
        public virtual void Update(float elapsedTime)
        {
            ResetPrecalculations();
            UpdateMove(elapsedTime);
        }

        public virtual void Draw()
        {

        }
    }
}
