/*
 * Edits the particle emitter attached to the editor's current object through a panel of paired
 * text fields and combo boxes, kept in two-way sync with that emitter's ParticleEmitterData. The
 * constructor stacks the controls from top to bottom using a running y offset and hooks each
 * control to one of a few change handlers. Each handler, once emitter data exists, reads its whole
 * group of controls back and writes every value of that group into the data, and updates the live
 * emitter or its strip line where needed. Update works in the other direction each frame: it
 * stores the current object's emitter in _emitter, pushes the data's values into the controls and
 * reshapes the scale and velocity rows for their collapsed modes. Because _emitter is assigned
 * only in Update, the handlers do nothing until Update has seen an emitter.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SyreVel.Editor
{
	/// <summary>
	/// Editor panel whose controls are created once in the constructor and are not rebuilt
	/// afterwards. Switching to another emitter only changes which data object the handlers write
	/// into and which values Update shows.
	/// </summary>
	public class PanelEmitter : Panel
	{
		/// <summary>
		/// Control widths: 200 for a control that fills the row, 89 for one of two controls sharing
		/// a row, and 42 for one of four controls sharing a row (the X/Y From/To quads).
		/// </summary>
		public const int TEXT_WIDTH_1 = 200;
		public const int TEXT_WIDTH_2 = 89;
		public const int TEXT_WIDTH_4 = 42;
		/// <summary>
		/// Besides serving as the label width, this constant of 100 is passed as a numeric bound to
		/// SetLimits for the count and prewarm fields. Changing the label width therefore also
		/// changes those bounds.
		/// </summary>
		public const int LABEL_WIDTH = 100;
		/// <summary>
		/// Narrow label used by the second control of a row, which shows only a separator such as
		/// "-", ",", "/", "x" or "Y:".
		/// </summary>
		public const int LABEL_WIDTH_SHORT = 15;

		/// <summary>
		/// X positions of the columns. TEXT_X_2 holds the left and right positions for rows with
		/// two controls. TEXT_X_4 holds the four positions for quad rows. Update moves the "to X"
		/// scale and velocity fields from TEXT_X_4[2] (204) to TEXT_X_4[1] (155) when their Y
		/// fields are hidden.
		/// </summary>
		public static readonly int[] TEXT_X_2 = new int[] { 8, 204 };
		public static readonly int[] TEXT_X_4 = new int[] { 8, 155, 204, 266 };

		/// <summary>
		/// Emitter of the editor's current object, assigned in Update. Update does not clear it
		/// when the current object has no emitter, so it keeps referring to the last emitter Update
		/// found.
		/// </summary>
		ParticleEmitter _emitter;

		/// <summary>
		/// Value editors, mostly in From/To pairs that describe a random range. Which handler each
		/// one calls decides which part of the emitter data it rewrites: OnValueChanged,
		/// OnDelayChanged or OnFrameListChanged.
		/// </summary>
		TextField _textFieldFrameList;
		TextField _textFieldAnimDelayFrom;
		TextField _textFieldAnimDelayTo;
		TextField _textFieldLifeTimeFrom;
		TextField _textFieldLifeTimeTo;
		TextField _textFieldCountFrom;
		TextField _textFieldCountTo;
		TextField _textFieldDelayFrom;
		TextField _textFieldDelayTo;
		TextField _textFieldBeginDelayFrom;
		TextField _textFieldBeginDelayTo;
		TextField _textFieldLoopFrom;
		TextField _textFieldLoopTo;
		TextField _textFieldAngleFrom;
		TextField _textFieldAngleTo;
		TextField _textFieldRotationSpeedFrom;
		TextField _textFieldRotationSpeedTo;
		TextField _textFieldAlphaFrom;
		TextField _textFieldAlphaTo;
		TextField _textFieldLightFactor;
		TextField _textFieldBlendFactor;
		TextField _textFieldScaleFromX;
		TextField _textFieldScaleFromY;
		TextField _textFieldScaleToX;
		TextField _textFieldScaleToY;
		TextField _textFieldOffsetFromX;
		TextField _textFieldOffsetFromY;
		TextField _textFieldOffsetToX;
		TextField _textFieldOffsetToY;
		TextField _textFieldVelocityFromX;
		TextField _textFieldVelocityFromY;
		TextField _textFieldVelocityToX;
		TextField _textFieldVelocityToY;
		TextField _textFieldForceFromX;
		TextField _textFieldForceFromY;
		TextField _textFieldForceToX;
		TextField _textFieldForceToY;
		TextField _textFieldPrewarmRepeatCount;
		TextField _textFieldPrewarmTime;
		TextField _textParentVelocityFactor;

		/// <summary>
		/// Discrete settings. Most of them call OnComboValueChanged, which rewrites all
		/// combo-backed settings at once. The strip combo and the two flip combos have their own
		/// handlers.
		/// </summary>
		ComboBox _comboStrip;
		ComboBox _comboSpace;
		ComboBox _comboOffsetShape;
		ComboBox _comboTransformMode;
		ComboBox _comboSameScaleXY;
		ComboBox _comboScaleMode;
		ComboBox _comboVelocityMode;
		ComboBox _comboRotationMode;
		ComboBox _comboUseVeloToRotation;
		ComboBox _comboColorMode;
		ComboBox _comboSortMode;
		ComboBox _comboFlipModeH;
		ComboBox _comboFlipModeV;
		ComboBox _comboBlendMode;
		ComboBox _comboDestroyOnLeft;
		ComboBox _comboDestroyMode;
		ComboBox _comboCompensateLevelScrolling;
		ComboBox _comboSpreadModeX;
		ComboBox _comboSpreadModeY;

		/// <summary>
		/// The save button is anchored to the bottom of the panel. The atlas button only shows the
		/// atlas id, which Update writes into its caption; no click handler is attached to it here.
		/// </summary>
		Button _buttonSaveEmitter;
		Button _buttonAtlas;

		/// <summary>
		/// Null whenever _emitter is null, so every handler's null check also covers the state
		/// before Update has assigned an emitter.
		/// </summary>
		ParticleEmitterData _emitterData
		{
			get
			{
				if (_emitter != null)
				{
					return _emitter.Data;
				}
				return null;
			}
		}

		/// <summary>
		/// Shared value color for every combo box, so that the chosen value looks different from
		/// its label.
		/// </summary>
		readonly Color _colorComboValue = new Color(150, 180, 255);

		/// <summary>
		/// Lays out the rows in a fixed order. For each control it sets the position, label, limits
		/// and tooltip, and then wires the control's change event. The save button is placed from
		/// the panel's own Width and Height, so those must already be set by the base constructor.
		/// </summary>
		public PanelEmitter(Editor editor, int x, int y, int width, int height) : 
			base(editor, x, y, width, height)
		{
			// Running y coordinate of the next row, starting below the panel's title area. A row
			// that follows within a group adds 21; a row that ends a group adds 25, which leaves a
			// 4-pixel gap before the next group.
			var usedHeight = 27;
			// The caption is left empty here and filled every frame by Update with the atlas id or
			// "(none)".
			_buttonAtlas = new Button(null, this);
			_buttonAtlas.Position.X = TEXT_X_2[0];
			_buttonAtlas.Position.Y = usedHeight;
			_buttonAtlas.Label = "Atlas:";
			_buttonAtlas.LabelWidth = LABEL_WIDTH;
			_buttonAtlas.Width = TEXT_WIDTH_1;
			_buttonAtlas.Height = 21;
			_buttonAtlas.ForegroundColor = new Color(255, 255, 100);
			_buttonAtlas.CaptionAlign = TextAlign.Left;
			usedHeight += 25;
			_comboStrip = new ComboBox(this);
			_comboStrip.Position.X = TEXT_X_2[0];
			_comboStrip.Position.Y = usedHeight;
			_comboStrip.Label = "Is strip:";
			_comboStrip.LabelWidth = LABEL_WIDTH;
			_comboStrip.LabelPosition = LabelPosition.Left;
			_comboStrip.Width = TEXT_WIDTH_1;
			_comboStrip.ValueColor = _colorComboValue;
			_comboStrip.AddItem(0, "No");
			_comboStrip.AddItem(1, "Yes");
			_comboStrip.Tooltip = "Is strip line or normal emitter";
			// Uses a separate handler because the strip flag is written only there and is not part
			// of the bulk combo sync.
			_comboStrip.OnValueChanged += this.OnComboStripValueChanged;
			usedHeight += 25;
			// Comma-separated frame indices, typed as a string. OnFrameListChanged parses the text
			// with Utils.GetIntArray.
			_textFieldFrameList = new TextField(this);
			_textFieldFrameList.Position.X = TEXT_X_2[0];
			_textFieldFrameList.Position.Y = usedHeight;
			_textFieldFrameList.Label = "Frames:";
			_textFieldFrameList.LabelWidth = LABEL_WIDTH;
			_textFieldFrameList.VariableType = VariableTypeEnum.String;
			_textFieldFrameList.Width = TEXT_WIDTH_1;
			_textFieldFrameList.Tooltip = "Atlas frames (comma separated list)";
			_textFieldFrameList.OnValueChanged += this.OnFrameListChanged;
			usedHeight += 21;
			_textFieldAnimDelayFrom = new TextField(this);
			_textFieldAnimDelayFrom.Position.X = TEXT_X_2[0];
			_textFieldAnimDelayFrom.Position.Y = usedHeight;
			_textFieldAnimDelayFrom.Label = "Anim delay:";
			_textFieldAnimDelayFrom.LabelWidth = LABEL_WIDTH;
			// Both delay fields feed AnimDuration through OnValueChanged. Update casts the stored
			// values to int before showing them, so fractional delays appear truncated.
			_textFieldAnimDelayFrom.SetLimits(-1, 999, 0, 1000);
			_textFieldAnimDelayFrom.SetSteps(1, 10, 100);
			_textFieldAnimDelayFrom.Width = TEXT_WIDTH_2;
			_textFieldAnimDelayFrom.Tooltip = "Delay between animation frames (0 = no anim - random selection)";
			_textFieldAnimDelayFrom.OnValueChanged += this.OnValueChanged;
			_textFieldAnimDelayTo = new TextField(this);
			_textFieldAnimDelayTo.Position.X = TEXT_X_2[1];
			_textFieldAnimDelayTo.Position.Y = usedHeight;
			_textFieldAnimDelayTo.Label = "-";
			_textFieldAnimDelayTo.LabelWidth = LABEL_WIDTH_SHORT;
			_textFieldAnimDelayTo.SetLimits(0, 999, 0, 1000);
			_textFieldAnimDelayTo.SetSteps(1, 10, 100);
			_textFieldAnimDelayTo.Width = TEXT_WIDTH_2;
			_textFieldAnimDelayTo.Tooltip = "Delay between animation frames (0 = no anim - random selection)";
			_textFieldAnimDelayTo.OnValueChanged += this.OnValueChanged;
			// Each From/To pair is linked in both directions with AddSharedField. The same two-way
			// pattern is repeated for every range below.
			_textFieldAnimDelayFrom.AddSharedField(_textFieldAnimDelayTo);
			_textFieldAnimDelayTo.AddSharedField(_textFieldAnimDelayFrom);
			usedHeight += 25;
			// The items store ParticleSpace values cast to int, so the combo's int value can be
			// cast straight back to the enum in OnComboValueChanged and selected with
			// ChooseIntValue in Update.
			_comboSpace = new ComboBox(this);
			_comboSpace.Position.X = TEXT_X_2[0];
			_comboSpace.Position.Y = usedHeight;
			_comboSpace.Label = "Space:";
			_comboSpace.LabelWidth = LABEL_WIDTH;
			_comboSpace.LabelPosition = LabelPosition.Left;
			_comboSpace.Width = TEXT_WIDTH_1;
			_comboSpace.ValueColor = _colorComboValue;
			_comboSpace.AddItem((int)ParticleSpace.MyLayerFront, "My layer front");
			_comboSpace.AddItem((int)ParticleSpace.MyLayerBack, "My layer back");
			_comboSpace.AddItem((int)ParticleSpace.MyLayerRandom, "My layer random");
			_comboSpace.AddItem((int)ParticleSpace.LastParticleLayerFront, "Last particle layer front");
			_comboSpace.AddItem((int)ParticleSpace.FirstMainLayerBack, "First main layer back");
			_comboSpace.AddItem((int)ParticleSpace.MyPartFront, "My part front");
			_comboSpace.AddItem((int)ParticleSpace.MyPartBack, "My part back");
			_comboSpace.AddItem((int)ParticleSpace.ParentPartFront, "Parent part front");
			_comboSpace.AddItem((int)ParticleSpace.ParentPartBack, "Parent part back");
			_comboSpace.AddItem((int)ParticleSpace.MainPartFront, "Main part front");
			_comboSpace.AddItem((int)ParticleSpace.MainPartBack, "Main part back");
			_comboSpace.AddItem((int)ParticleSpace.LevelFront, "Level front");
			_comboSpace.AddItem((int)ParticleSpace.Distortion, "Distortion");
			_comboSpace.Tooltip = "Where particles will be created";
			_comboSpace.OnValueChanged += this.OnComboValueChanged;
			usedHeight += 21;
			// The items use string keys "0", "1" and "2", but both directions go through
			// GetIntValue and ChooseIntValue and cast the value to and from SortModeEnum.
			_comboSortMode = new ComboBox(this);
			_comboSortMode.Position.X = TEXT_X_2[0];
			_comboSortMode.Position.Y = usedHeight;
			_comboSortMode.Label = "Sort:";
			_comboSortMode.LabelWidth = LABEL_WIDTH;
			_comboSortMode.LabelPosition = LabelPosition.Left;
			_comboSortMode.Width = TEXT_WIDTH_1;
			_comboSortMode.ValueColor = _colorComboValue;
			_comboSortMode.AddItem("0", "As last");
			_comboSortMode.AddItem("1", "As first");
			_comboSortMode.AddItem("2", "Random");
			_comboSortMode.Tooltip = "Position in list of particles";
			_comboSortMode.OnValueChanged += this.OnComboValueChanged;
			usedHeight += 21;
			// Life time in seconds to three decimals (round factor 1000). The lower bound passed
			// to SetLimits for both ends is 0.02.
			_textFieldLifeTimeFrom = new TextField(this);
			_textFieldLifeTimeFrom.Position.X = TEXT_X_2[0];
			_textFieldLifeTimeFrom.Position.Y = usedHeight;
			_textFieldLifeTimeFrom.Label = "Life time:";
			_textFieldLifeTimeFrom.LabelWidth = LABEL_WIDTH;
			_textFieldLifeTimeFrom.SetLimits(0.02f, 999, 0.02f, 0.02f);
			_textFieldLifeTimeFrom.SetSteps(0.001f, 0.01f, 0.05f);
			_textFieldLifeTimeFrom.ValueRoundFactor = 1000;
			_textFieldLifeTimeFrom.Width = TEXT_WIDTH_2;
			_textFieldLifeTimeFrom.Tooltip = "Life time (from)";
			_textFieldLifeTimeFrom.OnValueChanged += this.OnValueChanged;
			_textFieldLifeTimeTo = new TextField(this);
			_textFieldLifeTimeTo.Position.X = TEXT_X_2[1];
			_textFieldLifeTimeTo.Position.Y = usedHeight;
			_textFieldLifeTimeTo.Label = "-";
			_textFieldLifeTimeTo.LabelWidth = LABEL_WIDTH_SHORT;
			_textFieldLifeTimeTo.SetLimits(0.02f, 999, 0.02f, 1);
			_textFieldLifeTimeTo.SetSteps(0.001f, 0.01f, 0.05f);
			_textFieldLifeTimeTo.ValueRoundFactor = 1000;
			_textFieldLifeTimeTo.Width = TEXT_WIDTH_2;
			_textFieldLifeTimeTo.Tooltip = "Life time (to)";
			_textFieldLifeTimeTo.OnValueChanged += this.OnValueChanged;
			_textFieldLifeTimeFrom.AddSharedField(_textFieldLifeTimeTo);
			_textFieldLifeTimeTo.AddSharedField(_textFieldLifeTimeFrom);
			usedHeight += 21;
			// The upper bound passed here is LABEL_WIDTH, which is 100. OnValueChanged truncates
			// both values to int for CountRange.
			_textFieldCountFrom = new TextField(this);
			_textFieldCountFrom.Position.X = TEXT_X_2[0];
			_textFieldCountFrom.Position.Y = usedHeight;
			_textFieldCountFrom.Label = "Count:";
			_textFieldCountFrom.LabelWidth = LABEL_WIDTH;
			_textFieldCountFrom.SetLimits(0, LABEL_WIDTH, 1, 1);
			_textFieldCountFrom.Width = TEXT_WIDTH_2;
			_textFieldCountFrom.Tooltip = "Count of emitted particles (from)";
			_textFieldCountFrom.OnValueChanged += this.OnValueChanged;
			_textFieldCountTo = new TextField(this);
			_textFieldCountTo.Position.X = TEXT_X_2[1];
			_textFieldCountTo.Position.Y = usedHeight;
			_textFieldCountTo.Label = "-";
			_textFieldCountTo.LabelWidth = LABEL_WIDTH_SHORT;
			_textFieldCountTo.SetLimits(1, LABEL_WIDTH, 1, LABEL_WIDTH);
			_textFieldCountTo.Width = TEXT_WIDTH_2;
			_textFieldCountTo.Tooltip = "Count of emitted particles (to)";
			_textFieldCountTo.OnValueChanged += this.OnValueChanged;
			_textFieldCountFrom.AddSharedField(_textFieldCountTo);
			_textFieldCountTo.AddSharedField(_textFieldCountFrom);
			usedHeight += 21;
			// The begin delay and delay pairs call OnDelayChanged rather than OnValueChanged, so
			// that editing them also resets the emitter's timer.
			_textFieldBeginDelayFrom = new TextField(this);
			_textFieldBeginDelayFrom.Position.X = TEXT_X_2[0];
			_textFieldBeginDelayFrom.Position.Y = usedHeight;
			_textFieldBeginDelayFrom.Label = "Begin delay:";
			_textFieldBeginDelayFrom.LabelWidth = LABEL_WIDTH;
			_textFieldBeginDelayFrom.SetLimits(0, 99);
			_textFieldBeginDelayFrom.SetSteps(0.001f, 0.01f, 0.05f);
			_textFieldBeginDelayFrom.ValueRoundFactor = 1000;
			_textFieldBeginDelayFrom.Width = TEXT_WIDTH_2;
			_textFieldBeginDelayFrom.Tooltip = "Delay on start of emmiting (from)";
			_textFieldBeginDelayFrom.OnValueChanged += this.OnDelayChanged;
			_textFieldBeginDelayTo = new TextField(this);
			_textFieldBeginDelayTo.Position.X = TEXT_X_2[1];
			_textFieldBeginDelayTo.Position.Y = usedHeight;
			_textFieldBeginDelayTo.Label = "-";
			_textFieldBeginDelayTo.LabelWidth = LABEL_WIDTH_SHORT;
			_textFieldBeginDelayTo.SetLimits(0, 99);
			_textFieldBeginDelayTo.SetSteps(0.001f, 0.01f, 0.05f);
			_textFieldBeginDelayTo.ValueRoundFactor = 1000;
			_textFieldBeginDelayTo.Width = TEXT_WIDTH_2;
			_textFieldBeginDelayTo.Tooltip = "Delay on start of emmiting (to)";
			_textFieldBeginDelayTo.OnValueChanged += this.OnDelayChanged;
			_textFieldBeginDelayFrom.AddSharedField(_textFieldBeginDelayTo);
			_textFieldBeginDelayTo.AddSharedField(_textFieldBeginDelayFrom);
			usedHeight += 21;
			// Delay between emits, bounded below by 0.02 in SetLimits for both ends.
			_textFieldDelayFrom = new TextField(this);
			_textFieldDelayFrom.Position.X = TEXT_X_2[0];
			_textFieldDelayFrom.Position.Y = usedHeight;
			_textFieldDelayFrom.Label = "Delay:";
			_textFieldDelayFrom.LabelWidth = LABEL_WIDTH;
			_textFieldDelayFrom.SetLimits(0.02f, 99);
			_textFieldDelayFrom.SetSteps(0.001f, 0.01f, 0.05f);
			_textFieldDelayFrom.ValueRoundFactor = 1000;
			_textFieldDelayFrom.Width = TEXT_WIDTH_2;
			_textFieldDelayFrom.Tooltip = "Delay between two emits (from)";
			_textFieldDelayFrom.OnValueChanged += this.OnDelayChanged;
			_textFieldDelayTo = new TextField(this);
			_textFieldDelayTo.Position.X = TEXT_X_2[1];
			_textFieldDelayTo.Position.Y = usedHeight;
			_textFieldDelayTo.Label = "-";
			_textFieldDelayTo.LabelWidth = LABEL_WIDTH_SHORT;
			_textFieldDelayTo.SetLimits(0.02f, 99);
			_textFieldDelayTo.SetSteps(0.001f, 0.01f, 0.05f);
			_textFieldDelayTo.ValueRoundFactor = 1000;
			_textFieldDelayTo.Width = TEXT_WIDTH_2;
			_textFieldDelayTo.Tooltip = "Delay between two emits (to)";
			_textFieldDelayTo.OnValueChanged += this.OnDelayChanged;
			_textFieldDelayFrom.AddSharedField(_textFieldDelayTo);
			_textFieldDelayTo.AddSharedField(_textFieldDelayFrom);
			usedHeight += 21;
			// 9999 is the largest value the limits allow; according to the tooltip it means an
			// endless loop. Both values are truncated to int when written back.
			_textFieldLoopFrom = new TextField(this);
			_textFieldLoopFrom.Position.X = TEXT_X_2[0];
			_textFieldLoopFrom.Position.Y = usedHeight;
			_textFieldLoopFrom.Label = "Loop:";
			_textFieldLoopFrom.LabelWidth = LABEL_WIDTH;
			_textFieldLoopFrom.SetLimits(1, 9999);
			_textFieldLoopFrom.Width = TEXT_WIDTH_2;
			_textFieldLoopFrom.Tooltip = "Count of loops (from)   [9999 = neverending loop]";
			_textFieldLoopFrom.OnValueChanged += this.OnValueChanged;
			_textFieldLoopTo = new TextField(this);
			_textFieldLoopTo.Position.X = TEXT_X_2[1];
			_textFieldLoopTo.Position.Y = usedHeight;
			_textFieldLoopTo.Label = "-";
			_textFieldLoopTo.LabelWidth = LABEL_WIDTH_SHORT;
			_textFieldLoopTo.SetLimits(1, 9999);
			_textFieldLoopTo.Width = TEXT_WIDTH_2;
			_textFieldLoopTo.Tooltip = "Count of loops (to)";
			_textFieldLoopTo.OnValueChanged += this.OnValueChanged;
			_textFieldLoopFrom.AddSharedField(_textFieldLoopTo);
			_textFieldLoopTo.AddSharedField(_textFieldLoopFrom);
			usedHeight += 21;
			// Two combos share this row. The left combo maps 0 to false and any other value to
			// true for DestroyOnLeftEdge; the right combo holds a ParticleDestroyModeEnum value.
			_comboDestroyOnLeft = new ComboBox(this);
			_comboDestroyOnLeft.Position.X = TEXT_X_2[0];
			_comboDestroyOnLeft.Position.Y = usedHeight;
			_comboDestroyOnLeft.Label = "Destroy:";
			_comboDestroyOnLeft.LabelWidth = LABEL_WIDTH;
			_comboDestroyOnLeft.LabelPosition = LabelPosition.Left;
			_comboDestroyOnLeft.Width = TEXT_WIDTH_2;
			_comboDestroyOnLeft.AddItem(0, "No");
			_comboDestroyOnLeft.AddItem(1, "On left");
			_comboDestroyOnLeft.ValueColor = _colorComboValue;
			_comboDestroyOnLeft.Tooltip = "Where particle destroys";
			_comboDestroyOnLeft.OnValueChanged += this.OnComboValueChanged;
			_comboDestroyMode = new ComboBox(this);
			_comboDestroyMode.Position.X = TEXT_X_2[1];
			_comboDestroyMode.Position.Y = usedHeight;
			_comboDestroyMode.Label = ",";
			_comboDestroyMode.LabelWidth = LABEL_WIDTH_SHORT;
			_comboDestroyMode.LabelPosition = LabelPosition.Left;
			_comboDestroyMode.Width = TEXT_WIDTH_2;
			_comboDestroyMode.AddItem((int)ParticleDestroyModeEnum.None, "None");
			_comboDestroyMode.AddItem((int)ParticleDestroyModeEnum.DestroyWithParent, "Destroy");
			_comboDestroyMode.AddItem((int)ParticleDestroyModeEnum.StopWithParent, "Stop");
			_comboDestroyMode.ValueColor = _colorComboValue;
			_comboDestroyMode.Tooltip = "Particle destroy with parent mode";
			_comboDestroyMode.OnValueChanged += this.OnComboValueChanged;
			usedHeight += 25;
			// The rotation mode is cast directly from the combo's int value, so the items must
			// stay in step with the RotationMode values they were added with.
			_comboRotationMode = new ComboBox(this);
			_comboRotationMode.Position.X = TEXT_X_2[0];
			_comboRotationMode.Position.Y = usedHeight;
			_comboRotationMode.Label = "Angle mode:";
			_comboRotationMode.LabelWidth = LABEL_WIDTH;
			_comboRotationMode.LabelPosition = LabelPosition.Left;
			_comboRotationMode.Width = TEXT_WIDTH_1;
			_comboRotationMode.AddItem((int)RotationMode.Fixed, "Fixed range");
			_comboRotationMode.AddItem((int)RotationMode.Parent, "Parent range");
			_comboRotationMode.AddItem((int)RotationMode.ByVelocity, "By velocity");
			_comboRotationMode.AddItem((int)RotationMode.ByVelocityContinual, "By velocity continual");
			_comboRotationMode.AddItem((int)RotationMode.ByParentVelocity, "By parent velocity");
			_comboRotationMode.ValueColor = _colorComboValue;
			_comboRotationMode.Tooltip = "Angle mode";
			_comboRotationMode.OnValueChanged += this.OnComboValueChanged;
			usedHeight += 21;
			// Angles are stored in radians; the limits and steps are built with Utils.DegToRad.
			// The round factor 57.295776 equals 180/π, the number of degrees in one radian.
			_textFieldAngleFrom = new TextField(this);
			_textFieldAngleFrom.Position.X = TEXT_X_2[0];
			_textFieldAngleFrom.Position.Y = usedHeight;
			_textFieldAngleFrom.Label = "Angle:";
			_textFieldAngleFrom.LabelWidth = LABEL_WIDTH;
			_textFieldAngleFrom.SetLimits(-Utils.DegToRad(359), Utils.DegToRad(359), 0, Utils.DegToRad(359));
			_textFieldAngleFrom.SetSteps(Utils.DegToRad(1), Utils.DegToRad(10), Utils.DegToRad(90));
			_textFieldAngleFrom.ValueRoundFactor = 57.295776f;
			_textFieldAngleFrom.Width = TEXT_WIDTH_2;
			_textFieldAngleFrom.Tooltip = "Sartup angle (from)";
			_textFieldAngleFrom.OnValueChanged += this.OnValueChanged;
			_textFieldAngleTo = new TextField(this);
			_textFieldAngleTo.Position.X = TEXT_X_2[1];
			_textFieldAngleTo.Position.Y = usedHeight;
			_textFieldAngleTo.Label = "-";
			_textFieldAngleTo.LabelWidth = LABEL_WIDTH_SHORT;
			_textFieldAngleTo.SetLimits(-Utils.DegToRad(359), Utils.DegToRad(359), 0, Utils.DegToRad(359));
			_textFieldAngleTo.SetSteps(Utils.DegToRad(1), Utils.DegToRad(10), Utils.DegToRad(90));
			_textFieldAngleTo.ValueRoundFactor = 57.295776f;
			_textFieldAngleTo.Width = TEXT_WIDTH_2;
			_textFieldAngleTo.Tooltip = "Sartup angle (to)";
			_textFieldAngleTo.OnValueChanged += this.OnValueChanged;
			_textFieldAngleFrom.AddSharedField(_textFieldAngleTo);
			_textFieldAngleTo.AddSharedField(_textFieldAngleFrom);
			usedHeight += 21;
			// The int value 0 maps to false and 1 to true for UseVelocityXToRotationDirection in
			// OnComboValueChanged.
			_comboUseVeloToRotation = new ComboBox(this);
			_comboUseVeloToRotation.Position.X = TEXT_X_2[0];
			_comboUseVeloToRotation.Position.Y = usedHeight;
			_comboUseVeloToRotation.Label = "Velo rot.:";
			_comboUseVeloToRotation.LabelWidth = LABEL_WIDTH;
			_comboUseVeloToRotation.LabelPosition = LabelPosition.Left;
			_comboUseVeloToRotation.Width = TEXT_WIDTH_1;
			_comboUseVeloToRotation.AddItem(0, "No");
			_comboUseVeloToRotation.AddItem(1, "Yes (use velocity X)");
			_comboUseVeloToRotation.ValueColor = _colorComboValue;
			_comboUseVeloToRotation.Tooltip = "Use X velocity for rotation direction";
			_comboUseVeloToRotation.OnValueChanged += this.OnComboValueChanged;
			usedHeight += 21;
			// Same radian handling as the angle pair, but with a wider bound of ±9999 degrees
			// converted to radians.
			_textFieldRotationSpeedFrom = new TextField(this);
			_textFieldRotationSpeedFrom.Position.X = TEXT_X_2[0];
			_textFieldRotationSpeedFrom.Position.Y = usedHeight;
			_textFieldRotationSpeedFrom.Label = "Rot. speed:";
			_textFieldRotationSpeedFrom.LabelWidth = LABEL_WIDTH;
			_textFieldRotationSpeedFrom.SetLimits(-Utils.DegToRad(9999), Utils.DegToRad(9999), 0, Utils.DegToRad(359));
			_textFieldRotationSpeedFrom.SetSteps(Utils.DegToRad(1), Utils.DegToRad(10), Utils.DegToRad(90));
			_textFieldRotationSpeedFrom.ValueRoundFactor = 57.295776f;
			_textFieldRotationSpeedFrom.Width = TEXT_WIDTH_2;
			_textFieldRotationSpeedFrom.Tooltip = "Rotation speed (from)";
			_textFieldRotationSpeedFrom.OnValueChanged += this.OnValueChanged;
			_textFieldRotationSpeedTo = new TextField(this);
			_textFieldRotationSpeedTo.Position.X = TEXT_X_2[1];
			_textFieldRotationSpeedTo.Position.Y = usedHeight;
			_textFieldRotationSpeedTo.Label = "-";
			_textFieldRotationSpeedTo.LabelWidth = LABEL_WIDTH_SHORT;
			_textFieldRotationSpeedTo.SetLimits(-Utils.DegToRad(9999), Utils.DegToRad(9999), 0, Utils.DegToRad(359));
			_textFieldRotationSpeedTo.SetSteps(Utils.DegToRad(1), Utils.DegToRad(10), Utils.DegToRad(90));
			_textFieldRotationSpeedTo.ValueRoundFactor = 57.295776f;
			_textFieldRotationSpeedTo.Width = TEXT_WIDTH_2;
			_textFieldRotationSpeedTo.Tooltip = "Rotation speed (to)";
			_textFieldRotationSpeedTo.OnValueChanged += this.OnValueChanged;
			_textFieldRotationSpeedFrom.AddSharedField(_textFieldRotationSpeedTo);
			_textFieldRotationSpeedTo.AddSharedField(_textFieldRotationSpeedFrom);
			usedHeight += 21;
			// The items are listed Yes, No, Random, but their keys are "1", "0" and "2".
			// OnFlipComboValueChanged parses the key, not the position in the list, so the order
			// shown does not affect the stored value.
			_comboFlipModeH = new ComboBox(this);
			_comboFlipModeH.Position.X = TEXT_X_2[0];
			_comboFlipModeH.Position.Y = usedHeight;
			_comboFlipModeH.Label = "Flip H/V:";
			_comboFlipModeH.LabelWidth = LABEL_WIDTH;
			_comboFlipModeH.LabelPosition = LabelPosition.Left;
			_comboFlipModeH.Width = TEXT_WIDTH_2;
			_comboFlipModeH.AddItem("1", "Yes");
			_comboFlipModeH.AddItem("0", "No");
			_comboFlipModeH.AddItem("2", "Random");
			_comboFlipModeH.ValueColor = _colorComboValue;
			_comboFlipModeH.Tooltip = "Flip horzontaly";
			_comboFlipModeH.OnValueChanged += this.OnFlipComboValueChanged;
			_comboFlipModeV = new ComboBox(this);
			_comboFlipModeV.Position.X = TEXT_X_2[1];
			_comboFlipModeV.Position.Y = usedHeight;
			_comboFlipModeV.Label = "-";
			_comboFlipModeV.LabelWidth = LABEL_WIDTH_SHORT;
			_comboFlipModeV.LabelPosition = LabelPosition.Left;
			_comboFlipModeV.Width = TEXT_WIDTH_2;
			_comboFlipModeV.AddItem("1", "Yes");
			_comboFlipModeV.AddItem("0", "No");
			_comboFlipModeV.AddItem("2", "Random");
			_comboFlipModeV.ValueColor = _colorComboValue;
			_comboFlipModeV.Tooltip = "Flip verticaly";
			_comboFlipModeV.OnValueChanged += this.OnFlipComboValueChanged;
			usedHeight += 25;
			// The items carry ColorMode values cast to int and are read back with a direct enum
			// cast.
			_comboColorMode = new ComboBox(this);
			_comboColorMode.Position.X = TEXT_X_2[0];
			_comboColorMode.Position.Y = usedHeight;
			_comboColorMode.Label = "Color mode:";
			_comboColorMode.LabelWidth = LABEL_WIDTH;
			_comboColorMode.LabelPosition = LabelPosition.Left;
			_comboColorMode.Width = TEXT_WIDTH_1;
			_comboColorMode.AddItem((int)ColorMode.Local, "Local");
			_comboColorMode.AddItem((int)ColorMode.ParentRGBA, "Parent RGBA");
			_comboColorMode.AddItem((int)ColorMode.ParentRGB, "Parent RGB");
			_comboColorMode.AddItem((int)ColorMode.ParentAlpha, "Parent alpha");
			_comboColorMode.ValueColor = _colorComboValue;
			_comboColorMode.Tooltip = "Color mode";
			_comboColorMode.OnValueChanged += this.OnComboValueChanged;
			usedHeight += 21;
			// The blend mode combo and the additive blend factor field share one row. The factor
			// is clamped to 0..1 again in OnValueChanged before it is stored.
			_comboBlendMode = new ComboBox(this);
			_comboBlendMode.Position.X = TEXT_X_2[0];
			_comboBlendMode.Position.Y = usedHeight;
			_comboBlendMode.Label = "Blend:";
			_comboBlendMode.LabelWidth = LABEL_WIDTH;
			_comboBlendMode.LabelPosition = LabelPosition.Left;
			_comboBlendMode.Width = TEXT_WIDTH_2;
			_comboBlendMode.AddItem((int)BlendModeEnum.Normal, "Normal");
			_comboBlendMode.AddItem((int)BlendModeEnum.Additive, "Additive");
			_comboBlendMode.AddItem((int)BlendModeEnum.Random, "Random");
			_comboBlendMode.AddItem((int)BlendModeEnum.Alternate, "Alternate");
			_comboBlendMode.ValueColor = _colorComboValue;
			_comboBlendMode.Tooltip = "Blend mode";
			_comboBlendMode.OnValueChanged += this.OnComboValueChanged;
			_textFieldBlendFactor = new TextField(this);
			_textFieldBlendFactor.Position.X = TEXT_X_2[1];
			_textFieldBlendFactor.Position.Y = usedHeight;
			_textFieldBlendFactor.Label = "x";
			_textFieldBlendFactor.LabelWidth = LABEL_WIDTH_SHORT;
			_textFieldBlendFactor.SetLimits(0, 1);
			_textFieldBlendFactor.SetSteps(0.01f, 0.1f, 0.05f);
			_textFieldBlendFactor.ValueRoundFactor = 100;
			_textFieldBlendFactor.Width = TEXT_WIDTH_2;
			_textFieldBlendFactor.Tooltip = "Additive blend factor";
			_textFieldBlendFactor.OnValueChanged += this.OnValueChanged;
			usedHeight += 21;
			// Alpha is entered on a 0..255 scale. OnValueChanged clamps it again and casts it to
			// byte for StartAlphaRange.
			_textFieldAlphaFrom = new TextField(this);
			_textFieldAlphaFrom.Position.X = TEXT_X_2[0];
			_textFieldAlphaFrom.Position.Y = usedHeight;
			_textFieldAlphaFrom.Label = "Alpha:";
			_textFieldAlphaFrom.LabelWidth = LABEL_WIDTH;
			_textFieldAlphaFrom.SetLimits(0, 255);
			_textFieldAlphaFrom.Width = TEXT_WIDTH_2;
			_textFieldAlphaFrom.Tooltip = "Alpha (from)";
			_textFieldAlphaFrom.OnValueChanged += this.OnValueChanged;
			_textFieldAlphaTo = new TextField(this);
			_textFieldAlphaTo.Position.X = TEXT_X_2[1];
			_textFieldAlphaTo.Position.Y = usedHeight;
			_textFieldAlphaTo.Label = "-";
			_textFieldAlphaTo.LabelWidth = LABEL_WIDTH_SHORT;
			_textFieldAlphaTo.SetLimits(0, 255);
			_textFieldAlphaTo.Width = TEXT_WIDTH_2;
			_textFieldAlphaTo.Tooltip = "Alpha (to)";
			_textFieldAlphaTo.OnValueChanged += this.OnValueChanged;
			_textFieldAlphaFrom.AddSharedField(_textFieldAlphaTo);
			_textFieldAlphaTo.AddSharedField(_textFieldAlphaFrom);
			usedHeight += 21;
			// Light factor with two decimals (round factor 100). It is clamped to 0..1 again when
			// stored.
			_textFieldLightFactor = new TextField(this);
			_textFieldLightFactor.Position.X = TEXT_X_2[0];
			_textFieldLightFactor.Position.Y = usedHeight;
			_textFieldLightFactor.Label = "Light fact.:";
			_textFieldLightFactor.LabelWidth = LABEL_WIDTH;
			_textFieldLightFactor.SetLimits(0, 1, 0, 1);
			_textFieldLightFactor.SetSteps(0.01f, 0.1f, 0.05f);
			_textFieldLightFactor.ValueRoundFactor = 100;
			_textFieldLightFactor.Width = TEXT_WIDTH_2;
			_textFieldLightFactor.Tooltip = "Light factor";
			_textFieldLightFactor.OnValueChanged += this.OnValueChanged;
			usedHeight += 25;
			// Only the key "1" selects Arc in OnComboValueChanged; every other value falls back to
			// Rectangle.
			_comboOffsetShape = new ComboBox(this);
			_comboOffsetShape.Position.X = TEXT_X_2[0];
			_comboOffsetShape.Position.Y = usedHeight;
			_comboOffsetShape.Label = "Shape:";
			_comboOffsetShape.LabelWidth = LABEL_WIDTH;
			_comboOffsetShape.LabelPosition = LabelPosition.Left;
			_comboOffsetShape.Width = TEXT_WIDTH_1;
			_comboOffsetShape.AddItem("0", "Rectangle");
			_comboOffsetShape.AddItem("1", "Arc");
			_comboOffsetShape.ValueColor = _colorComboValue;
			_comboOffsetShape.Tooltip = "Offset shape";
			_comboOffsetShape.OnValueChanged += this.OnComboValueChanged;
			usedHeight += 21;
			// Quad row: from X (with the row label), from Y (no label), "-", to X, to Y (no
			// label). The offsets are written back as floats but shown by Update truncated to int.
			_textFieldOffsetFromX = new TextField(this);
			_textFieldOffsetFromX.Position.X = TEXT_X_4[0];
			_textFieldOffsetFromX.Position.Y = usedHeight;
			_textFieldOffsetFromX.Label = "Offset:";
			_textFieldOffsetFromX.LabelWidth = LABEL_WIDTH;
			_textFieldOffsetFromX.SetLimits(-9999, 9999, 0);
			_textFieldOffsetFromX.Width = TEXT_WIDTH_4;
			_textFieldOffsetFromX.Tooltip = "Offset (from X)";
			_textFieldOffsetFromX.OnValueChanged += this.OnValueChanged;
			_textFieldOffsetFromY = new TextField(this);
			_textFieldOffsetFromY.Position.X = TEXT_X_4[1];
			_textFieldOffsetFromY.Position.Y = usedHeight;
			_textFieldOffsetFromY.SetLimits(-9999, 9999, 0);
			_textFieldOffsetFromY.LabelWidth = 0; // no label
			_textFieldOffsetFromY.Width = TEXT_WIDTH_4;
			_textFieldOffsetFromY.Tooltip = "Offset (from Y)";
			_textFieldOffsetFromY.OnValueChanged += this.OnValueChanged;
			_textFieldOffsetToX = new TextField(this);
			_textFieldOffsetToX.Position.X = TEXT_X_4[2];
			_textFieldOffsetToX.Position.Y = usedHeight;
			_textFieldOffsetToX.Label = "-";
			_textFieldOffsetToX.LabelWidth = LABEL_WIDTH_SHORT;
			_textFieldOffsetToX.SetLimits(-9999, 9999, 0);
			_textFieldOffsetToX.Width = TEXT_WIDTH_4;
			_textFieldOffsetToX.Tooltip = "Offset (to X)";
			_textFieldOffsetToX.OnValueChanged += this.OnValueChanged;
			_textFieldOffsetToY = new TextField(this);
			_textFieldOffsetToY.Position.X = TEXT_X_4[3];
			_textFieldOffsetToY.Position.Y = usedHeight;
			_textFieldOffsetToY.SetLimits(-9999, 9999, 0);
			_textFieldOffsetToY.LabelWidth = 0; // no label
			_textFieldOffsetToY.Width = TEXT_WIDTH_4;
			_textFieldOffsetToY.Tooltip = "Offset (to Y)";
			_textFieldOffsetToY.OnValueChanged += this.OnValueChanged;
			// Pairs are linked X to X and Y to Y, not from X to from Y. The same holds for the
			// velocity, force and scale quads.
			_textFieldOffsetFromX.AddSharedField(_textFieldOffsetToX);
			_textFieldOffsetToX.AddSharedField(_textFieldOffsetFromX);
			_textFieldOffsetToY.AddSharedField(_textFieldOffsetFromY);
			_textFieldOffsetFromY.AddSharedField(_textFieldOffsetToY);
			usedHeight += 21;
			// Spread modes are plain ints (0 Random, 1 Regular, 2 Semi) stored without an enum
			// cast. According to the tooltips they apply to arc and radius when the shape is Arc.
			_comboSpreadModeX = new ComboBox(this);
			_comboSpreadModeX.Position.X = TEXT_X_2[0];
			_comboSpreadModeX.Position.Y = usedHeight;
			_comboSpreadModeX.Label = "Spread X:";
			_comboSpreadModeX.LabelWidth = LABEL_WIDTH;
			_comboSpreadModeX.LabelPosition = LabelPosition.Left;
			_comboSpreadModeX.Width = TEXT_WIDTH_2;
			_comboSpreadModeX.AddItem(0, "Random");
			_comboSpreadModeX.AddItem(1, "Regular");
			_comboSpreadModeX.AddItem(2, "Semi");
			_comboSpreadModeX.ValueColor = _colorComboValue;
			_comboSpreadModeX.Tooltip = "Spread X or Arc";
			_comboSpreadModeX.OnValueChanged += this.OnComboValueChanged;
			_comboSpreadModeY = new ComboBox(this);
			_comboSpreadModeY.Position.X = TEXT_X_2[1];
			_comboSpreadModeY.Position.Y = usedHeight;
			_comboSpreadModeY.Label = "Y:";
			_comboSpreadModeY.LabelWidth = LABEL_WIDTH_SHORT;
			_comboSpreadModeY.LabelPosition = LabelPosition.Left;
			_comboSpreadModeY.Width = TEXT_WIDTH_2;
			_comboSpreadModeY.AddItem(0, "Random");
			_comboSpreadModeY.AddItem(1, "Regular");
			_comboSpreadModeY.AddItem(2, "Semi");
			_comboSpreadModeY.ValueColor = _colorComboValue;
			_comboSpreadModeY.Tooltip = "Spread Y or Radius";
			_comboSpreadModeY.OnValueChanged += this.OnComboValueChanged;
			usedHeight += 25;
			// The chosen mode also decides the layout of the velocity row: Update hides the Y
			// fields for the two radial modes.
			_comboVelocityMode = new ComboBox(this);
			_comboVelocityMode.Position.X = TEXT_X_2[0];
			_comboVelocityMode.Position.Y = usedHeight;
			_comboVelocityMode.Label = "Velo. mode:";
			_comboVelocityMode.LabelWidth = LABEL_WIDTH;
			_comboVelocityMode.LabelPosition = LabelPosition.Left;
			_comboVelocityMode.Width = TEXT_WIDTH_1;
			_comboVelocityMode.AddItem((int)VelocityMode.Range, "Range");
			_comboVelocityMode.AddItem((int)VelocityMode.Radial, "Radial");
			_comboVelocityMode.AddItem((int)VelocityMode.ParentRange, "Parent range");
			_comboVelocityMode.AddItem((int)VelocityMode.ParentRadial, "Parent radial");
			_comboVelocityMode.AddItem((int)VelocityMode.ParentVelocityAngle, "Parent range x parent velocity angle");
			_comboVelocityMode.ValueColor = _colorComboValue;
			_comboVelocityMode.Tooltip = "Velocity mode";
			_comboVelocityMode.OnValueChanged += this.OnComboValueChanged;
			usedHeight += 21;
			// Velocity quad. In the radial modes only the X fields stay visible, and to X moves
			// next to from X.
			_textFieldVelocityFromX = new TextField(this);
			_textFieldVelocityFromX.Position.X = TEXT_X_4[0];
			_textFieldVelocityFromX.Position.Y = usedHeight;
			_textFieldVelocityFromX.Label = "Velocity:";
			_textFieldVelocityFromX.LabelWidth = LABEL_WIDTH;
			_textFieldVelocityFromX.SetLimits(-9999, 9999, 0);
			_textFieldVelocityFromX.Width = TEXT_WIDTH_4;
			_textFieldVelocityFromX.Tooltip = "Velocity (from X)";
			_textFieldVelocityFromX.OnValueChanged += this.OnValueChanged;
			_textFieldVelocityFromY = new TextField(this);
			_textFieldVelocityFromY.Position.X = TEXT_X_4[1];
			_textFieldVelocityFromY.Position.Y = usedHeight;
			_textFieldVelocityFromY.SetLimits(-9999, 9999, 0);
			_textFieldVelocityFromY.LabelWidth = 0; // no label
			_textFieldVelocityFromY.Width = TEXT_WIDTH_4;
			_textFieldVelocityFromY.Tooltip = "Velocity (from Y)";
			_textFieldVelocityFromY.OnValueChanged += this.OnValueChanged;
			_textFieldVelocityToX = new TextField(this);
			_textFieldVelocityToX.Position.X = TEXT_X_4[2];
			_textFieldVelocityToX.Position.Y = usedHeight;
			_textFieldVelocityToX.Label = "-";
			_textFieldVelocityToX.LabelWidth = LABEL_WIDTH_SHORT;
			_textFieldVelocityToX.SetLimits(-9999, 9999, 0);
			_textFieldVelocityToX.Width = TEXT_WIDTH_4;
			_textFieldVelocityToX.Tooltip = "Velocity (to X)";
			_textFieldVelocityToX.OnValueChanged += this.OnValueChanged;
			_textFieldVelocityToY = new TextField(this);
			_textFieldVelocityToY.Position.X = TEXT_X_4[3];
			_textFieldVelocityToY.Position.Y = usedHeight;
			_textFieldVelocityToY.SetLimits(-9999, 9999, 0);
			_textFieldVelocityToY.LabelWidth = 0; // no label
			_textFieldVelocityToY.Width = TEXT_WIDTH_4;
			_textFieldVelocityToY.Tooltip = "Velocity (to Y)";
			_textFieldVelocityToY.OnValueChanged += this.OnValueChanged;
			_textFieldVelocityFromX.AddSharedField(_textFieldVelocityToX);
			_textFieldVelocityToX.AddSharedField(_textFieldVelocityFromX);
			_textFieldVelocityFromY.AddSharedField(_textFieldVelocityToY);
			_textFieldVelocityToY.AddSharedField(_textFieldVelocityFromY);
			usedHeight += 21;
			// Force range quad, written to ForceRange in OnValueChanged.
			_textFieldForceFromX = new TextField(this);
			_textFieldForceFromX.Position.X = TEXT_X_4[0];
			_textFieldForceFromX.Position.Y = usedHeight;
			_textFieldForceFromX.Label = "Force:";
			_textFieldForceFromX.LabelWidth = LABEL_WIDTH;
			_textFieldForceFromX.SetLimits(-9999, 9999, 0);
			_textFieldForceFromX.Width = TEXT_WIDTH_4;
			_textFieldForceFromX.Tooltip = "Global force (from X)";
			_textFieldForceFromX.OnValueChanged += this.OnValueChanged;
			_textFieldForceFromY = new TextField(this);
			_textFieldForceFromY.Position.X = TEXT_X_4[1];
			_textFieldForceFromY.Position.Y = usedHeight;
			_textFieldForceFromY.SetLimits(-9999, 9999, 0);
			_textFieldForceFromY.LabelWidth = 0; // no label
			_textFieldForceFromY.Width = TEXT_WIDTH_4;
			_textFieldForceFromY.Tooltip = "Global force (from Y)";
			_textFieldForceFromY.OnValueChanged += this.OnValueChanged;
			_textFieldForceToX = new TextField(this);
			_textFieldForceToX.Position.X = TEXT_X_4[2];
			_textFieldForceToX.Position.Y = usedHeight;
			_textFieldForceToX.Label = "-";
			_textFieldForceToX.LabelWidth = LABEL_WIDTH_SHORT;
			_textFieldForceToX.SetLimits(-9999, 9999, 0);
			_textFieldForceToX.Width = TEXT_WIDTH_4;
			_textFieldForceToX.Tooltip = "Global force (to X)";
			_textFieldForceToX.OnValueChanged += this.OnValueChanged;
			_textFieldForceToY = new TextField(this);
			_textFieldForceToY.Position.X = TEXT_X_4[3];
			_textFieldForceToY.Position.Y = usedHeight;
			_textFieldForceToY.SetLimits(-9999, 9999, 0);
			_textFieldForceToY.LabelWidth = 0; // no label
			_textFieldForceToY.Width = TEXT_WIDTH_4;
			_textFieldForceToY.Tooltip = "Global force (to Y)";
			_textFieldForceToY.OnValueChanged += this.OnValueChanged;
			_textFieldForceFromX.AddSharedField(_textFieldForceToX);
			_textFieldForceToX.AddSharedField(_textFieldForceFromX);
			_textFieldForceFromY.AddSharedField(_textFieldForceToY);
			_textFieldForceToY.AddSharedField(_textFieldForceFromY);
			usedHeight += 21;
			// The parent velocity factor and the scrolling compensation combo share one row; the
			// factor has two decimals (round factor 100).
			_textParentVelocityFactor = new TextField(this);
			_textParentVelocityFactor.Position.X = TEXT_X_4[0];
			_textParentVelocityFactor.Position.Y = usedHeight;
			_textParentVelocityFactor.Label = "Parent velo:";
			_textParentVelocityFactor.LabelWidth = LABEL_WIDTH;
			_textParentVelocityFactor.SetLimits(-9, 9, 0, 1);
			_textParentVelocityFactor.SetSteps(0.01f, 0.1f, 0.5f);
			_textParentVelocityFactor.ValueRoundFactor = 100;
			_textParentVelocityFactor.Width = TEXT_WIDTH_2;
			_textParentVelocityFactor.Tooltip = "Parent velocity factor";
			_textParentVelocityFactor.OnValueChanged += this.OnValueChanged;
			// Holds CompensateScrollingModeEnum values cast to int and is read back with a direct
			// cast.
			_comboCompensateLevelScrolling = new ComboBox(this);
			_comboCompensateLevelScrolling.Position.X = TEXT_X_2[1];
			_comboCompensateLevelScrolling.Position.Y = usedHeight;
			_comboCompensateLevelScrolling.Label = ",";
			_comboCompensateLevelScrolling.LabelWidth = LABEL_WIDTH_SHORT;
			_comboCompensateLevelScrolling.LabelPosition = LabelPosition.Left;
			_comboCompensateLevelScrolling.Width = TEXT_WIDTH_2;
			_comboCompensateLevelScrolling.AddItem((int)CompensateScrollingModeEnum.ByLevel, "By level");
			_comboCompensateLevelScrolling.AddItem((int)CompensateScrollingModeEnum.Normal, "Compensate");
			_comboCompensateLevelScrolling.AddItem((int)CompensateScrollingModeEnum.Full, "Full");
			_comboCompensateLevelScrolling.AddItem((int)CompensateScrollingModeEnum.Never, "Never");
			_comboCompensateLevelScrolling.AddItem((int)CompensateScrollingModeEnum.ParentThrowVelocity, "Throw");
			_comboCompensateLevelScrolling.ValueColor = _colorComboValue;
			_comboCompensateLevelScrolling.Tooltip = "Compensate level scrolling";
			_comboCompensateLevelScrolling.OnValueChanged += this.OnComboValueChanged;
			usedHeight += 25;
			// The items carry TransformationMode values cast to int.
			_comboTransformMode = new ComboBox(this);
			_comboTransformMode.Position.X = TEXT_X_2[0];
			_comboTransformMode.Position.Y = usedHeight;
			_comboTransformMode.Label = "Transf mode:";
			_comboTransformMode.LabelWidth = LABEL_WIDTH;
			_comboTransformMode.LabelPosition = LabelPosition.Left;
			_comboTransformMode.Width = TEXT_WIDTH_1;
			_comboTransformMode.AddItem((int)TransformationMode.World, "World");
			_comboTransformMode.AddItem((int)TransformationMode.ParentStart, "Parent start");
			_comboTransformMode.AddItem((int)TransformationMode.Parent, "Parent");
			_comboTransformMode.ValueColor = _colorComboValue;
			_comboTransformMode.Tooltip = "Offset transformation mode";
			_comboTransformMode.OnValueChanged += this.OnComboValueChanged;
			usedHeight += 25;
			// Fixed maps to UseParentScale false; Parent, or any other value, maps to true.
			_comboScaleMode = new ComboBox(this);
			_comboScaleMode.Position.X = TEXT_X_2[0];
			_comboScaleMode.Position.Y = usedHeight;
			_comboScaleMode.Label = "Scale mode:";
			_comboScaleMode.LabelWidth = LABEL_WIDTH;
			_comboScaleMode.LabelPosition = LabelPosition.Left;
			_comboScaleMode.Width = TEXT_WIDTH_2;
			_comboScaleMode.AddItem("0", "Fixed");
			_comboScaleMode.AddItem("1", "Parent");
			_comboScaleMode.ValueColor = _colorComboValue;
			_comboScaleMode.Tooltip = "Scale mode";
			_comboScaleMode.OnValueChanged += this.OnComboValueChanged;
			// Choosing "X = Y" copies the X scales into the Y scales in OnComboValueChanged, and
			// makes Update hide the Y fields.
			_comboSameScaleXY = new ComboBox(this);
			_comboSameScaleXY.Position.X = TEXT_X_2[1];
			_comboSameScaleXY.Position.Y = usedHeight;
			_comboSameScaleXY.Label = "/";
			_comboSameScaleXY.LabelWidth = LABEL_WIDTH_SHORT;
			_comboSameScaleXY.LabelPosition = LabelPosition.Left;
			_comboSameScaleXY.Width = TEXT_WIDTH_2;
			_comboSameScaleXY.AddItem("1", "X = Y");
			_comboSameScaleXY.AddItem("0", "X <> Y");
			_comboSameScaleXY.ValueColor = _colorComboValue;
			_comboSameScaleXY.Tooltip = "Same scale X and Y";
			_comboSameScaleXY.OnValueChanged += this.OnComboValueChanged;
			usedHeight += 21;
			// Scale quad with two decimals (round factor 100). Update rearranges this row when
			// SameScaleXY is set.
			_textFieldScaleFromX = new TextField(this);
			_textFieldScaleFromX.Position.X = TEXT_X_4[0];
			_textFieldScaleFromX.Position.Y = usedHeight;
			_textFieldScaleFromX.Label = "Scale:";
			_textFieldScaleFromX.LabelWidth = LABEL_WIDTH;
			_textFieldScaleFromX.SetLimits(0, 99.9f, 0, 1);
			_textFieldScaleFromX.SetSteps(0.01f, 0.1f, 0.5f);
			_textFieldScaleFromX.ValueRoundFactor = 100;
			_textFieldScaleFromX.Width = TEXT_WIDTH_4;
			_textFieldScaleFromX.Tooltip = "Scale (from X)";
			_textFieldScaleFromX.OnValueChanged += this.OnValueChanged;
			_textFieldScaleFromY = new TextField(this);
			_textFieldScaleFromY.Position.X = TEXT_X_4[1];
			_textFieldScaleFromY.Position.Y = usedHeight;
			_textFieldScaleFromY.SetLimits(0, 99.9f, 0, 1);
			_textFieldScaleFromY.SetSteps(0.01f, 0.1f, 0.5f);
			_textFieldScaleFromY.ValueRoundFactor = 100;
			_textFieldScaleFromY.LabelWidth = 0; // no label
			_textFieldScaleFromY.Width = TEXT_WIDTH_4;
			_textFieldScaleFromY.Tooltip = "Scale (from Y)";
			_textFieldScaleFromY.OnValueChanged += this.OnValueChanged;
			_textFieldScaleToX = new TextField(this);
			_textFieldScaleToX.Position.X = TEXT_X_4[2];
			_textFieldScaleToX.Position.Y = usedHeight;
			_textFieldScaleToX.Label = "-";
			_textFieldScaleToX.LabelWidth = LABEL_WIDTH_SHORT;
			_textFieldScaleToX.SetLimits(0, 99.9f, 0, 1);
			_textFieldScaleToX.SetSteps(0.01f, 0.1f, 0.5f);
			_textFieldScaleToX.ValueRoundFactor = 100;
			_textFieldScaleToX.Width = TEXT_WIDTH_4;
			_textFieldScaleToX.Tooltip = "Scale (to X)";
			_textFieldScaleToX.OnValueChanged += this.OnValueChanged;
			_textFieldScaleToY = new TextField(this);
			_textFieldScaleToY.Position.X = TEXT_X_4[3];
			_textFieldScaleToY.Position.Y = usedHeight;
			_textFieldScaleToY.SetLimits(0, 99.9f, 0, 1);
			_textFieldScaleToY.SetSteps(0.01f, 0.1f, 0.5f);
			_textFieldScaleToY.ValueRoundFactor = 100;
			_textFieldScaleToY.LabelWidth = 0; // no label
			_textFieldScaleToY.Width = TEXT_WIDTH_4;
			_textFieldScaleToY.Tooltip = "Scale (to Y)";
			_textFieldScaleToY.OnValueChanged += this.OnValueChanged;
			_textFieldScaleFromX.AddSharedField(_textFieldScaleToX);
			_textFieldScaleToX.AddSharedField(_textFieldScaleFromX);
			_textFieldScaleFromY.AddSharedField(_textFieldScaleToY);
			_textFieldScaleToY.AddSharedField(_textFieldScaleFromY);
			usedHeight += 25;
			// Prewarm repeat count (upper bound LABEL_WIDTH, which is 100) times prewarm time
			// (0..1, three decimals). Both are written through OnValueChanged, and the count is
			// truncated to int.
			_textFieldPrewarmRepeatCount = new TextField(this);
			_textFieldPrewarmRepeatCount.Position.X = TEXT_X_2[0];
			_textFieldPrewarmRepeatCount.Position.Y = usedHeight;
			_textFieldPrewarmRepeatCount.Label = "Prewarm:";
			_textFieldPrewarmRepeatCount.LabelWidth = LABEL_WIDTH;
			_textFieldPrewarmRepeatCount.SetLimits(0, LABEL_WIDTH, 0, 20);
			_textFieldPrewarmRepeatCount.SetSteps(1, 10, 10);
			_textFieldPrewarmRepeatCount.Width = TEXT_WIDTH_2;
			_textFieldPrewarmRepeatCount.Tooltip = "Prewarm repeat count";
			_textFieldPrewarmRepeatCount.OnValueChanged += this.OnValueChanged;
			_textFieldPrewarmTime = new TextField(this);
			_textFieldPrewarmTime.Position.X = TEXT_X_2[1];
			_textFieldPrewarmTime.Position.Y = usedHeight;
			_textFieldPrewarmTime.Label = "x";
			_textFieldPrewarmTime.LabelWidth = LABEL_WIDTH_SHORT;
			_textFieldPrewarmTime.SetLimits(0, 1, 0, 1);
			_textFieldPrewarmTime.SetSteps(0.001f, 0.01f, 0.1f);
			_textFieldPrewarmTime.ValueRoundFactor = 1000;
			_textFieldPrewarmTime.Width = TEXT_WIDTH_2;
			_textFieldPrewarmTime.Tooltip = "Prewarm time";
			_textFieldPrewarmTime.OnValueChanged += this.OnValueChanged;
			usedHeight += 25;
			// The position comes from the panel size, not from usedHeight, so the button stays 8
			// pixels above the bottom edge wherever the rows end. For example, a 320×800 panel
			// gives X = 160 − 50 = 110 and Y = 800 − 24 − 8 = 768.
			_buttonSaveEmitter = new Button(null, this);
			_buttonSaveEmitter.Width = LABEL_WIDTH;
			_buttonSaveEmitter.Height = 24;
			_buttonSaveEmitter.Position.X = (Width / 2) - _buttonSaveEmitter.Width / 2;
			_buttonSaveEmitter.Position.Y = Height - _buttonSaveEmitter.Height - 8;
			_buttonSaveEmitter.ForegroundColor = new Color(255, 255, 200);
			_buttonSaveEmitter.Tooltip = "Save current emitter";
			_buttonSaveEmitter.Caption = "Save";
			_buttonSaveEmitter.OnClick += this.OnSaveEmitterClick;
		}

		/// <summary>
		/// Saves the data of the emitter last picked up by Update; without an emitter the click
		/// does nothing.
		/// </summary>
		void OnSaveEmitterClick(Button button)
		{
            if (_emitterData != null)
            {
                _emitterData.Save();
            }
		}

		/// <summary>
		/// Value 0 clears IsStripLine and any other value sets it. The handler writes only the flag
		/// and does not create or remove the emitter's strip line.
		/// </summary>
		void OnComboStripValueChanged(ComboBox combo)
		{
			if (_emitterData == null)
			{
				return;
			}
			if (combo.GetIntValue() == 0)
			{
				_emitterData.IsStripLine = false;
			}
			else
			{
				_emitterData.IsStripLine = true;
			}
		}

		/// <summary>
		/// Rewrites every field-backed range and factor from the current text fields, whichever
		/// field fired; the field and delta arguments are not used. This keeps the handler simple,
		/// but it means each field must hold a correct value whenever any one of them changes.
		/// Update refreshes all of them every frame for this reason.
		/// </summary>
		void OnValueChanged(TextField field, float delta)
		{
			if (_emitterData != null)
			{
				_emitterData.AnimDuration.From = _textFieldAnimDelayFrom.GetFloatValue(0, true);
				_emitterData.AnimDuration.To = _textFieldAnimDelayTo.GetFloatValue(0, true);
				_emitterData.LifeTimeRange.From = _textFieldLifeTimeFrom.GetFloatValue(0, true);
				_emitterData.LifeTimeRange.To = _textFieldLifeTimeTo.GetFloatValue(0, true);
				// Casting to int truncates toward zero, so a count of 3.9 is stored as 3, and -1.5
				// would become -1.
				_emitterData.CountRange.From = (int)_textFieldCountFrom.GetFloatValue(0, true);
				_emitterData.CountRange.To = (int)_textFieldCountTo.GetFloatValue(0, true);
				_emitterData.LoopCountRange.From = (int)_textFieldLoopFrom.GetFloatValue(0, true);
				_emitterData.LoopCountRange.To = (int)_textFieldLoopTo.GetFloatValue(0, true);
				_emitterData.RotationRange.From = _textFieldAngleFrom.GetFloatValue(0, true);
				_emitterData.RotationRange.To = _textFieldAngleTo.GetFloatValue(0, true);
				_emitterData.RotationSpeedRange.From = _textFieldRotationSpeedFrom.GetFloatValue(0, true);
				_emitterData.RotationSpeedRange.To = _textFieldRotationSpeedTo.GetFloatValue(0, true);
				// The clamp keeps the byte cast in range: a typed value of 300 becomes 255 instead
				// of wrapping around, and -5 becomes 0.
				_emitterData.StartAlphaRange.From = (byte)Utils.Clamp(_textFieldAlphaFrom.GetFloatValue(0, true), 0, 255);
				_emitterData.StartAlphaRange.To = (byte)Utils.Clamp(_textFieldAlphaTo.GetFloatValue(0, true), 0, 255);
				_emitterData.OffsetRange.FromX = _textFieldOffsetFromX.GetFloatValue(0, true);
				_emitterData.OffsetRange.FromY = _textFieldOffsetFromY.GetFloatValue(0, true);
				_emitterData.OffsetRange.ToX = _textFieldOffsetToX.GetFloatValue(0, true);
				_emitterData.OffsetRange.ToY = _textFieldOffsetToY.GetFloatValue(0, true);
				_emitterData.ScaleRange.FromX = _textFieldScaleFromX.GetFloatValue(0, true);
				_emitterData.ScaleRange.FromY = _textFieldScaleFromY.GetFloatValue(0, true);
				_emitterData.ScaleRange.ToX = _textFieldScaleToX.GetFloatValue(0, true);
				_emitterData.ScaleRange.ToY = _textFieldScaleToY.GetFloatValue(0, true);
				_emitterData.VelocityRange.FromX = _textFieldVelocityFromX.GetFloatValue(0, true);
				_emitterData.VelocityRange.FromY = _textFieldVelocityFromY.GetFloatValue(0, true);
				_emitterData.VelocityRange.ToX = _textFieldVelocityToX.GetFloatValue(0, true);
				_emitterData.VelocityRange.ToY = _textFieldVelocityToY.GetFloatValue(0, true);
				_emitterData.ForceRange.FromX = _textFieldForceFromX.GetFloatValue(0, true);
				_emitterData.ForceRange.FromY = _textFieldForceFromY.GetFloatValue(0, true);
				_emitterData.ForceRange.ToX = _textFieldForceToX.GetFloatValue(0, true);
				_emitterData.ForceRange.ToY = _textFieldForceToY.GetFloatValue(0, true);
				_emitterData.ParentVelocityFactor = _textParentVelocityFactor.GetFloatValue(0, true);
				// Both factors are clamped to 0..1 even though their fields have matching limits,
				// so out-of-range text cannot reach the data.
				_emitterData.BlendFactor = Utils.Clamp(_textFieldBlendFactor.GetFloatValue(0, true), 0, 1);
				_emitterData.LightFactor = Utils.Clamp(_textFieldLightFactor.GetFloatValue(0, true), 0, 1);
				_emitterData.PrewarmRepeatCount = (int)_textFieldPrewarmRepeatCount.GetFloatValue(0, true);
				_emitterData.PrewarmTime = _textFieldPrewarmTime.GetFloatValue(0, true);
			}
		}

		/// <summary>
		/// Writes both delay pairs and then resets the emitter's timer, so the new timing is used
		/// from the start rather than partway through the current wait.
		/// </summary>
		void OnDelayChanged(TextField field, float delta)
		{
			if (_emitterData != null)
			{
				_emitterData.DelayRange.From = _textFieldDelayFrom.GetFloatValue(0, true);
				_emitterData.DelayRange.To = _textFieldDelayTo.GetFloatValue(0, true);
				_emitterData.BeginDelayRange.From = _textFieldBeginDelayFrom.GetFloatValue(0, true);
				_emitterData.BeginDelayRange.To = _textFieldBeginDelayTo.GetFloatValue(0, true);
				// _emitter is not null here because _emitterData is non-null only when _emitter is
				// set.
				_emitter.ZeroTimer();
			}
		}

		/// <summary>
		/// The H and V combos share this handler, which re-parses both whichever one changed.
		/// </summary>
		void OnFlipComboValueChanged(ComboBox combo)
		{
			if (_emitterData != null)
			{
				// The combo keys are parsed directly into the data fields. If parsing fails,
				// Int32.TryParse writes 0 into the field, which is the "No" key.
				Int32.TryParse(_comboFlipModeH.Value, out _emitterData.FlipHorizontal);
				Int32.TryParse(_comboFlipModeV.Value, out _emitterData.FlipVertical);
			}
		}

		/// <summary>
		/// Replaces the frame array from the text. If the emitter has a strip line, its atlas is
		/// re-applied with the first frame, or with frame 0 when the list is empty. For example,
		/// the text "5,2,9" gives {5,2,9} and the strip line gets frame 5.
		/// </summary>
		void OnFrameListChanged(TextField field, float delta)
		{
			if (_emitterData != null)
			{
				_emitterData.FrameArray = Utils.GetIntArray(_textFieldFrameList.ValueString);
				// The strip line is used only when the emitter has one; normal emitters keep just
				// the frame array.
				if (_emitter.StripLine != null)
				{
					if (Utils.IsNullOrEmpty(_emitterData.FrameArray))
					{
						_emitter.StripLine.SetAtlas(_emitterData.Atlas, 0);
					}
					else
					{
						_emitter.StripLine.SetAtlas(_emitterData.Atlas, _emitterData.FrameArray[0]);
					}
				}
			}
		}

		/// <summary>
		/// Rewrites every combo-backed setting from all combos at once, whichever combo fired. The
		/// strip and flip combos are excluded because they have their own handlers.
		/// </summary>
		void OnComboValueChanged(ComboBox combo)
		{
			if (_emitterData != null)
			{
				if (_comboOffsetShape.Value == "1")
				{
					_emitterData.OffsetShape = ParticleEmitterShapeEnum.Arc;
				}
				else
				{
					_emitterData.OffsetShape = ParticleEmitterShapeEnum.Rectangle;
				}
				// With X = Y, the Y ends of the scale range are overwritten from X before any
				// later change, so the values Update then shows in the hidden Y fields match X.
				if (_comboSameScaleXY.Value == "1")
				{
					_emitterData.SameScaleXY = true;
					_emitterData.ScaleRange.FromY = _emitterData.ScaleRange.FromX;
					_emitterData.ScaleRange.ToY = _emitterData.ScaleRange.ToX;
				}
				else
				{
					_emitterData.SameScaleXY = false;
				}
				// The space is stored in the data and also copied to the running emitter, so the
				// change shows without recreating the emitter.
				_emitterData.Space = (ParticleSpace)_comboSpace.GetIntValue();
				// particle space can be changed in runtime
				_emitter.Space = _emitterData.Space;
				_emitterData.SortMode = (SortModeEnum)_comboSortMode.GetIntValue();
				_emitterData.RotationMode = (RotationMode)_comboRotationMode.GetIntValue();
				_emitterData.TransformationMode = (TransformationMode)_comboTransformMode.GetIntValue();
				_emitterData.ColorMode = (ColorMode)_comboColorMode.GetIntValue();
				// The int-to-bool conversions treat 0 as false and any other value as true, the
				// reverse of the 0/1 mapping Update uses when selecting these combos.
				_emitterData.UseParentScale = (_comboScaleMode.GetIntValue() == 0) ? false : true;
				_emitterData.UseVelocityXToRotationDirection = (_comboUseVeloToRotation.GetIntValue() == 0) ? false : true;
				_emitterData.DestroyOnLeftEdge = (_comboDestroyOnLeft.GetIntValue() == 0) ? false : true;
				_emitterData.DestroyMode = (ParticleDestroyModeEnum)_comboDestroyMode.GetIntValue();
				_emitterData.CompensateLevelScrollingMode = (CompensateScrollingModeEnum)_comboCompensateLevelScrolling.GetIntValue();
				_emitterData.VelocityMode = (VelocityMode)_comboVelocityMode.GetIntValue();
				_emitterData.SpreadModeX = _comboSpreadModeX.GetIntValue();
				_emitterData.SpreadModeY = _comboSpreadModeY.GetIntValue();
				_emitterData.BlendMode = (BlendModeEnum)_comboBlendMode.GetIntValue();
				// The strip line's first blend mode mirrors the data's blend mode; normal emitters
				// read the blend mode from the data alone.
				if (_emitter.StripLine != null)
				{
					_emitter.StripLine.BlendMode1 = _emitterData.BlendMode;
				}
			}
		}

		/// <summary>
		/// Called from outside the panel with the chosen atlas. It sets the atlas on the data and,
		/// for strip emitters, re-applies the atlas using the first listed frame, or frame 0 when
		/// the frame list is empty. It then re-applies the second strip frame and its blend mode.
		/// </summary>
		public void SetAtlas(SpriteAtlas atlas)
		{
			if (_emitterData != null)
			{
				_emitterData.Atlas = atlas;
				if (_emitter.StripLine != null)
				{
					if (Utils.IsNullOrEmpty(_emitterData.FrameArray))
					{
						_emitter.StripLine.SetAtlas(atlas, 0);
					}
					else
					{
						_emitter.StripLine.SetAtlas(atlas, _emitterData.FrameArray[0]);
					}
					// Runs after SetAtlas so the second strip frame and its blend mode are applied
					// against the newly set atlas.
					_emitter.StripLine.SetFrame2(_emitterData.StripFrame2, _emitterData.StripBlendMode2);
				}
			}
		}

		/// <summary>
		/// Runs every frame. After the guards it pulls the current object's emitter into _emitter
		/// and copies the emitter data into every control. The handlers rely on this copy so that
		/// the fields they did not change still hold the data's values.
		/// </summary>
		public override void Update(float elapsedTime)
		{
			// A disabled or switched-off panel skips everything, including base.Update.
			if (!IsEnabled || IsOff)
			{
				return;
			}
			base.Update(elapsedTime);
			// A minimized panel still runs base.Update but skips syncing its hidden controls.
			if (IsMinimized)
			{
				return;
			}
            // Both the current object and its emitter must exist. Otherwise the title shows "- no
            // emitter -" and _emitter keeps its earlier value.
            if (this.Editor.CurrentObject != null && this.Editor.CurrentObject.Emitter != null)
            {
                // From this point _emitterData reads from the new emitter, so the rest of Update
                // and the handlers work on the current object's emitter.
                _emitter = this.Editor.CurrentObject.Emitter;
				// Atlas
				if (_emitterData.Atlas != null)
				{
					_buttonAtlas.Caption = _emitterData.Atlas.Id;
				}
				else
				{
					_buttonAtlas.Caption = "(none)";
				}
				//Frame list
				var arrayText = "";
				// The frame list is refreshed only when the field is not focused, so the text the
				// user is typing is not overwritten every frame. An empty or null array leaves the
				// text as it is, because SetStringValue is called only for a non-empty array.
				if (!_textFieldFrameList.HasFocus)
				{
					if (!Utils.IsNullOrEmpty(_emitterData.FrameArray))
					{
						for (var i = 0; i < _emitterData.FrameArray.Length; i++)
						{
							if (i > 0)
							{
								arrayText += ",";
							}
							arrayText += _emitterData.FrameArray[i];
						}
						// The array {3,4,7} is joined into "3,4,7", the same comma-separated form
						// that OnFrameListChanged parses back.
						_textFieldFrameList.SetStringValue(arrayText, true);
					}
				}
				// Frame animation delay
				_textFieldAnimDelayFrom.UpdateValue((int)_emitterData.AnimDuration.From);
				_textFieldAnimDelayTo.UpdateValue((int)_emitterData.AnimDuration.To);
				// Count
				_textFieldCountFrom.UpdateValue(_emitterData.CountRange.From);
				_textFieldCountTo.UpdateValue(_emitterData.CountRange.To);
				// Life time
				_textFieldLifeTimeFrom.UpdateValue(_emitterData.LifeTimeRange.From);
				_textFieldLifeTimeTo.UpdateValue(_emitterData.LifeTimeRange.To);
				// Delay
				_textFieldDelayFrom.UpdateValue(_emitterData.DelayRange.From);
				_textFieldDelayTo.UpdateValue(_emitterData.DelayRange.To);
				_textFieldBeginDelayFrom.UpdateValue(_emitterData.BeginDelayRange.From);
				_textFieldBeginDelayTo.UpdateValue(_emitterData.BeginDelayRange.To);
				// Loop
				_textFieldLoopFrom.UpdateValue(_emitterData.LoopCountRange.From);
				_textFieldLoopTo.UpdateValue(_emitterData.LoopCountRange.To);
				_textFieldAngleFrom.UpdateValue(_emitterData.RotationRange.From);
				_textFieldAngleTo.UpdateValue(_emitterData.RotationRange.To);
				_textFieldRotationSpeedFrom.UpdateValue(_emitterData.RotationSpeedRange.From);
				_textFieldRotationSpeedTo.UpdateValue(_emitterData.RotationSpeedRange.To);
				_textFieldAlphaFrom.UpdateValue(_emitterData.StartAlphaRange.From);
				_textFieldAlphaTo.UpdateValue(_emitterData.StartAlphaRange.To);
				_textFieldBlendFactor.UpdateValue(_emitterData.BlendFactor);
				_comboBlendMode.ChooseIntValue((int)_emitterData.BlendMode);
				_textFieldLightFactor.UpdateValue(_emitterData.LightFactor);
				// Arc selects item 1 and any other shape selects 0, matching the "1" test in
				// OnComboValueChanged.
				if (_emitterData.OffsetShape == ParticleEmitterShapeEnum.Arc)
				{
					_comboOffsetShape.ChooseIntValue(1);
				}
				else
				{
					_comboOffsetShape.ChooseIntValue(0);
				}
				// The combos are selected from the data with the same int values they were built
				// with. Booleans map false to 0 and true to 1.
				_comboStrip.ChooseIntValue(_emitterData.IsStripLine ? 1 : 0);
				_comboSpace.ChooseIntValue((int)_emitterData.Space);
				_comboSortMode.ChooseIntValue((int)_emitterData.SortMode);
				_comboRotationMode.ChooseIntValue((int)_emitterData.RotationMode);
				_comboTransformMode.ChooseIntValue((int)_emitterData.TransformationMode);
				_comboColorMode.ChooseIntValue((int)_emitterData.ColorMode);
				_comboScaleMode.ChooseIntValue((_emitterData.UseParentScale == false) ? 0 : 1);
				_comboUseVeloToRotation.ChooseIntValue((_emitterData.UseVelocityXToRotationDirection == false) ? 0 : 1);
				_comboDestroyOnLeft.ChooseIntValue((_emitterData.DestroyOnLeftEdge == false) ? 0 : 1);
				_comboDestroyMode.ChooseIntValue((int)_emitterData.DestroyMode);
				_comboCompensateLevelScrolling.ChooseIntValue((int)_emitterData.CompensateLevelScrollingMode);
				_comboSpreadModeX.ChooseIntValue(_emitterData.SpreadModeX);
				_comboSpreadModeY.ChooseIntValue(_emitterData.SpreadModeY);
				_comboFlipModeH.ChooseIntValue(_emitterData.FlipHorizontal);
				_comboFlipModeV.ChooseIntValue(_emitterData.FlipVertical);
				// The offsets are shown truncated to int, for example -3.8 as -3, while
				// OnValueChanged reads them back as floats.
				_textFieldOffsetFromX.UpdateValue((int)_emitterData.OffsetRange.FromX);
				_textFieldOffsetFromY.UpdateValue((int)_emitterData.OffsetRange.FromY);
				_textFieldOffsetToX.UpdateValue((int)_emitterData.OffsetRange.ToX);
				_textFieldOffsetToY.UpdateValue((int)_emitterData.OffsetRange.ToY);
				// With X = Y, the Y scale fields are hidden and to X moves from 204 to 155 without
				// a label, so the row reads "Scale: fromX toX". Otherwise the four-field layout
				// with its "-" separator is restored.
				if (_emitterData.SameScaleXY)
				{
					_comboSameScaleXY.ChooseValue("1");
					_textFieldScaleFromY.IsVisible = false;
					_textFieldScaleToY.IsVisible = false;
					_textFieldScaleToX.Position.X = TEXT_X_4[1];
					_textFieldScaleToX.LabelWidth = 0;
					_textFieldScaleToX.Label = null;
				}
				else
				{
					_comboSameScaleXY.ChooseValue("0");
					_textFieldScaleFromY.IsVisible = true;
					_textFieldScaleToY.IsVisible = true;
					_textFieldScaleToX.Position.X = TEXT_X_4[2];
					_textFieldScaleToX.LabelWidth = LABEL_WIDTH_SHORT;
					_textFieldScaleToX.Label = "-";
				}
				// All four values are pushed even when the Y fields are hidden, so they are
				// correct again as soon as X <> Y is chosen.
				_textFieldScaleFromX.UpdateValue(_emitterData.ScaleRange.FromX);
				_textFieldScaleFromY.UpdateValue(_emitterData.ScaleRange.FromY);
				_textFieldScaleToX.UpdateValue(_emitterData.ScaleRange.ToX);
				_textFieldScaleToY.UpdateValue(_emitterData.ScaleRange.ToY);
				// Range-based modes show all four velocity fields; the radial modes hide the Y
				// fields and move to X to 155, as in the scale row. A mode not listed in either
				// group leaves the layout as the previous frame set it.
				switch(_emitterData.VelocityMode)
				{
					case VelocityMode.Range:
					case VelocityMode.ParentRange:
					case VelocityMode.ParentVelocityAngle:
						_textFieldVelocityFromY.IsVisible = true;
						_textFieldVelocityToY.IsVisible = true;
						_textFieldVelocityToX.Position.X = TEXT_X_4[2];
						_textFieldVelocityToX.LabelWidth = LABEL_WIDTH_SHORT;
						_textFieldVelocityToX.Label = "-";
						break;
					case VelocityMode.Radial:
					case VelocityMode.ParentRadial:
						_textFieldVelocityFromY.IsVisible = false;
						_textFieldVelocityToY.IsVisible = false;
						_textFieldVelocityToX.Position.X = TEXT_X_4[1];
						_textFieldVelocityToX.LabelWidth = 0;
						_textFieldVelocityToX.Label = null;
						break;
				}
				_comboVelocityMode.ChooseIntValue((int)_emitterData.VelocityMode);
				_textFieldVelocityFromX.UpdateValue(_emitterData.VelocityRange.FromX);
				_textFieldVelocityFromY.UpdateValue(_emitterData.VelocityRange.FromY);
				_textFieldVelocityToX.UpdateValue(_emitterData.VelocityRange.ToX);
				_textFieldVelocityToY.UpdateValue(_emitterData.VelocityRange.ToY);
				_textFieldForceFromX.UpdateValue(_emitterData.ForceRange.FromX);
				_textFieldForceFromY.UpdateValue(_emitterData.ForceRange.FromY);
				_textFieldForceToX.UpdateValue(_emitterData.ForceRange.ToX);
				_textFieldForceToY.UpdateValue(_emitterData.ForceRange.ToY);
				_textParentVelocityFactor.UpdateValue(_emitterData.ParentVelocityFactor);
				_textFieldPrewarmRepeatCount.UpdateValue(_emitterData.PrewarmRepeatCount);
				_textFieldPrewarmTime.UpdateValue(_emitterData.PrewarmTime);
				// The title shows the emitter data's id.
				TitleText = string.Format("{0}", _emitterData.Id);
			}
			else
			{
				// Only the title changes here; the controls keep the last values shown and the
				// handlers still write to the previous emitter, if there was one.
				TitleText = "- no emitter -";
			}
		}

		/// <summary>
		/// Uses the same enabled and off guard as Update; a minimized panel is still drawn by the
		/// base class.
		/// </summary>
		public override void Draw()
		{
			if (!IsEnabled || IsOff)
			{
				return;
			}
			base.Draw();
		}
	}
}
