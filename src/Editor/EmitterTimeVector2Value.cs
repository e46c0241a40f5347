/*
 * Edits the starting Vector2 of a TimeFunctionVector2 through an X and a Y integer field, showing
 * each component as a percentage. Update writes the stored value times 100 into the fields, and an
 * edit divides the field values by 100 and writes them back, then rebuilds both the scale and the
 * velocity rows of the panel. Pressing Delete while either field is selected and nothing has focus
 * destroys the fields and removes the function from its list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.Editor
{
    public class EmitterTimeVector2Value : EmitterTimeValue
    {
        private TimeFunctionVector2 _timeFunctionValue;
        private EmitterTimeField _fieldX;
        private EmitterTimeField _fieldY;

        /// <summary>
        /// Applies the same range and defaults to both components; the bounds are in the fields'
        /// percentage units, not in stored units.
        /// </summary>
        public void SetLimits(float min, float max, float defaultMin, float defaultMax)
        {
            _fieldX.MinValue = min;
            _fieldX.MaxValue = max;
            _fieldX.DefaultValueMin = defaultMin;
            _fieldX.DefaultValueMax = defaultMax;
            _fieldY.MinValue = min;
            _fieldY.MaxValue = max;
            _fieldY.DefaultValueMin = defaultMin;
            _fieldY.DefaultValueMax = defaultMax;
        }

        public override TimeFunctionValue TimeFunctionValue
        {
            get { return _timeFunctionValue; }
        }

        public EmitterTimeVector2Value(PanelEmitterTime panel, TimeFunctionVector2 timeFunction) : base(panel)
        {
            ValueHeight = 40;

            _timeFunctionValue = timeFunction;
            _fieldX = new EmitterTimeField(_panel);
            // The range 0 to 999 in field units covers stored values from 0 to 9.99.
            _fieldX.SetLimits(0, 999, 0, 100);
            _fieldX.VariableType = VariableTypeEnum.Int;
            _fieldX.OnValueChanged += OnValueChanged;
            _fieldX.OnMousePressed += OnMousePressed;

            _fieldY = new EmitterTimeField(_panel);
            _fieldY.SetLimits(0, 999, 0, 100);
            _fieldY.VariableType = VariableTypeEnum.Int;
            _fieldY.OnValueChanged += OnValueChanged;
            _fieldY.OnMousePressed += OnMousePressed;

            _fieldX.AddSharedField(_fieldY);
            _fieldY.AddSharedField(_fieldX);
        }

        public void SetToolTip(string tooltip)
        {
            _fieldX.Tooltip = tooltip + " X";
            _fieldY.Tooltip = tooltip + " Y";
        }

        /// <summary>
        /// Converts back from percent, so a field showing 125 stores 1.25. Both components are
        /// rebuilt together even if only one field changed.
        /// </summary>
        private void OnValueChanged(TextField field, float delta)
        {
            _timeFunctionValue.StartValue = new Vector2(_fieldX.GetFloatValue() / 100, _fieldY.GetFloatValue() / 100);
            _panel.BuildScaleValues();
            // Both row lists are rebuilt whether this value belongs to scale or to velocity.
            _panel.BuildVelocityValues();
        }

        private void OnMousePressed(TextField field, GameInput.MouseButton button)
        {
            _panel.DragOffset = Editor.Cursor.Position - ScreenPosition;
            _panel.OnFunctionMousePresed(_timeFunctionValue);
        }

        public void Destroy()
        {
            _fieldX.Destroy();
            _fieldY.Destroy();
            IsDestroyed = true;
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            _fieldX.Position = Position;
            // A stored X of 0.5 is shown as 50.
            _fieldX.UpdateValue(_timeFunctionValue.StartValue.X * 100);

            _fieldY.Position = Position;
            _fieldY.Position.Y += 20;
            _fieldY.UpdateValue(_timeFunctionValue.StartValue.Y * 100);

            if (_fieldX.IsSelected || _fieldY.IsSelected)
            {
                if (Editor.KeyPressed(Keys.Delete) && Editor.FocusComponent == null)
                {
                    // Destroys the fields, then removes the function from its list, then rebuilds
                    // both row lists.
                    Destroy();
                    _timeFunctionValue.MyList.Remove(_timeFunctionValue);
                    _panel.BuildScaleValues();
                    _panel.BuildVelocityValues();
                }
            }
        }

        public override void Draw()
        {
            DrawLine();
        }
    }
}
