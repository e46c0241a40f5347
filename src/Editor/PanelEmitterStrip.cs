/*
 * An editor panel for the strip settings of the current object's particle emitter: second frame,
 * its blend mode and factor, two texture flow speeds, and zero alpha on the last vertices. On each
 * Update, if the panel is enabled, on and not minimized, it takes the emitter from
 * Editor.CurrentObject and loads that emitter's data into the controls. Control edits go to the
 * emitter data, and also to the emitter's live StripLine when one exists. The handlers do nothing
 * until Update has picked up an emitter.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Editor
{
    public class PanelEmitterStrip : Panel
    {
        /// <summary>
        /// Set only by Update; it is null when no current object or emitter exists, and both
        /// handlers then return early.
        /// </summary>
        private ParticleEmitter _emitter;
        /// <summary>
        /// Read fresh on each access, so it follows the emitter that Update last assigned.
        /// </summary>
        private ParticleEmitterData _emitterData => _emitter != null ? _emitter.Data : null;
        private TextField _textFieldFrame2;
        private TextField _textFieldBlendFactor2;
        private TextField _textFieldFlowSpeed1;
        private TextField _textFieldFlowSpeed2;
        private ComboBox _comboBlendMode;
        private ComboBox _comboLastZeroAlpha;
        private readonly Color _colorComboValue = new Color(150, 180, 255);

        public PanelEmitterStrip(Editor editor, int x, int y, int width, int height) : base(editor, x, y, width, height)
        {
            // Running y position of the rows; each row adds 21, giving rows at 27, 48, 69 and 90.
            int item = 27;

            // GUI - Frame 2
            _textFieldFrame2 = new TextField(this);
            _textFieldFrame2.Position.X = PanelEmitter.TEXT_X_2[0];
            _textFieldFrame2.Position.Y = item;
            _textFieldFrame2.Label = "Frame 2:";
            _textFieldFrame2.LabelWidth = 100;
            // The lower limit of -1 allows the "no second texture" value given in the tooltip.
            _textFieldFrame2.SetLimits(-1f, 99f, 0f, 0f);
            _textFieldFrame2.SetSteps(1f, 1f, 1f);
            _textFieldFrame2.Tooltip = "Frame number 2 (-1 = no second texture)";
            _textFieldFrame2.Width = 89;
            _textFieldFrame2.OnValueChanged += OnValueChanged;

            item += 21;

            // GUI - Blend mode 2
            _comboBlendMode = new ComboBox(this);
            _comboBlendMode.Position.X = PanelEmitter.TEXT_X_2[0];
            _comboBlendMode.Position.Y = item;
            _comboBlendMode.Label = "Blend 2:";
            _comboBlendMode.LabelWidth = 100;
            _comboBlendMode.LabelPosition = LabelPosition.Left;
            _comboBlendMode.Width = 89;
            _comboBlendMode.AddItem((int)BlendModeEnum.Normal, "Normal");
            _comboBlendMode.AddItem((int)BlendModeEnum.Additive, "Additive");
            _comboBlendMode.ValueColor = _colorComboValue;
            _comboBlendMode.Tooltip = "Blend mode for texture 2";
            _comboBlendMode.OnValueChanged += OnComboValueChanged;

            _textFieldBlendFactor2 = new TextField(this);
            // Index 1 of TEXT_X_2 puts this field in the second column, on the same row as the
            // blend combo.
            _textFieldBlendFactor2.Position.X = PanelEmitter.TEXT_X_2[1];
            _textFieldBlendFactor2.Position.Y = item;
            _textFieldBlendFactor2.Label = "x";
            _textFieldBlendFactor2.LabelWidth = 15;
            _textFieldBlendFactor2.SetLimits(0f, 1f);
            _textFieldBlendFactor2.SetSteps(.01f, .1f, .05f);
            _textFieldBlendFactor2.ValueRoundFactor = 100;
            _textFieldBlendFactor2.Width = 89;
            _textFieldBlendFactor2.Tooltip = "Blend factor 2";
            _textFieldBlendFactor2.OnValueChanged += OnValueChanged;

            item += 21;

            // GUI - Texture flow speed 1
            _textFieldFlowSpeed1 = new TextField(this);
            _textFieldFlowSpeed1.Position.X = PanelEmitter.TEXT_X_2[0];
            _textFieldFlowSpeed1.Position.Y = item;
            _textFieldFlowSpeed1.Label = "Flow 1:";
            _textFieldFlowSpeed1.LabelWidth = 100;
            _textFieldFlowSpeed1.SetLimits(-10f, 10f, 0f, 0f);
            _textFieldFlowSpeed1.SetSteps(0.01f, 0.1f, 0.05f);
            _textFieldFlowSpeed1.ValueRoundFactor = 100;
            _textFieldFlowSpeed1.Width = 89;
            _textFieldFlowSpeed1.Tooltip = "Flow speed of texture 1";
            _textFieldFlowSpeed1.OnValueChanged += OnValueChanged;

            _textFieldFlowSpeed2 = new TextField(this);
            _textFieldFlowSpeed2.Position.X = PanelEmitter.TEXT_X_2[1];
            _textFieldFlowSpeed2.Position.Y = item;
            _textFieldFlowSpeed2.Label = "2";
            _textFieldFlowSpeed2.LabelWidth = 15;
            _textFieldFlowSpeed2.SetLimits(-10f, 10f, 0f, 0f);
            _textFieldFlowSpeed2.SetSteps(.01f, .1f, .05f);
            _textFieldFlowSpeed2.ValueRoundFactor = 100;
            _textFieldFlowSpeed2.Width = 89;
            _textFieldFlowSpeed2.Tooltip = "Flow speed of texture 2";
            _textFieldFlowSpeed2.OnValueChanged += OnValueChanged;

            item += 21;

            // GUI - Last zero alpha
            _comboLastZeroAlpha = new ComboBox(this);
            _comboLastZeroAlpha.Position.X = PanelEmitter.TEXT_X_2[0];
            _comboLastZeroAlpha.Position.Y = item;
            _comboLastZeroAlpha.Label = "Last zero A:";
            _comboLastZeroAlpha.LabelWidth = 100;
            _comboLastZeroAlpha.LabelPosition = LabelPosition.Left;
            _comboLastZeroAlpha.Width = 200;
            // "Yes" maps to 1 and "No" to 0; OnComboValueChanged reads 0 as false and any other
            // value as true.
            _comboLastZeroAlpha.AddItem(1, "Yes");
            _comboLastZeroAlpha.AddItem(0, "No");
            _comboLastZeroAlpha.ValueColor = _colorComboValue;
            _comboLastZeroAlpha.Tooltip = "Set last vertices to zero alpha";
            _comboLastZeroAlpha.OnValueChanged += OnComboValueChanged;
        }

        /// <summary>
        /// Both combos share this handler. It ignores its argument and reads both combos each time,
        /// so changing one also rewrites the other's data field from that combo's current
        /// selection.
        /// </summary>
        private void OnComboValueChanged(ComboBox combo)
        {
            if (_emitterData == null) return;

            // If reading the selection throws, the blend mode falls back to Normal.
            try
            {
                _emitterData.StripBlendMode2 = (BlendModeEnum)_comboBlendMode.GetIntValue();
            }
            catch
            {
                _emitterData.StripBlendMode2 = BlendModeEnum.Normal;
            }

            _emitterData.StripLastZeroAlpha = _comboLastZeroAlpha.GetIntValue() == 0 ? false : true;

            // With no StripLine, only the stored data changes.
            if (_emitter.StripLine != null)
            {
                _emitter.StripLine.LastZeroAlpha = _emitterData.StripLastZeroAlpha;
                _emitter.StripLine.BlendMode2 = _emitterData.StripBlendMode2;
            }
        }

        /// <summary>
        /// All four text fields share this handler. It ignores which field changed and the delta,
        /// and writes every value back each time.
        /// </summary>
        private void OnValueChanged(TextField field, float delta)
        {
            if (_emitterData != null)
            {
                // The float is cast to int, which drops the fraction: 2.7 becomes 2 and -1 stays
                // -1.
                _emitterData.StripFrame2 = (int)_textFieldFrame2.GetFloatValue(0f);
                _emitterData.StripBlendFactor2 = _textFieldBlendFactor2.GetFloatValue();
                _emitterData.StripTextureFlowSpeed1 = _textFieldFlowSpeed1.GetFloatValue();
                _emitterData.StripTextureFlowSpeed2 = _textFieldFlowSpeed2.GetFloatValue();

                if (_emitter.StripLine != null)
                {
                    // The frame is applied together with the stored blend mode, so the live strip
                    // line gets both values in one call.
                    _emitter.StripLine.SetFrame2(_emitterData.StripFrame2, _emitterData.StripBlendMode2);
                    _emitter.StripLine.TextureFlowSpeed1 = _emitterData.StripTextureFlowSpeed1;
                    _emitter.StripLine.TextureFlowSpeed2 = _emitterData.StripTextureFlowSpeed2;
                }
            }
        }

        public override void Update(float elapsedTime)
        {
            // A disabled or off panel skips even the base update. A minimized panel still runs the
            // base update but does not sync its controls.
            if (!IsEnabled || IsOff) return;
            base.Update(elapsedTime);

            if (IsMinimized) return;

            if (Editor.CurrentObject != null && Editor.CurrentObject.Emitter != null)
            {
                // Reassigned every frame, so the panel follows changes in the editor's selection.
                _emitter = Editor.CurrentObject.Emitter;

                // The controls are refreshed from the data on every frame, so values changed
                // outside this panel show up here.
                _textFieldFrame2.UpdateValue(_emitterData.StripFrame2);
                _textFieldBlendFactor2.UpdateValue(_emitterData.StripBlendFactor2);
                _textFieldFlowSpeed1.UpdateValue(_emitterData.StripTextureFlowSpeed1);
                _textFieldFlowSpeed2.UpdateValue(_emitterData.StripTextureFlowSpeed2);

                _comboBlendMode.ChooseIntValue((int)_emitterData.StripBlendMode2);
                // Converts the bool to the 1/0 item values added in the constructor.
                _comboLastZeroAlpha.ChooseIntValue(_emitterData.StripLastZeroAlpha ? 1 : 0);
            }
            else
            {
                // Clearing the emitter turns both change handlers into no-ops until an emitter is
                // selected again.
                _emitter = null;
            }
        }
    }
}
