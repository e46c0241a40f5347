/*
 * Ties one TimeFunctionFloat point on the emitter timeline to a 40-wide text field that shows and
 * edits its StartValue as a percentage. Edits, mouse presses and Delete-key removal all report
 * back to the PanelEmitterTime, which then rebuilds its alpha values or takes over the pressed
 * function.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SyreVel.Editor
{
    public class EmitterTimeFloatValue : EmitterTimeValue
    {
        TimeFunctionFloat _timeFunctionValue;
        EmitterTimeField _fieldAlpha;

        public override TimeFunctionValue TimeFunctionValue { get { return _timeFunctionValue; } }

        public EmitterTimeFloatValue(PanelEmitterTime panel, TimeFunctionFloat timeFunction) : base(panel)
        {

            LineColor = new Color(150, 150, 150, 150);
            _timeFunctionValue = timeFunction;

            _fieldAlpha = new EmitterTimeField(_panel);
            _fieldAlpha.SetLimits(0f, 999, 0f, 100f);
            _fieldAlpha.Tooltip = "Alpha";
            _fieldAlpha.OnValueChanged += OnValueChanged;
            _fieldAlpha.OnMousePressed += OnMousePressed;
        }



        private void OnValueChanged(TextField field, float delta)
        {
            // The field holds a percentage while the function stores a fraction, so typing 50
            // stores 0.5.
            _timeFunctionValue.StartValue = field.GetFloatValue(0f) / 100f;
            _panel.BuildAlphaValues();
        }
        private void OnMousePressed(TextField field, GameInput.MouseButton button)
        {
            _panel.DragOffset = Editor.Cursor.Position - ScreenPosition;
            _panel.OnFunctionMousePresed(_timeFunctionValue);
        }

        public void Destroy()
        {
            _fieldAlpha.Destroy();
            IsDestroyed = true;
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            _fieldAlpha.Position = Position;
            // Each frame the field follows the marker's timeline position and is refreshed from
            // the model; a StartValue of 0.25 shows as 25.
            _fieldAlpha.UpdateValue(_timeFunctionValue.StartValue * 100f);

            // Removal needs three things: the cursor over the field, a Delete press, and no
            // focused component. Because of the last condition, a Delete typed while a field is
            // being edited does not remove the point.
            if (_fieldAlpha.IsSelected && Editor.KeyPressed(Keys.Delete) && Editor.FocusComponent == null)
            {
                Destroy();
                _timeFunctionValue.MyList.Remove(_timeFunctionValue);
                _panel.BuildAlphaValues();
            }
        }
        public override void Draw()
        {
            DrawLine();
        }
    }
}
