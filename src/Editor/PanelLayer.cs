/*
 * Builds a panel of numeric fields that edit the ambient colour, light and shadow map settings and
 * loop position of the layer the editor currently has selected. Each field's change handler writes
 * its value straight into that layer. Update copies the layer's values back into every field that
 * lacks focus on each frame, so the panel follows layer switches and edits made elsewhere. Factor
 * fields show 0–100 while the layer stores a 0–1 fraction, so the handlers divide by 100 and
 * Update multiplies back.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Editor
{
    public class PanelLayer : Panel
    {
        /// <summary>
        /// Vertical distance between rows; starting from py = 27, the five rows sit at y = 27, 48,
        /// 69, 90 and 111.
        /// </summary>
        private const int LINE_H = 21;

        private TextField _textFieldColorR;
        private TextField _textFieldColorG;
        private TextField _textFieldColorB;
        private TextField _textFieldLightFactor1;
        private TextField _textFieldLightFactor2;
        private TextField _textFieldLightFactor3;
        private TextField _textFieldlShadowFactor;
        private TextField _textFieldLightTo;
        private TextField _textFieldlShadowTo;
        private TextField _textFieldlShadowFrom;
        private TextField _textFieldLoopX;
        private TextField _textFieldLoopOffsetX;

        private ColorShifter _colorShifter;
        /// <summary>
        /// Read again on every access rather than cached, so handlers and Update always act on the
        /// layer selected at that moment.
        /// </summary>
        private Layer _myLayer { get { return Editor.CurrentLayer; } }


        public PanelLayer(Editor editor, int x, int y, int width, int height) : base(editor, x, y, width, height)
        {
            // py is the top of the current row and px the left edge of the next field; px advances
            // by each field's labelled width plus a 4 px gap and resets to 8 on each new row.
            int py = 27;
            int px = 8;

			_textFieldColorR = new TextField(this);
            _textFieldColorR.Position.X = px;
            _textFieldColorR.Position.Y = py;
            _textFieldColorR.Label = "Ambient:";
            // Only the first field of a row has a label; the shared 85 px label width lines up the
            // first fields of all rows, while the fields after them set LabelWidth to 0.
            _textFieldColorR.LabelWidth = 85;
            _textFieldColorR.Width = 35;
            // These limits match the byte range that the colour handlers cast to.
            _textFieldColorR.SetLimits(0, 255);
            _textFieldColorR.Tooltip = "Color red";
            _textFieldColorR.OnValueChanged += OnColorRChanged;
            px += _textFieldColorR.WidthWithLabel + 4;

            _textFieldColorG = new TextField(this);
            _textFieldColorG.Position.X = px;
            _textFieldColorG.Position.Y = py;
            _textFieldColorG.Width = 35;
            _textFieldColorG.LabelWidth = 0;
            _textFieldColorG.SetLimits(0, 255);
            _textFieldColorG.Tooltip = "Color green";
            _textFieldColorG.OnValueChanged += OnColorGChanged;
            px += _textFieldColorG.WidthWithLabel + 4;

            _textFieldColorB = new TextField(this);
            _textFieldColorB.Position.X = px;
            _textFieldColorB.Position.Y = py;
            _textFieldColorB.Width = 35;
            _textFieldColorB.LabelWidth = 0;
            _textFieldColorB.SetLimits(0, 255);
            _textFieldColorB.Tooltip = "Color blue";
            _textFieldColorB.OnValueChanged += OnColorBChanged;

            // Each channel field is registered with the other two, so every pair of the three is
            // linked in both directions.
            _textFieldColorR.AddSharedField(_textFieldColorG);
            _textFieldColorR.AddSharedField(_textFieldColorB);
            _textFieldColorG.AddSharedField(_textFieldColorR);
            _textFieldColorG.AddSharedField(_textFieldColorB);
            _textFieldColorB.AddSharedField(_textFieldColorR);
            _textFieldColorB.AddSharedField(_textFieldColorG);


			_colorShifter = new ColorShifter(this);
			// Puts the shifter on the colour row, 2 px to the right of the blue field.
			_colorShifter.Position = _textFieldColorB.Position;
			_colorShifter.Position.X += _textFieldColorB.WidthWithLabel + 2;
			_colorShifter.OnValueChanged += OnColorShifterChanged;



			py += LINE_H;
            px = 8;

			_textFieldLightFactor1 = new TextField(this);
            _textFieldLightFactor1.Position.X = px;
            _textFieldLightFactor1.Position.Y = py;
            _textFieldLightFactor1.Label = "Light fct:";
            _textFieldLightFactor1.LabelWidth = 85;
            _textFieldLightFactor1.Width = 35;
            // Entered as a percentage: OnLightFactor1Changed stores it divided by 100, so 75
            // becomes 0.75 in LightMapFactorArray[0].
            _textFieldLightFactor1.SetLimits(0, 100);
            _textFieldLightFactor1.Tooltip = "Factor for light map 1";
            _textFieldLightFactor1.OnValueChanged += OnLightFactor1Changed;
            px += _textFieldLightFactor1.WidthWithLabel + 4;

            _textFieldLightFactor2 = new TextField(this);
            _textFieldLightFactor2.Position.X = px;
            _textFieldLightFactor2.Position.Y = py;
            _textFieldLightFactor2.Width = 35;
            _textFieldLightFactor2.LabelWidth = 0;
            _textFieldLightFactor2.SetLimits(0, 100);
            _textFieldLightFactor2.Tooltip = "Factor for light map 2";
            _textFieldLightFactor2.OnValueChanged += OnLightFactor2Changed;
            px += _textFieldLightFactor2.WidthWithLabel + 4;

            _textFieldLightFactor3 = new TextField(this);
            _textFieldLightFactor3.Position.X = px;
            _textFieldLightFactor3.Position.Y = py;
            _textFieldLightFactor3.Width = 35;
            _textFieldLightFactor3.LabelWidth = 0;
            _textFieldLightFactor3.SetLimits(0, 100);
            _textFieldLightFactor3.Tooltip = "Factor for light map 3";
            _textFieldLightFactor3.OnValueChanged += OnLightFactor3Changed;



			py += LINE_H;
            px = 8;

            _textFieldLightTo = new TextField(this);
            _textFieldLightTo.Position.X = px;
            _textFieldLightTo.Position.Y = py;
            _textFieldLightTo.Label = "Light to:";
            _textFieldLightTo.LabelWidth = 85;
            _textFieldLightTo.Width = 35;
            // Per the tooltip, -1 means no light map and 0–2 select a map; the handler stores the
            // value as an int.
            _textFieldLightTo.SetLimits(-1, 2, 0, 2);
            _textFieldLightTo.Tooltip = "Light to (light map number 0 - 2 or -1 as none)";
            _textFieldLightTo.OnValueChanged += OnLightToChanged;



			py += LINE_H;
            px = 8;

            _textFieldlShadowFactor = new TextField(this);
            _textFieldlShadowFactor.Position.X = px;
            _textFieldlShadowFactor.Position.Y = py;
            _textFieldlShadowFactor.Label = "Shadow:";
            _textFieldlShadowFactor.LabelWidth = 85;
            _textFieldlShadowFactor.Width = 35;
            _textFieldlShadowFactor.SetLimits(0, 100);
            _textFieldlShadowFactor.SetSteps(1, 10, 25);
            _textFieldlShadowFactor.Tooltip = "Factor for shadowmap";
            _textFieldlShadowFactor.OnValueChanged += OnShadowFactorChanged;
            px += _textFieldlShadowFactor.WidthWithLabel + 4;


            _textFieldlShadowFrom = new TextField(this);
            _textFieldlShadowFrom.Position.X = px;
            _textFieldlShadowFrom.Position.Y = py;
            _textFieldlShadowFrom.Width = 35;
            _textFieldlShadowFrom.LabelWidth = 0;
            _textFieldlShadowFrom.SetLimits(-1, 2, 0, 2);
            _textFieldlShadowFrom.Tooltip = "Shadow from (shadow map number 0 - 2 or -1 as none)";
            _textFieldlShadowFrom.OnValueChanged += OnShadowFromChanged;
            px += _textFieldlShadowFrom.WidthWithLabel + 4;


            _textFieldlShadowTo = new TextField(this);
            _textFieldlShadowTo.Position.X = px;
            _textFieldlShadowTo.Position.Y = py;
            _textFieldlShadowTo.Width = 35;
            _textFieldlShadowTo.LabelWidth = 0;
            _textFieldlShadowTo.SetLimits(-1, 2, 0, 2);
            _textFieldlShadowTo.Tooltip = "Shadow to (shadow map number 0 - 2 or -1 as none)";
            _textFieldlShadowTo.OnValueChanged += OnShadowToChanged;



            py += LINE_H;
            px = 8;

			_textFieldLoopX = new TextField(this);
            _textFieldLoopX.Position.X = px;
            _textFieldLoopX.Position.Y = py;
            _textFieldLoopX.Label = "Loop:";
            _textFieldLoopX.LabelWidth = 85;
            _textFieldLoopX.Width = 55;
            // The loop fields are 55 px wide instead of 35, and loop X accepts -1 while the offset
            // below starts at 0.
            _textFieldLoopX.SetLimits(-1, 999999, 0, null);
            _textFieldLoopX.SetSteps(1, 10, 100);
            _textFieldLoopX.Tooltip = "Loop line pos X";
            _textFieldLoopX.OnValueChanged += OnLoopXChanged;
            px += _textFieldLoopX.WidthWithLabel + 4;

            _textFieldLoopOffsetX = new TextField(this);
            _textFieldLoopOffsetX.Position.X = px;
            _textFieldLoopOffsetX.Position.Y = py;
            _textFieldLoopOffsetX.Width = 55;
            _textFieldLoopOffsetX.LabelWidth = 0;
            _textFieldLoopOffsetX.SetLimits(0, 999999);
            _textFieldLoopOffsetX.SetSteps(1, 10, 100);
            _textFieldLoopOffsetX.Tooltip = "Loop line offset";
            _textFieldLoopOffsetX.OnValueChanged += OnLightLoopOffsetChanged;


        }


        private void OnColorRChanged(TextField field, float delta)
        {
            // The byte cast truncates rather than rounds, so 200.9 becomes 200; only the red
            // channel changes, and G, B and alpha keep their values.
            _myLayer.AmbientLightColor.R = (byte)field.FloatValue;
        }
        private void OnColorGChanged(TextField field, float delta)
        {
            _myLayer.AmbientLightColor.G = (byte)field.FloatValue;
        }
        private void OnColorBChanged(TextField field, float delta)
        {
            _myLayer.AmbientLightColor.B = (byte)field.FloatValue;
        }

        private void OnColorShifterChanged(ColorShifter shifter)
        {
            // Replaces the whole colour, alpha included, with the shifter's value, unlike the text
            // fields, which each set one channel.
            _myLayer.AmbientLightColor = shifter.Value;
        }


        private void OnLightFactor1Changed(TextField field, float delta)
        {
            // Stored as a fraction, and Update multiplies by 100 for display, so entering 40
            // stores 0.4 and shows about 40 again.
            _myLayer.LightMapFactorArray[0] = field.FloatValue / 100f;
        }
        private void OnLightFactor2Changed(TextField field, float delta)
        {
            _myLayer.LightMapFactorArray[1] = field.FloatValue / 100f;
        }
        private void OnLightFactor3Changed(TextField field, float delta)
        {
            _myLayer.LightMapFactorArray[2] = field.FloatValue / 100f;
        }

        private void OnShadowFactorChanged(TextField field, float delta)
        {
            _myLayer.ShadowMapFactor = field.FloatValue / 100f;
        }
        private void OnShadowFromChanged(TextField field, float delta)
        {
            // Truncated to an int map number.
            _myLayer.ShadowFromMapNumber = (int)field.FloatValue;
        }
        private void OnShadowToChanged(TextField field, float delta)
        {
            _myLayer.ShadowToMapNumber = (int)field.FloatValue;
        }
        private void OnLightToChanged(TextField field, float delta)
        {
            _myLayer.LightToMapNumber = (int)field.FloatValue;
        }
        
        private void OnLoopXChanged(TextField field, float delta)
        {
            _myLayer.LoopX = (int)field.FloatValue;
        }
        
        private void OnLightLoopOffsetChanged(TextField field, float delta)
        {
            _myLayer.LoopOffsetX = (int)field.FloatValue;
        }






        /// <summary>
        /// Mirrors the current layer into the panel on each update: the title shows the layer's id,
        /// and each field is reloaded from the layer.
        /// </summary>
        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            TitleText = "Layer: " + _myLayer.Id;


			// Skipping a focused field stops the value the user is typing from being overwritten
			// every frame; the field resyncs once focus leaves it.
			if (! _textFieldColorR.HasFocus)
				_textFieldColorR.UpdateValue(_myLayer.AmbientLightColor.R);
			if (!_textFieldColorG.HasFocus)
                _textFieldColorG.UpdateValue(_myLayer.AmbientLightColor.G);
			if (!_textFieldColorB.HasFocus)
                _textFieldColorB.UpdateValue(_myLayer.AmbientLightColor.B);

			if (!_textFieldLightFactor1.HasFocus)
                _textFieldLightFactor1.UpdateValue(_myLayer.LightMapFactorArray[0] * 100f);
			if (!_textFieldLightFactor2.HasFocus)
                _textFieldLightFactor2.UpdateValue(_myLayer.LightMapFactorArray[1] * 100f);
			if (!_textFieldLightFactor3.HasFocus)
                _textFieldLightFactor3.UpdateValue(_myLayer.LightMapFactorArray[2] * 100f);

			if (!_textFieldlShadowFactor.HasFocus)
                _textFieldlShadowFactor.UpdateValue(_myLayer.ShadowMapFactor * 100f);
			if (!_textFieldLightTo.HasFocus)
                _textFieldLightTo.UpdateValue(_myLayer.LightToMapNumber);
			if (!_textFieldlShadowFrom.HasFocus)
                _textFieldlShadowFrom.UpdateValue(_myLayer.ShadowFromMapNumber);
			if (!_textFieldlShadowTo.HasFocus)
                _textFieldlShadowTo.UpdateValue(_myLayer.ShadowToMapNumber);

            if (!_textFieldLoopX.HasFocus)
                _textFieldLoopX.UpdateValue(_myLayer.LoopX);
            if (! _textFieldLoopOffsetX.HasFocus)
                _textFieldLoopOffsetX.UpdateValue(_myLayer.LoopOffsetX);



			// The shifter has no focus check, so it is reloaded from the layer every frame and
			// picks up R, G and B edits on the next frame.
			_colorShifter.Value = _myLayer.AmbientLightColor;


        }
    }
}
