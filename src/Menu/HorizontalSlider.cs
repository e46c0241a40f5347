/*
 * A shop-menu slider that holds an integer Value from 0 to MaxValue, changed with the Left/Right
 * menu keys, by clicking the track or by dragging the handle. Update reads input, works out
 * selection, activation and dragging, places the handle sprite from Value and eases two glow
 * alphas. Draw writes the label and value text, then the track frames and the handle. GetDragPos
 * maps Value to a handle position and SetValueByPos maps a cursor X back to a value, both over a
 * 170-unit track starting 85 units left of WorldPosition.
 */
using System.Linq;
using Microsoft.Xna.Framework;

namespace SyreVel.Menu;
public class HorizontalSlider : ShopComponent
{
    public delegate void OnEventHandler(HorizontalSlider slider);
    public event OnEventHandler OnActivate;
    public event OnEventHandler OnDeactivate;
    public event OnEventHandler OnSetValue;

    /// <summary>
    /// Full hit-box size of the track; Update centres it on WorldPosition by subtracting half of
    /// each (101 and 13.5).
    /// </summary>
    public const int WIDTH = 202;
    public const int HEIGHT = 27;
    public const int RANGE_WIDTH = 170;

    public bool IsInputEnabled = true;

    public SliderLabeValueModeEnum LabelValueMode;
    public int MaxValue;
    public string Label;
    public Color LabelColor;
    public Color LabelValueColor;
    public Vector2 LabelScale;
    public bool IsDragSelected;
    public bool IsDragged;
    /// <summary>
    /// Added to Value and MaxValue only in the displayed Ratio and Percentage text, so with the
    /// default 1 a Value of 0 shows as 1.
    /// </summary>
    public int LabelValueOffset = 1;
    public Vector2 LabelOffset = new Vector2(-109, -45);
    /// <summary>
    /// Text per value for StringArray mode, indexed directly by Value; Draw writes nothing when the
    /// index falls outside the array.
    /// </summary>
    public string[] ValueStringArray;
    public int Value { get; protected set; }

    private float _currSliderLightAlpha;
    private float _currSliderBarLightAlpha;
    /// <summary>
    /// Horizontal distance from the cursor to the handle when a drag began, added back while
    /// dragging so the handle keeps its place under the cursor.
    /// </summary>
    private float _dragOffsetX;

    private SpriteAtlas _atlas;
    private ShopObject _sliderObject;
    private GameObject _sliderFlarePart;

    public HorizontalSlider(ShopMenu shopMenu) : base(shopMenu)
    {
        _atlas = _shopMenu.AtlasHorizontalSlider;        
        Label = "";
        LabelScale = ShopMenu.FONT_SCALE_BUTTON;
        LabelColor = ShopMenu.FONT_COLOR_LABEL;
        LabelValueColor = new Color(255, 255, 50);
        SelectSoundId = "menu_button_select";        

        // The handle is a separate object built from part data; its child with id flare carries
        // the glow shown while the handle is hovered or the slider is activated.
        var part = GameCore.GetPartData("shop_h_slider");
        if (part != null)
        {
            _sliderObject = new ShopObject(shopMenu, _shopMenu.LayerShop, GameObject.CreateByPartDataSimple(part));
            _sliderFlarePart = _sliderObject.MyObject.GetChildByIdDeep("flare");
        }
    }

    /// <summary>
    /// Values outside 0..MaxValue and values equal to the current one are dropped, so OnSetValue
    /// fires only on a real change and only when bCallEvents is true.
    /// </summary>
    public void SetValue(int value, bool bCallEvents)
    {
        if (value >= 0 && value <= MaxValue && value != Value)
        {
            Value = value;

            if (bCallEvents && OnSetValue != null)
            {
                OnSetValue.Invoke(this);
            }
        }
    }

    /// <summary>
    /// The cursor's distance from the track start is divided by 170, multiplied by MaxValue + 1 and
    /// truncated. With MaxValue 4, a point 85 units in gives 0.5 * 5 = 2.5, so 2; the far end gives
    /// 5, which goes to Utils.Clamp with the bounds 0 and MaxValue.
    /// </summary>
    public void SetValueByPos(float posX)
    {
        SetValue((int)Utils.Clamp((posX - (WorldPosition.X - 85)) / RANGE_WIDTH * (MaxValue + 1), 0, MaxValue), true);
    }

    /// <summary>
    /// Activate and Deactivate fire their event only when the state actually flips, so repeated
    /// calls fire nothing.
    /// </summary>
    public void Activate()
    {
        if (!IsActivated)
        {
            IsActivated = true;
            if (OnActivate != null)
            {
                OnActivate.Invoke(this);
            }
        }
    }

    public void Deactivate()
    {
        if (IsActivated)
        {
            IsActivated = false;
            if (OnDeactivate != null)
            {
                OnDeactivate.Invoke(this);
            }
        }
    }

    /// <summary>
    /// Clears activation without raising OnDeactivate and zeroes both glow alphas, so the light
    /// vanishes at once instead of fading.
    /// </summary>
    public void SetDeactivated()
    {
        IsActivated = false;
        _currSliderLightAlpha = 0;
        _currSliderBarLightAlpha = 0;
    }

    /// <summary>
    /// While activated, each Left or Right press steps Value by one; SetValue drops the step at
    /// either end.
    /// </summary>
    private void ParseInput()
    {
        if (IsActivated)
        {
            if (_shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveLeft))
            {
                SetValue(Value - 1, true);
            }
            else if (_shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveRight))
            {
                SetValue(Value + 1, true);
            }
        }
    }

    public override void Update(float elapsedTime)
    {
        base.Update(elapsedTime);

        ParseInput();

        // Computed from Value before this frame's mouse input, so both the hit box below and the
        // handle sprite placed further down use that value.
        var position = GetDragPos();

        IsDragSelected = false;

        if (IsInputEnabled && _shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse)
        {
            // A 30 by 40 box centred on the handle; pressing the left button inside it starts a
            // drag.
            if (_shopMenu.Cursor.IsInRect(position.X - 15, position.Y - 20, 30, 40))
            {
                IsDragSelected = true;
                if (GameInput.MousePressed(GameInput.MouseButton.Left))
                {
                    IsDragged = true;
                    _dragOffsetX = position.X - _shopMenu.Cursor.Position.X;
                }
            }

            if (IsDragSelected || _shopMenu.Cursor.IsInRect(WorldPosition.X - 101, WorldPosition.Y - 13.5f, WIDTH, HEIGHT))
            {
                Select();
            }
            else
            {
                Unselect();
            }
        }

        if (IsSelected || IsActivated)
        {
            // Select or CancelSelection toggles activation, which is what lets ParseInput's
            // Left/Right keys change the value.
            if (_shopMenu.KeyPressed(ShopMenuKeys.Select) || _shopMenu.KeyPressed(ShopMenuKeys.CancelSelection))
            {
                if (!IsActivated)
                {
                    Activate();
                }
                else
                {
                    Deactivate();
                }                
            }
        }

        // A click on the selected slider jumps the value to the cursor and begins a drag; while
        // the button stays down the value follows the cursor plus the stored offset.
        if (IsSelected && GameInput.MousePressed(GameInput.MouseButton.Left)
            || IsDragged && GameInput.MouseDown(GameInput.MouseButton.Left))
        {
            SetValueByPos(_shopMenu.Cursor.Position.X + _dragOffsetX);
            IsDragged = true;
        }

        // Releasing the button ends the drag and clears activation directly, raising OnDeactivate
        // even if the slider was not activated.
        if (!GameInput.MouseDown(GameInput.MouseButton.Left) && IsDragged)
        {
            IsDragged = false;
            IsActivated = false;
            if (OnDeactivate != null)
            {
                OnDeactivate.Invoke(this);
            }
        }

        if (IsDragged)
        {
            _shopMenu.CursorType = CursorTypeEnum.Selected;
        }
        else if (IsSelected)
        {
            _shopMenu.CursorType = CursorTypeEnum.Select;
        }

        // The track glow brightens while the track (not the handle) is hovered, while dragging or
        // while activated; at 750 per second a full 0 to 255 change takes about 0.34 s.
        if (IsSelected && !IsDragSelected || IsDragged || IsActivated)
        {
            Utils.ChangeValueToTarget(ref _currSliderBarLightAlpha, 255, 750 * elapsedTime);
        }
        else
        {
            Utils.ChangeValueToTarget(ref _currSliderBarLightAlpha, 0, 750 * elapsedTime);
        }

        _sliderObject.SetPosition(position);

        if (IsDragSelected || IsActivated)
        {
            Utils.ChangeValueToTarget(ref _currSliderLightAlpha, 1, 5 * elapsedTime);
        }
        else
        {
            Utils.ChangeValueToTarget(ref _currSliderLightAlpha, 0, 5 * elapsedTime);
        }

        _sliderFlarePart.Alpha = (byte)(_currSliderLightAlpha * Color.A);
        _sliderObject.MyObject.Alpha = Color.A;

        _sliderObject.Update(elapsedTime);
    }

    /// <summary>
    /// Value 0 sits 85 units left of WorldPosition.X and MaxValue 85 units right; e.g. Value 2 of 4
    /// gives -85 + 0.5 * 170 = 0, the centre. A MaxValue of 0 uses 1 as divisor, keeping the handle
    /// at the left end.
    /// </summary>
    public Vector2 GetDragPos()
    {
        float factor = (float)Value / (float)(MaxValue == 0 ? 1 : MaxValue);
        float offSetXPos = -85 + factor * RANGE_WIDTH;
        return WorldPosition + new Vector2(offSetXPos, 0);
    }

    public override void Draw()
    {        
        var posLabel = (new Vector2(WorldPosition.X, WorldPosition.Y)) + LabelOffset;
        
        string posLabelText = Label + ":";
        _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight,
            posLabelText, posLabel.X, posLabel.Y, LabelScale * Options.FontScale,
            new Color(LabelColor, Color.A / 255f));
        float offset = _shopMenu.FontDefault.MeasureFont(posLabelText).X * LabelScale.X * Options.FontScale;

        switch (LabelValueMode)
        {
            case SliderLabeValueModeEnum.Ratio:
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, string.Format("{0}/{1}", Value + LabelValueOffset, MaxValue + LabelValueOffset), posLabel.X + offset + 4,
                posLabel.Y, LabelScale * Options.FontScale,
                new Color(LabelValueColor, Color.A / 255f));
                break;
            case SliderLabeValueModeEnum.Percentage:
                // E.g. Value 4, MaxValue 9, offset 1: 5 / 9 * 100 = 55.6, truncated to 55; Value 8
                // gives 100.
                int percent = (int)((float)(Value + LabelValueOffset) / MaxValue * 100);
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, string.Format("{0}%", percent), posLabel.X + offset + 4,
                posLabel.Y, LabelScale * Options.FontScale,
                new Color(LabelValueColor, Color.A / 255f));
                break;
            case SliderLabeValueModeEnum.StringArray:
                if (ValueStringArray != null && Value >= 0 && Value < ValueStringArray.Length)
                {
                    _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, ValueStringArray[Value], posLabel.X + offset + 4,
                    posLabel.Y, LabelScale * Options.FontScale,
                    new Color(LabelValueColor, Color.A / 255f));
                }
                break;
        }

        if (IsSelected)
        {
            _shopMenu.AtlasSymbol.DrawFrame(_shopMenu.SpriteBatchLight, 3, Color, WorldTransformation);
        }        
        
        GameCore.EffectLight.SetLightMaps(true);
        GameCore.EffectLight.SetLightFactor(0, 1, 0);
        // Frame 0 is the plain track and frame 1 the lit track over it, with the glow alpha scaled
        // from 0..255 to 0..1.
        _atlas.DrawFrame(_shopMenu.SpriteBatchLight, 0, Color, WorldTransformation);
        _atlas.DrawFrame(_shopMenu.SpriteBatchLight, 1, new Color(Color, _currSliderBarLightAlpha / 255), WorldTransformation);

        _sliderObject.Draw();

        _shopMenu.SpriteBatchEnd(true);
        _shopMenu.SpriteBatchBegin(true);
    }
}
