/*
 * Lists the current object's part hierarchy as indented rows, each with a button that makes that
 * part current and a checkbox that mirrors its IsEnabled flag. SetMainObject tears the rows down
 * and rebuilds them depth-first from the main part, resizing the panel to fit. Update calls it
 * when the editor's current object has a different main part, and after Insert or Delete changes
 * the tree. Reload and Save act on the whole object.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SyreVel.Editor {
	/// <summary>
	/// Controls of one tree row; Destroy removes whichever of the two exist.
	/// </summary>
	class PartLine {
		public Button NameButton;
		public Checkbox EnabledCheckbox;
	 
		public void Destroy() {
			if( NameButton != null ) {
				NameButton.Destroy();
			}
			if( EnabledCheckbox != null ) {
				EnabledCheckbox.Destroy();
			}
		}
	}
	public class PanelGameObjectTree : Panel {
		GameObject  _mainObject;
		List<PartLine> _partLineList;

		Button _buttonSave;
		Button _buttonLoad;

		public PanelGameObjectTree(Editor editor, int x, int y, int width, int height) : base(editor, x, y, width, height) {
			_partLineList = new List<PartLine>();

			_buttonLoad = new Button(this);
			_buttonLoad.Caption = "Reload";
			_buttonLoad.Height = 24;
			_buttonLoad.FrameColor = new Color(200, 150, 210,200);
			_buttonLoad.Tooltip = "Reload whole object";

			_buttonLoad.OnClick += OnLoadButtonClick;

			_buttonSave = new Button(this);
			_buttonSave.Caption = "Save";
			_buttonSave.Height = 24;
			_buttonSave.FrameColor = new Color(200, 150, 210, 200);
			_buttonSave.Tooltip = "Save all emitters";

			_buttonSave.OnClick += OnSaveButtonClick;

			SetMainObject(null);
		}
		/// <summary>
		/// Old rows are destroyed, size is reset to 230 x 50 and the buttons hidden, then rows are
		/// added recursively. Only then are name buttons stretched to the final width and
		/// checkboxes placed beside them. Example: width 230 and a level-1 row at X 20 give a 180
		/// px button and a checkbox at X 202. Reload and Save end 30 px above the bottom, either
		/// side of centre.
		/// </summary>
		public void SetMainObject(GameObject go) {
			foreach( PartLine pl in _partLineList ) {
				pl.Destroy();
			}
			_partLineList.Clear();

			this.Width = 230;
			this.Height = 50;

			_buttonLoad.IsVisible = false;
			_buttonSave.IsVisible = false;

			if( go != null ) {
				_mainObject = go;
				this.TitleText = go.Id;
				AddPart(go, 0);
			} else {
				this.TitleText = "- no parts -";
				_mainObject = null;
			}

			foreach( PartLine pl in _partLineList ) {
				pl.NameButton.Width = (int) (this.Width - pl.NameButton.Position.X - 30);
				pl.EnabledCheckbox.Position = pl.NameButton.Position + new Vector2(pl.NameButton.Width + 2, 2);
			}

			_buttonLoad.Position.X = this.Width / 2 - _buttonSave.Width - 2;
			_buttonLoad.Position.Y = this.Height - 30;
			_buttonSave.Position.X = this.Width / 2 + 2;
			_buttonSave.Position.Y = _buttonLoad.Position.Y;
		}

		/// <summary>
		/// Saves the emitter data of this part, then recurses into every child in ChildList, so all
		/// emitters in the part tree get written.
		/// </summary>
		void SaveEmitterData(PartData partData) {
			if( partData != null ) {
				if( partData.EmitterData != null ) {
					partData.EmitterData.Save();
				}
				foreach( PartData pd in partData.ChildList ) {
					SaveEmitterData(pd);
				}
			}
		}
		void OnLoadButtonClick(Button btn) {
			Editor.ReloadCurrentObject();
		}
		void OnSaveButtonClick(Button btn) {
			if( _mainObject != null && _mainObject.PartData != null ) {
				SaveEmitterData(_mainObject.PartData);
			}
		}
		void OnPartButtonClick(Button btn) {
			Editor.SetCurrentObject(btn.UserData as GameObject);
		}
		void OnPartEnabledCheckboxClick(Checkbox checkbox) {
			(checkbox.UserData as GameObject).IsEnabled = checkbox.IsChecked;
		}
		/// <summary>
		/// Adds a row for go, then its back children followed by its front children one level
		/// deeper; a destroyed object and its subtree are skipped. Rows are 23 px apart from Y 30
		/// and indented 10 px per level, and width only grows past 230 from level 4 on (200 + 40).
		/// Height counts rows added before this one, so three rows end at 2 * 23 + 90 = 136.
		/// </summary>
		void AddPart(GameObject go, int level) {
			if( go.IsDestroyed ) {
				return;
			}

			Width = System.Math.Max(this.Width, 200 + level * 10);				// auto width
			Height = _partLineList.Count * 23 + 90;

			// show buttons
			_buttonLoad.IsVisible = true;
			_buttonSave.IsVisible = true;

			if( Position.Y < 0 ) {					// visible area
				Position.Y = 0;
			}

			PartLine partLine = new PartLine();

			Button btn = new Button(this);
			btn.UserData = go;
			btn.Caption = go.Id;
			btn.ForegroundColor = new Color(80, 200, 255);
			btn.FrameColor = new Color(150,110,160);
			btn.CaptionAlign = TextAlign.Left;
			btn.Height = 22;

			btn.OnClick += OnPartButtonClick;

			btn.Position = new Vector2(10 + level * 10, 30 + _partLineList.Count * 23);

			partLine.NameButton = btn;

			Checkbox chk = new Checkbox(this);
			chk.UserData = go;
			chk.Width = chk.Height = btn.Height - 4;
			chk.FrameColor = new Color(150, 110, 160);
			chk.ForegroundColor = new Color(170, 50, 255);
			chk.Tooltip = "Enable / disable part";

			chk.OnClick += OnPartEnabledCheckboxClick;

			partLine.EnabledCheckbox = chk;

			_partLineList.Add(partLine);

			if( go.ChildObjectListBack != null ) {
				foreach( GameObject item in go.ChildObjectListBack ) {
					AddPart(item, level + 1);
				}
			}

			if( go.ChildObjectListFront != null ) {
				foreach( GameObject item in go.ChildObjectListFront ) {
					AddPart(item, level + 1);
				}
			}			
		}
		public override void Update(float elapsedTime) {
			if( !IsEnabled || IsOff ) { return; }

			base.Update(elapsedTime);

			if( IsMinimized ) { return; }

			if( Editor.CurrentObject == null && _mainObject != null ) {
				SetMainObject(null);
			} else
			if( Editor.CurrentObject != null ) {
				// Rebuilds only when the current object's main part differs from the shown one;
				// otherwise the rows stay and only the highlight changes.
				if( _mainObject == null || Editor.CurrentObject.GetMainPart() != _mainObject ) {
					SetMainObject(Editor.CurrentObject.GetMainPart());
				}
			}

			bool needRefresh = false;


			foreach( PartLine partLine in _partLineList ) {
				Button btn = partLine.NameButton;

				if( (btn.UserData as  GameObject) == Editor.CurrentObject ) {
					btn.ValueColor = new Color(255, 200, 255);
				} else {
					btn.ValueColor = new Color(255, 100, 255);
				}

				// Caption is rebuilt each frame: [s] for a strip-line emitter, [e] for another
				// emitter, then (l) or (s) for positive or negative LightOrShadow.
				GameObject go = btn.UserData as GameObject;
				btn.Caption = go.Id;

				if( go.Emitter != null ) {
					if( go.Emitter.Data.IsStripLine ) {
						btn.Caption += " [s]";
					} else {
						btn.Caption += " [e]";
					}
				}

				if( go.PartData != null ) {
					if( go.PartData.LightOrShadow > 0 ) {
						btn.Caption += " (l)";
					} else
					if( go.PartData.LightOrShadow < 0 ) {
						btn.Caption += " (s)";
					}				
				}

				if( btn.IsSelected ) {

					GameObject selectedgo = btn.UserData as GameObject;

					// Insert adds a child named new_part on the selected part's layer, and Delete
					// hard-destroys the selected part. The loop breaks because the rows are
					// rebuilt below, so the remaining rows' checkboxes are not synced this frame.
					if( Editor.KeyPressed(Keys.Insert) ) {
						GameObject newpart = SyreVel.GameObject.CreateByPartDataSimple(new PartData("new_part"));

						newpart.SetLayer(selectedgo.MyLayer);
						selectedgo.AddChild(newpart);
						needRefresh = true;

						break;
					} else
					if( Editor.KeyPressed(Keys.Delete) ) {
						selectedgo.HardDestroy();
						needRefresh = true;

						break;
					}
				}

				// Checkbox follows IsEnabled every frame, so changes made elsewhere show up here.
				partLine.EnabledCheckbox.IsChecked = go.IsEnabled;
			}

			if( needRefresh ) {
				SetMainObject(_mainObject);
			}
		}
		public override void Draw() {
			base.Draw();
		}
	}
}
