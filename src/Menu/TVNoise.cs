/*
 * Draws a fading, randomly mirrored noise overlay with a band that scrolls over it, placed by the
 * inherited transformation. Show and Hide only set a target alpha; Update eases the alpha toward
 * it, flips the image and moves the band, and Draw renders both. Init must run before Draw, since
 * it loads the atlas for Type.
 */
using System;
using Microsoft.Xna.Framework;

namespace SyreVel.Menu;
public class TVNoise : Transformation
{
    public bool IsAutoHiding;
    public float FadeSpeed = 750f;
    public FloatRange StripOffsetYRange;
    public TVNoiseTypeEnum Type;

    public bool IsShowing
    {
        get
        {
            // True from Show until Hide, even while the alpha is still 0.
            return _alpha >= 0 && _targetAlpha > 0;
        }
    }

    public bool IsVisible
    {
        get
        {
            return _alpha > 0 && _alpha == _targetAlpha;
        }
    }

    public bool IsHiding
    {
        get
        {
            return _alpha > 0 && _targetAlpha <= 0;
        }
    }

    public bool IsHidden
    {
        get
        {
            return _alpha <= 0;
        }
    }

    private ShopMenu _shopMenu;
    private SpriteAtlas _atlas;
    private float _alpha;
    private float _flipTimer;
    private float _stripTimer;
    private float _stripOffsetY;
    private float _targetAlpha;
    private float _stripSpeed;
    private float _stripStartDelay;
    private int _stripFrame;

    public TVNoise(ShopMenu shopMenu, TVNoiseTypeEnum type = TVNoiseTypeEnum.Normal)
    {
        _shopMenu = shopMenu;
        _alpha = 0;
        _stripFrame = 1;
        _stripSpeed = 75;
        _targetAlpha = 0;
        Type = type;
        // The band travels from 108 down to -105 relative to the overlay's position.
        StripOffsetYRange = new FloatRange(108, -105);
        _stripOffsetY = StripOffsetYRange.From;
    }

    public void Init()
    {
        switch (Type)
        {
            case TVNoiseTypeEnum.Normal:
                _atlas = GameCore.GetSpriteAtlas("shop_tv_noise");
                break;
            case TVNoiseTypeEnum.PlayerFace:
                _atlas = GameCore.GetSpriteAtlas("shop_tv_noise_player_face");
                break;
        }
    }

    public void Show()
    {
        _targetAlpha = 255;
    }

    public void Hide()
    {
        _targetAlpha = 0;
    }

    /// <summary>
    /// After the start delay the band frame cycles 1, 2, 3 every 0.075 s and the band moves toward
    /// To at _stripSpeed per second; at 75 it covers the 213 units in about 2.8 s. On arrival it
    /// restarts at From with a new speed and delay.
    /// </summary>
    private void UpdateNoiseStrip(float elapsedTime)
    {
        _stripStartDelay -= elapsedTime;
        if (_stripStartDelay <= 0)
        {
            _stripTimer -= elapsedTime;
            if (_stripTimer <= 0)
            {
                _stripTimer = 0.075f;
                _stripFrame += 1;
                if (_stripFrame > 3)
                {
                    _stripFrame = 1;
                }
            }

            if (Utils.ChangeValueToTarget(ref _stripOffsetY, StripOffsetYRange.To, _stripSpeed * elapsedTime))
            {
                _stripOffsetY = StripOffsetYRange.From;
                _stripSpeed = Utils.GetRandom(50, 90);
                _stripStartDelay = Utils.GetRandom(1, 3);
            }
        }
    }

    public void Update(float elapsedTime)
    {
        ResetPrecalculations();

        // At the default 750 per second a full 255 fade takes about 0.34 s; with IsAutoHiding,
        // reaching a shown target starts the fade-out at once.
        if (Utils.ChangeValueToTarget(ref _alpha, _targetAlpha, elapsedTime * FadeSpeed))
        {
            if (IsAutoHiding)
            {
                if (_targetAlpha > 0)
                {
                    Hide();
                }
            }
        }

        if (!IsHidden)
        {
            _flipTimer -= elapsedTime;
            // Every 0.08 s the image is mirrored on X, Y or both, picked by Utils.GetRandom(2).
            if (_flipTimer < 0)
            {
                _flipTimer = 0.08f;
                switch (Utils.GetRandom(2))
                {
                    case 0:
                        Scale.X *= -1;
                        break;
                    case 1:
                        Scale.Y *= -1;
                        break;
                    default:
                        Scale.X *= -1;
                        Scale.Y *= -1;
                        break;
                }
            }
        }

        UpdateNoiseStrip(elapsedTime);
    }

    public void Draw()
    {
        if (!IsHidden)
        {
            _atlas.DrawFrame(_shopMenu.SpriteBatchLight, 0, new Color(255, 255, 255, (int)(_alpha * (ParentTransformation != null ? ParentTransformation.Alpha / 255f : 1))), WorldTransformation, BlendModeEnum.Default);
        }

        // Drawn whenever the band's delay has run out, even while the overlay is hidden,
        // additively and stretched 2.9 times wide.
        if (_stripStartDelay <= 0)
        {
            var t = CreateByPosition(WorldPosition);
            t.Position.Y += _stripOffsetY;
            t.Scale.X = 2.9f;
            _atlas.DrawFrame(_shopMenu.SpriteBatchLight, _stripFrame, new Color(150, 150, 140, (ParentTransformation != null ? ParentTransformation.Alpha : 255)), t, BlendModeEnum.Additive);
        }
    }
}
