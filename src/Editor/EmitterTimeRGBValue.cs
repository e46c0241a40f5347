/*
 * Edits the starting red, green and blue of a TimeFunctionColor through three integer fields
 * stacked 20 pixels apart. An edit in any field writes all three channels back to the function and
 * asks the panel to rebuild its RGB rows. Each Update pushes the function's current channels back
 * into the fields, so between frames the function, not the fields, holds the values. Pressing
 * Delete while any field is selected, with no focused component, destroys the fields, removes the
 * function from its list and rebuilds the rows.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SyreVel.Editor
{
    public class EmitterTimeRGBValue : EmitterTimeValue
    {
        private TimeFunctionColor _timeFunctionValue;
        private EmitterTimeField _fieldR;
        private EmitterTimeField _fieldG;
        private EmitterTimeField _fieldB;

        public override TimeFunctionValue TimeFunctionValue
        {
            get { return _timeFunctionValue; }
        }

        public EmitterTimeRGBValue(PanelEmitterTime panel, TimeFunctionColor timeFunction) : base(panel)
        {
            LineColor = new Color(255, 0, 0, 150);
            // Three field rows of 20 pixels each, matching the Y offsets of 0, 20 and 40 used in
            // Update.
            ValueHeight = 60;

            _timeFunctionValue = timeFunction;
            _fieldR = new EmitterTimeField(_panel);
            _fieldR.SetLimits(0, 255);
            _fieldR.VariableType = VariableTypeEnum.Int;
            _fieldR.Tooltip = "Color red";
            _fieldR.OnValueChanged += OnValueChanged;
            _fieldR.OnMousePressed += OnMousePressed;

            _fieldG = new EmitterTimeField(_panel);
            _fieldG.SetLimits(0, 255);
            _fieldG.VariableType = VariableTypeEnum.Int;
            _fieldG.OnValueChanged += OnValueChanged;
            _fieldG.Tooltip = "Color green";
            _fieldG.OnMousePressed += OnMousePressed;

            _fieldB = new EmitterTimeField(_panel);
            _fieldB.SetLimits(0, 255);
            _fieldB.VariableType = VariableTypeEnum.Int;
            _fieldB.Tooltip = "Color blue";
            _fieldB.OnValueChanged += OnValueChanged;
            _fieldB.OnMousePressed += OnMousePressed;

            // Each field is registered with both of the others, in both directions, so the three
            // are linked as a group.
            _fieldR.AddSharedField(_fieldG);
            _fieldR.AddSharedField(_fieldB);
            _fieldG.AddSharedField(_fieldR);
            _fieldG.AddSharedField(_fieldB);
            _fieldB.AddSharedField(_fieldG);
            _fieldB.AddSharedField(_fieldR);
        }

        /// <summary>
        /// Reads all three fields rather than only the one that changed, truncating each to int, so
        /// 127.8 is stored as 127.
        /// </summary>
        private void OnValueChanged(TextField field, float delta)
        {
            _timeFunctionValue.StartR = (int)_fieldR.GetFloatValue();
            _timeFunctionValue.StartG = (int)_fieldG.GetFloatValue();
            _timeFunctionValue.StartB = (int)_fieldB.GetFloatValue();
            _panel.BuildRGBValues();
        }

        private void OnMousePressed(TextField field, GameInput.MouseButton button)
        {
            // Stores the cursor's distance from this value's screen position before the panel is
            // told which function was pressed.
            _panel.DragOffset = Editor.Cursor.Position - ScreenPosition;
            _panel.OnFunctionMousePresed(_timeFunctionValue);
        }

        public void Destroy()
        {
            _fieldR.Destroy();
            _fieldG.Destroy();
            _fieldB.Destroy();
            IsDestroyed = true;
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            // Fields are repositioned every frame from Position, so moving the value moves all
            // three rows with it.
            _fieldR.Position = Position;
            _fieldR.UpdateValue(_timeFunctionValue.StartR);

            _fieldG.Position = Position;
            _fieldG.Position.Y += 20;
            _fieldG.UpdateValue(_timeFunctionValue.StartG);

            _fieldB.Position = Position;
            _fieldB.Position.Y += 40;
            _fieldB.UpdateValue(_timeFunctionValue.StartB);

            if (_fieldR.IsSelected || _fieldG.IsSelected || _fieldB.IsSelected)
            {
                // The Delete key only acts when Editor.FocusComponent is null.
                if (Editor.KeyPressed(Keys.Delete) && Editor.FocusComponent == null)
                {
                    // The fields are destroyed and the function is removed from its owning list
                    // before the panel rebuilds its RGB rows.
                    Destroy();
                    _timeFunctionValue.MyList.Remove(_timeFunctionValue);
                    _panel.BuildRGBValues();
                }
            }
        }

        public override void Draw()
        {
            DrawLine();
        }
    }
}
