/*
 * Shows a timeline editor for the current particle emitter's data, with four horizontal bands
 * (color, alpha, scale, velocity) that map the time area's width onto a 0..1 lifetime. Each
 * time-function key in the emitter data gets a marker object drawn in its band. Update reads the
 * cursor into _cursorTime, moves a dragged key between its neighbours, refreshes markers when the
 * editor's current emitter changes and works out which band is hovered. ParseInput uses that
 * hovered band to insert a new key on the Insert key, and Draw paints the grid, labels, markers
 * and the insert guide.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.Editor {
	public class PanelEmitterTime : Panel {
		/// <summary>
		/// Panel-local area holding the time axis: X and Width turn cursor X into a 0..1 time, and
		/// Y and Height bound the bands and grid. The constructor sets it to (80, 24, 850, 198).
		/// </summary>
		public Rectangle TimeAreaRect;

		/// <summary>
		/// Panel-local Y of each band's top, and each band runs to the next one's top: RGB spans
		/// 50..114, alpha 114..138, scale 138..182, and velocity runs from 182 to the time area's
		/// bottom at 222.
		/// </summary>
		static int LINE_RGB_Y = 50;
		static int LINE_ALPHA_Y = LINE_RGB_Y + 64;
		static int LINE_SCALE_Y = LINE_ALPHA_Y + 24;
		static int LINE_VELOCITY_Y = LINE_SCALE_Y + 44;

		/// <summary>
		/// Horizontal pixel shift subtracted from the cursor when computing _cursorTime; it is
		/// public and is not assigned within this class.
		/// </summary>
		public Vector2 DragOffset;

		static Color COLOR_TIME_LINE_CAPTION = new Color(150, 150, 150, 200);
		static Color COLOR_LABEL = new Color(200, 255, 255);
		static Color COLOR_LABEL_DISABLED = new Color(100, 155, 155, 200);

		/// <summary>
		/// Marker objects built from the emitter data's time-function keys; these lists are null
		/// until the first DestroyAllValues call creates them.
		/// </summary>
		List<EmitterTimeFloatValue> _valueListAlpha;
		List<EmitterTimeRGBValue> _valueListRGB;
		List<EmitterTimeVector2Value> _valueListScale;
		List<EmitterTimeVector2Value> _valueListVelocity;

		/// <summary>
		/// Cursor position along the time axis, clamped to 0..1 and recomputed each Update; both
		/// drag moves and key insertion read it.
		/// </summary>
		float _cursorTime;

		ParticleEmitter _emitter;
		ParticleEmitterData _emitterData;

		/// <summary>
		/// Key being dragged, set by OnFunctionMousePresed and cleared in Update as soon as the
		/// left mouse button is up.
		/// </summary>
		TimeFunctionValue _draggedTimeFunction;
		/// <summary>
		/// Key whose marker reports IsSelected this frame; reset to null in each Update before
		/// markers are polled, so a selection in the last polled list wins.
		/// </summary>
		TimeFunctionValue _selectedTimeFunctionValue;

		/// <summary>
		/// Band under the cursor, chosen at the end of each Update; None when the cursor is outside
		/// every band.
		/// </summary>
		EmitterTimeFunctionEnum _insertFunction;

		/// <summary>
		/// Insertion needs this panel to be the editor's selected panel, with no key dragged or
		/// selected and the cursor over a band. Update's cursor text and Draw's guide line both
		/// check it, so they agree with ParseInput.
		/// </summary>
		public bool CanInsert {
			get {
				return this == Editor.SelectedPanel && _draggedTimeFunction == null && _selectedTimeFunctionValue == null && _insertFunction != EmitterTimeFunctionEnum.None;
			}
		}

		public PanelEmitterTime(Editor editor, int x, int y, int width, int height) : base(editor, x, y, width, height) {
			TimeAreaRect = new Rectangle(80, 24, 850, 198);
		}

		/// <summary>
		/// Destroys every marker and empties all four lists, creating any list that is still null.
		/// After it returns, all four lists exist and are empty, which BuildFunctionLines relies on
		/// when it adds to them.
		/// </summary>
		void DestroyAllValues() {
			if( _valueListRGB != null ) {
				foreach( EmitterTimeRGBValue item in _valueListRGB ) {
					item.Destroy();
				}
				_valueListRGB.Clear();
			} else {
				_valueListRGB = new List<EmitterTimeRGBValue>();
			}

			if( _valueListAlpha != null ) {
				foreach( EmitterTimeFloatValue item in _valueListAlpha ) {
					item.Destroy();
				}
				_valueListAlpha.Clear();
			} else {
				_valueListAlpha = new List<EmitterTimeFloatValue>();
			}

			if( _valueListScale != null ) {
				foreach( EmitterTimeVector2Value item in _valueListScale ) {
					item.Destroy();
				}
				_valueListScale.Clear();
			} else {
				_valueListScale = new List<EmitterTimeVector2Value>();
			}

			if( _valueListVelocity != null ) {
				foreach( EmitterTimeVector2Value item in _valueListVelocity ) {
					item.Destroy();
				}
				_valueListVelocity.Clear();
			} else {
				_valueListVelocity = new List<EmitterTimeVector2Value>();
			}
		}

		/// <summary>
		/// Called when a key's marker is pressed: starts dragging that key, puts the editor into
		/// component-move drag mode and clears keyboard focus. Update ends the drag once the left
		/// button is released.
		/// </summary>
		public void OnFunctionMousePresed(TimeFunctionValue tf) {
			_draggedTimeFunction = tf;
			Editor.DragAction = DragAction.MovePanelComponent;
			Editor.SetFocusComponent(null);
		}
		/// <summary>
		/// Recreates all markers from the current emitter data. Old markers are destroyed first,
		/// each key gets a marker at its band's Y, and null key lists are skipped. With no emitter
		/// data the lists stay empty.
		/// </summary>
		void BuildFunctionLines() {
			DestroyAllValues();

			if( _emitterData == null ) {
				return;
			}

			if( _emitterData.TimeFunctionColorList != null ) {
				foreach( TimeFunctionColor item in _emitterData.TimeFunctionColorList ) {
					EmitterTimeRGBValue etrgb = new EmitterTimeRGBValue(this, item);
					etrgb.Position.Y = LINE_RGB_Y;
					_valueListRGB.Add(etrgb);
				}
			}

			if( _emitterData.TimeFunctionAlphaList != null ) {
				foreach( TimeFunctionFloat item in _emitterData.TimeFunctionAlphaList ) {
					EmitterTimeFloatValue etfv = new EmitterTimeFloatValue(this, item);
					etfv.Position.Y = LINE_ALPHA_Y;
					_valueListAlpha.Add(etfv);
				}
			}

			if( _emitterData.TimeFunctionScaleList != null ) {
				foreach( TimeFunctionVector2 item in _emitterData.TimeFunctionScaleList ) {
					EmitterTimeVector2Value etfv = new EmitterTimeVector2Value(this, item);
					etfv.Position.Y = LINE_SCALE_Y;
					etfv.LineColor = new Color(0, 255, 0, 150);
					etfv.SetToolTip("Scale");
					_valueListScale.Add(etfv);
				}
			}

			if( _emitterData.TimeFunctionVelocityList != null ) {
				foreach( TimeFunctionVector2 item in _emitterData.TimeFunctionVelocityList ) {
					EmitterTimeVector2Value etfv = new EmitterTimeVector2Value(this, item);
					etfv.Position.Y = LINE_VELOCITY_Y;
					etfv.LineColor = new Color(0, 100, 255, 150);
					// Only velocity markers call SetLimits; scale markers keep the marker type's
					// own limits.
					etfv.SetLimits(-999, 999, 0, 100);
					etfv.SetToolTip("Velocity");
					_valueListScale.Add(etfv);
				}
			}
		}
		/// <summary>
		/// Rebuilds markers only when the data object itself changes, so calling it every frame
		/// from Update is cheap. Edits to the same object's key lists need an explicit
		/// BuildFunctionLines call, as ParseInput makes. Passing null clears all markers.
		/// </summary>
		void SetEmmiterData(ParticleEmitterData emitterData) {
			if( emitterData != _emitterData ) {
				_emitterData = emitterData;				
				BuildFunctionLines();
			}
		}

		/// <summary>
		/// Passes the alpha key list by reference to ParticleEmitterData.BuildTimeFunctionFloat, so
		/// the field itself may be replaced; does nothing without emitter data. The three methods
		/// below do the same for RGB, scale and velocity.
		/// </summary>
		public void BuildAlphaValues() {
			if( _emitterData != null ) {
				ParticleEmitterData.BuildTimeFunctionFloat(ref _emitterData.TimeFunctionAlphaList);
			}
		}
		public void BuildRGBValues() {
			if( _emitterData != null ) {
				ParticleEmitterData.BuildTimeFunctionColor(ref _emitterData.TimeFunctionColorList);
			}
		}
		public void BuildScaleValues() {
			if( _emitterData != null ) {
				ParticleEmitterData.BuildTimeFunctionVector2(ref _emitterData.TimeFunctionScaleList);
			}
		}
		public void BuildVelocityValues() {
			if( _emitterData != null ) {
				ParticleEmitterData.BuildTimeFunctionVector2(ref _emitterData.TimeFunctionVelocityList);
			}
		}

		/// <summary>
		/// Moves the dragged key to the cursor time, keeping it within 0..1 and at least 0.05 from
		/// its neighbours in its own list. Example: neighbours at 0.30 and 0.60 give min 0.35 and
		/// max 0.55, so a cursor at 0.70 puts the key at 0.55. A first key keeps min 0 and a last
		/// key keeps max 1. The matching list is then rebuilt.
		/// </summary>
		void UpdateDragTimeFunction(float elapsedTime) {
			float min = 0;
			float max = 1;
			float cursorTime = _cursorTime;

			// find min and max for dragged time function value
			if( _draggedTimeFunction.GetType() == typeof(TimeFunctionFloat) ) {
				TimeFunctionFloat tfloat = _draggedTimeFunction as TimeFunctionFloat;
				int idx = tfloat.MyList.IndexOf(tfloat);

				if( idx > 0 ) {
					min = System.Math.Max(0, tfloat.MyList[idx - 1].StartTime + 0.05f);
				}

				if( idx < tfloat.MyList.Count - 1 ) {
					max = System.Math.Min(1, tfloat.MyList[idx + 1].StartTime - 0.05f);
				}				

				_draggedTimeFunction.StartTime = Utils.Clamp(cursorTime, min, max);		
				BuildAlphaValues();
			}

			if( _draggedTimeFunction.GetType() == typeof(TimeFunctionVector2) ) {
				TimeFunctionVector2 vector2 = _draggedTimeFunction as TimeFunctionVector2;
				int idx = vector2.MyList.IndexOf(vector2);

				if( idx > 0 ) {
					min = System.Math.Max(0, vector2.MyList[idx - 1].StartTime + 0.05f);
				}

				if( idx < vector2.MyList.Count - 1 ) {
					max = System.Math.Min(1, vector2.MyList[idx + 1].StartTime - 0.05f);
				}

				_draggedTimeFunction.StartTime = Utils.Clamp(cursorTime, min, max);
				BuildScaleValues();   // we can only drag scale and velocity, both built by vector2 type
				BuildVelocityValues();
			}

			if( _draggedTimeFunction.GetType() == typeof(TimeFunctionColor) ) {
				TimeFunctionColor tfcol = _draggedTimeFunction as TimeFunctionColor;
				int idx = tfcol.MyList.IndexOf(tfcol);

				if( idx > 0 ) {
					min = System.Math.Max(0, tfcol.MyList[idx - 1].StartTime + 0.05f);
				}

				if( idx < tfcol.MyList.Count - 1 ) {
					max = System.Math.Min(1, tfcol.MyList[idx + 1].StartTime - 0.05f);
				}

				_draggedTimeFunction.StartTime = Utils.Clamp(cursorTime, min, max);
				BuildRGBValues();
			}
		}

		/// <summary>
		/// When insertion is allowed and Insert is pressed, adds a key at _cursorTime to the
		/// hovered band's list with a default value: white, alpha 1, or 1,1 for scale and velocity.
		/// It then rebuilds that list and recreates all markers, since SetEmmiterData would not
		/// rebuild for the same data object.
		/// </summary>
		public override void ParseInput() {
			base.ParseInput();

			if( _emitterData != null ) {
				if( CanInsert ) {
					if( GameInput.SystemKeyPressed(Microsoft.Xna.Framework.Input.Keys.Insert) ) {
						Editor.SetFocusComponent(null);

						switch( _insertFunction ) {
							case EmitterTimeFunctionEnum.RGB:
								_emitterData.AddTimeFunctionRGB(_cursorTime, 255, 255, 255);
								BuildRGBValues();
								BuildFunctionLines();
								break;

							case EmitterTimeFunctionEnum.Alpha:
								_emitterData.AddTimeFunctionAlpha(_cursorTime, 1);
								BuildAlphaValues();
								BuildFunctionLines();
								break;

							case EmitterTimeFunctionEnum.Scale:
								_emitterData.AddTimeFunctionScale(_cursorTime, 1, 1);
								BuildScaleValues();
								BuildFunctionLines();
								break;

							case EmitterTimeFunctionEnum.Velocity:
								_emitterData.AddTimeFunctionVelocity(_cursorTime, 1, 1);
								BuildVelocityValues();
								BuildFunctionLines();
								break;
						}
					}
				}
			}
		}
		/// <summary>
		/// Per-frame order matters. The title is refreshed even while minimized. After that, the
		/// cursor time is computed, the drag is ended or advanced, and the markers are synced with
		/// and polled from the current emitter. The hovered band comes last, so CanInsert at the
		/// end sees this frame's selection and band.
		/// </summary>
		public override void Update(float elapsedTime) {
			if( !IsEnabled || IsOff ) { return; }

			base.Update(elapsedTime);

			if( Editor.CurrentObject != null && Editor.CurrentObject.Emitter != null ) {
				this.TitleText = string.Format("{0} ({1})",Editor.CurrentObject.Emitter.Data.Id,Editor.CurrentObject.Emitter.Data.FileName);
			} else {
				this.TitleText = null;
			}

			if( IsMinimized ) { return; }

			// Example: panel X 100, cursor X 605 and no DragOffset give (605 - 100 - 80) / 850 =
			// 0.5; positions beyond either end of the axis clamp to 0 or 1.
			_cursorTime = Utils.Clamp((Editor.Cursor.Position.X - this.Position.X - TimeAreaRect.X - DragOffset.X) / TimeAreaRect.Width, 0, 1);

			_selectedTimeFunctionValue = null;

			// Releasing the left button ends the drag before the drag step runs, so a key never
			// moves on a frame where the button is up.
			if( !GameInput.MouseDown(GameInput.MouseButton.Left) ) {
				_draggedTimeFunction = null;
			}

			if( _draggedTimeFunction != null ) {
				UpdateDragTimeFunction(elapsedTime);
			}

			if( Editor.CurrentObject != null && Editor.CurrentObject.Emitter != null ) {
				_emitter = Editor.CurrentObject.Emitter;
				SetEmmiterData(_emitter.Data);

				if( _valueListAlpha != null ) {
					// Markers flagged IsDestroyed are pruned before each list is updated and
					// polled for selection.
					_valueListAlpha.RemoveAll( v => v.IsDestroyed );
					foreach( EmitterTimeFloatValue item in _valueListAlpha ) {
						item.Update(elapsedTime);

						if( item.IsSelected ) {
							_selectedTimeFunctionValue = item.TimeFunctionValue;
						}
					}
				}
				if( _valueListRGB != null ) {
					_valueListRGB.RemoveAll( v => v.IsDestroyed );
					foreach( EmitterTimeRGBValue item in _valueListRGB ) {
						item.Update(elapsedTime);

						if( item.IsSelected ) {
							_selectedTimeFunctionValue = item.TimeFunctionValue;
						}
					}
				}

				if( _valueListScale != null ) {
					_valueListScale.RemoveAll( v => v.IsDestroyed );
					foreach( EmitterTimeVector2Value item in _valueListScale ) {
						item.Update(elapsedTime);

						if( item.IsSelected ) {
							_selectedTimeFunctionValue = item.TimeFunctionValue;
						}
					}
				}

				if( _valueListVelocity != null ) {
					_valueListVelocity.RemoveAll( v => v.IsDestroyed );
					foreach( EmitterTimeVector2Value item in _valueListVelocity ) {
						item.Update(elapsedTime);

						if( item.IsSelected ) {
							_selectedTimeFunctionValue = item.TimeFunctionValue;
						}
					}
				}
			} else {
				SetEmmiterData(null);
			}

			// Band hit tests use the time area's X and width and each band's Y range, checked top
			// to bottom so the first match wins. The velocity band reaches the time area's bottom,
			// 24 + 198 - 182 = 40 px high.
			Vector2 rectPos = new Vector2(Position.X + TimeAreaRect.X, Position.Y + TimeAreaRect.Y);

			if( Editor.Cursor.IsInRect(rectPos.X, this.Position.Y + LINE_RGB_Y, TimeAreaRect.Width, LINE_ALPHA_Y - LINE_RGB_Y) ) {
				_insertFunction = EmitterTimeFunctionEnum.RGB;
			} else
			if( Editor.Cursor.IsInRect(rectPos.X, this.Position.Y + LINE_ALPHA_Y, TimeAreaRect.Width, LINE_SCALE_Y - LINE_ALPHA_Y) ) {
				_insertFunction = EmitterTimeFunctionEnum.Alpha;
			} else
			if( Editor.Cursor.IsInRect(rectPos.X, this.Position.Y + LINE_SCALE_Y, TimeAreaRect.Width, LINE_VELOCITY_Y - LINE_SCALE_Y) ) {
				_insertFunction = EmitterTimeFunctionEnum.Scale;
			} else
			if( Editor.Cursor.IsInRect(rectPos.X, this.Position.Y + LINE_VELOCITY_Y, TimeAreaRect.Width, TimeAreaRect.Y + TimeAreaRect.Height - LINE_VELOCITY_Y) ) {
				_insertFunction = EmitterTimeFunctionEnum.Velocity;
			} else {
				_insertFunction = EmitterTimeFunctionEnum.None;
			}

			if( CanInsert ) {
				// Shows the insert time as a truncated whole percent: 0.499 shows 49.
				Editor.Cursor.Text = string.Format("Insert at {0} %", (int) (_cursorTime * 100));
			}
		}

		/// <summary>
		/// Draws in layers: grid, band labels, separators, then markers, velocity first and RGB
		/// last, so later lists draw on top. Next come the 0..100 captions and, when insertion is
		/// allowed, a vertical guide through the hovered band.
		/// </summary>
		public override void Draw() {
			if( !IsEnabled || IsOff ) { return; }

			base.Draw();

			if( IsMinimized ) { return; }

			DrawBegin();

			// Pending triangle and line draws are flushed before LineBatch is restarted with
			// non-premultiplied blending.
			Editor.TriangleBatch.Flush();
			Editor.LineBatch.Flush();

			float y = Position.Y + TimeAreaRect.Y + 20;
			
			Editor.LineBatch.Begin(Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied, Matrix.Identity);
			// Five grid lines at quarter steps. Width / 4 is integer division, so a width of 850
			// puts them at offsets 0, 212, 424, 636 and 848, while the captions below sit at 212,
			// 425, 637.5 and 850.
			for( int i = 0; i < 5; i++ ) {
				Vector2 pos = new Vector2(Position.X + TimeAreaRect.X + i * (TimeAreaRect.Width / 4), y);
				Editor.LineBatch.DrawLine(pos, new Vector2(pos.X, pos.Y + TimeAreaRect.Height - 20), new Color(60, 60, 70, 100));
			}
			Editor.LineBatch.Flush();

			Color c;

			// A band label is yellow while hovered, bright while its key list has entries, and
			// dimmed when the list is null or empty or no emitter data is set.
			if( _insertFunction == EmitterTimeFunctionEnum.RGB ) {
				c = new Color(255, 255, 0);
			} else {
				c = (_emitterData != null && !Utils.IsNullOrEmpty(_emitterData.TimeFunctionColorList)) ? COLOR_LABEL : COLOR_LABEL_DISABLED;
			}

			Editor.Font.Write(Editor.SpriteBatch, "      R:", Position.X + 6, Position.Y + LINE_RGB_Y, c, TextAlign.Left, 100);
			Editor.Font.Write(Editor.SpriteBatch, "Color G:", Position.X + 6, Position.Y + LINE_RGB_Y + 20, c, TextAlign.Left, 100);
			Editor.Font.Write(Editor.SpriteBatch, "      B:", Position.X + 6, Position.Y + LINE_RGB_Y + 40, c, TextAlign.Left, 100);


			if( _insertFunction == EmitterTimeFunctionEnum.Alpha ) {
				c = new Color(255, 255, 0);
			} else {
				c = (_emitterData != null && !Utils.IsNullOrEmpty(_emitterData.TimeFunctionAlphaList)) ? COLOR_LABEL : COLOR_LABEL_DISABLED;
			}
			Editor.Font.Write(Editor.SpriteBatch, "Alpha  :", Position.X + 6, Position.Y + LINE_ALPHA_Y, c, TextAlign.Left, 100);


			if( _insertFunction == EmitterTimeFunctionEnum.Scale ) {
				c = new Color(255, 255, 0);
			} else {
				c = (_emitterData != null && !Utils.IsNullOrEmpty(_emitterData.TimeFunctionScaleList)) ? COLOR_LABEL : COLOR_LABEL_DISABLED;
			}

			Editor.Font.Write(Editor.SpriteBatch, "      X:", Position.X + 6, Position.Y + LINE_SCALE_Y, c, TextAlign.Left, 100);
			Editor.Font.Write(Editor.SpriteBatch, "Scale", Position.X + 6, Position.Y + LINE_SCALE_Y + 10, c, TextAlign.Left, 100);
			Editor.Font.Write(Editor.SpriteBatch, "      Y:", Position.X + 6, Position.Y + LINE_SCALE_Y + 20, c, TextAlign.Left, 100);


			if( _insertFunction == EmitterTimeFunctionEnum.Velocity ) {
				c = new Color(255, 255, 0);
			} else {
				c = (_emitterData != null && !Utils.IsNullOrEmpty(_emitterData.TimeFunctionVelocityList)) ? COLOR_LABEL : COLOR_LABEL_DISABLED;
			}

			Editor.Font.Write(Editor.SpriteBatch, "      X:", Position.X + 6, Position.Y + LINE_VELOCITY_Y, c, TextAlign.Left, 100);
			Editor.Font.Write(Editor.SpriteBatch, "Speed", Position.X + 6, Position.Y + LINE_VELOCITY_Y + 10, c, TextAlign.Left, 100);
			Editor.Font.Write(Editor.SpriteBatch, "      Y:", Position.X + 6, Position.Y + LINE_VELOCITY_Y + 20, c, TextAlign.Left, 100);

			// Separators run 4 px above each band top and along the time area's bottom, from the
			// panel's left edge to the axis's right end.
			Vector2 points = new Vector2(Position.X + 2, Position.Y + LINE_RGB_Y - 4);
			Color lineColor = new Color(50, 50, 50, 150);
			Editor.LineBatch.DrawLine(points, new Vector2(Position.X + TimeAreaRect.X + TimeAreaRect.Width, points.Y), lineColor);
			points.Y = Position.Y + LINE_ALPHA_Y - 4;
			Editor.LineBatch.DrawLine(points, new Vector2(Position.X + TimeAreaRect.X + TimeAreaRect.Width, points.Y), lineColor);
			points.Y = Position.Y + LINE_SCALE_Y - 4;
			Editor.LineBatch.DrawLine(points, new Vector2(Position.X + TimeAreaRect.X + TimeAreaRect.Width, points.Y), lineColor);
			points.Y = Position.Y + LINE_VELOCITY_Y - 4;
			Editor.LineBatch.DrawLine(points, new Vector2(Position.X + TimeAreaRect.X + TimeAreaRect.Width, points.Y), lineColor);
			points.Y = Position.Y + TimeAreaRect.Y + TimeAreaRect.Height;
			Editor.LineBatch.DrawLine(points, new Vector2(Position.X + TimeAreaRect.X + TimeAreaRect.Width, points.Y), lineColor);

			if( _valueListVelocity != null ) {
				foreach( EmitterTimeVector2Value item in _valueListVelocity ) {
					item.Draw();
				}
			}

			if( _valueListScale != null ) {
				foreach( EmitterTimeVector2Value item in _valueListScale ) {
					item.Draw();
				}
			}

			if( _valueListAlpha != null ) {
				foreach( EmitterTimeFloatValue item in _valueListAlpha ) {
					item.Draw();
				}
			}

			if( _valueListRGB != null ) {
				foreach( EmitterTimeRGBValue item in _valueListRGB ) {
					item.Draw();
				}
			}

			float timeY = Position.Y + TimeAreaRect.Y;

			Editor.Font.Write(Editor.SpriteBatch, "0", Position.X + TimeAreaRect.X, timeY, COLOR_TIME_LINE_CAPTION, TextAlign.Center, 0);
			Editor.Font.Write(Editor.SpriteBatch, "25", Position.X + TimeAreaRect.X + TimeAreaRect.Width / 4, timeY, COLOR_TIME_LINE_CAPTION, TextAlign.Center, 0);
			Editor.Font.Write(Editor.SpriteBatch, "50", Position.X + TimeAreaRect.X + TimeAreaRect.Width / 2, timeY, COLOR_TIME_LINE_CAPTION, TextAlign.Center, 0);
			Editor.Font.Write(Editor.SpriteBatch, "75", Position.X + TimeAreaRect.X + TimeAreaRect.Width * 0.75f, timeY, COLOR_TIME_LINE_CAPTION, TextAlign.Center, 0);
			Editor.Font.Write(Editor.SpriteBatch, "100", Position.X + TimeAreaRect.X + TimeAreaRect.Width, timeY, COLOR_TIME_LINE_CAPTION, TextAlign.Center, 0);
			

			// The guide starts 20 px below the time area's top and ends 4 px above the next band,
			// or at the time area's bottom for velocity.
			if( CanInsert ) {
				switch( _insertFunction ) {
					case EmitterTimeFunctionEnum.RGB:
						Editor.LineBatch.DrawLine(new Vector2(Editor.Cursor.Position.X, y), new Vector2(Editor.Cursor.Position.X, Position.Y + LINE_ALPHA_Y - 4), new Color(255, 255, 0, 100));
						break;
					case EmitterTimeFunctionEnum.Alpha:
						Editor.LineBatch.DrawLine(new Vector2(Editor.Cursor.Position.X, y), new Vector2(Editor.Cursor.Position.X, Position.Y + LINE_SCALE_Y - 4), new Color(255, 255, 0, 100));
						break;
					case EmitterTimeFunctionEnum.Scale:
						Editor.LineBatch.DrawLine(new Vector2(Editor.Cursor.Position.X, y), new Vector2(Editor.Cursor.Position.X, Position.Y + LINE_VELOCITY_Y - 4), new Color(255, 255, 0, 100));
						break;
					case EmitterTimeFunctionEnum.Velocity:
						Editor.LineBatch.DrawLine(new Vector2(Editor.Cursor.Position.X, y), new Vector2(Editor.Cursor.Position.X, Position.Y + TimeAreaRect.Y + TimeAreaRect.Height), new Color(255, 255, 0, 100));
						break;
				}
			}
			DrawEnd();
		}
	}
}
