using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Point = Microsoft.Xna.Framework.Point;

namespace SyreVel.Editor
{
    /// <summary>
    /// Toolbar panel
    /// </summary>
    public class PanelToolBar : Panel
    {
        Button _buttonToolNormal;
        Button _buttonToolPolygon;
        Button _buttonToolPath;
        Button _buttonToolEmitter;
        Button _buttonPhysic;
        Button _buttonColisoids;
        Button _buttonLights;
        Button _buttonLightMaps;
        Button _buttonSymbolMode;
        Button _buttonMinimalGizmo;
        Button _buttonBulletTime;
        Button _buttonSafeLine;
        Button _buttonStoreCameraPosition;

        SpriteAtlas _atlasButtonIcon;

       

        public PanelToolBar(Editor editor, int x, int y, int width, int height) : base(editor, x, y, width, height)
        {

        }


        public override void Init()
        {
            base.Init();
           
            Vector2 pos = new Vector2(2, 2 + this.TitleBarHeight);

            int buttonWidth = 32;
            int buttonHeight = 32;
            Vector2 buttonoffset = new Vector2(buttonWidth + 1, 0);
            Color backgroundColor = new Microsoft.Xna.Framework.Color(100, 100, 110);
            _atlasButtonIcon = GameCore.GlobalContent.GetSpriteAtlas("editor_button_symbol");

           

            // Tool normal
            _buttonToolNormal = new Button(this);
            _buttonToolNormal.Position = pos;
            _buttonToolNormal.Width = buttonWidth;
            _buttonToolNormal.Height = buttonHeight;
            _buttonToolNormal.BackgroundColor = backgroundColor;
            _buttonToolNormal.IconAtlas = _atlasButtonIcon;
            _buttonToolNormal.ShortcutKey = Keys.F1;
            _buttonToolNormal.ShortCutControl = false;
            _buttonToolNormal.Tooltip = string.Format("Tool normal [{0}]", _buttonToolNormal.ShortcutKey);
            _buttonToolNormal.OnClick += OnButonToolNormalClick;
            pos += buttonoffset;

            // Tool Polygon
            _buttonToolPolygon = new Button(this);
            _buttonToolPolygon.Position = pos;
            _buttonToolPolygon.Width = buttonWidth;
            _buttonToolPolygon.Height = buttonHeight;
            _buttonToolPolygon.BackgroundColor = backgroundColor;
            _buttonToolPolygon.IconAtlas = _atlasButtonIcon;
            _buttonToolPolygon.ShortcutKey = Keys.F2;
            _buttonToolPolygon.ShortCutControl = false;
            _buttonToolPolygon.Tooltip = string.Format("Tool polygon [{0}]", _buttonToolPolygon.ShortcutKey);
            _buttonToolPolygon.OnClick += OnButonToolPolygonClick;
            pos += buttonoffset;

            // Tool path
            _buttonToolPath = new Button(this);
            _buttonToolPath.Position = pos;
            _buttonToolPath.Width = buttonWidth;
            _buttonToolPath.Height = buttonHeight;
            _buttonToolPath.BackgroundColor = backgroundColor;
            _buttonToolPath.IconAtlas = _atlasButtonIcon;
            _buttonToolPath.ShortcutKey = Keys.F3;
            _buttonToolPath.ShortCutControl = false;
            _buttonToolPath.Tooltip = string.Format("Tool path[{0}]", _buttonToolPath.ShortcutKey);
            _buttonToolPath.OnClick += OnButonToolPathClick;
            pos += buttonoffset;

            // Tool emitter
            _buttonToolEmitter = new Button(this);
            _buttonToolEmitter.Position = pos;
            _buttonToolEmitter.Width = buttonWidth;
            _buttonToolEmitter.Height = buttonHeight;
            _buttonToolEmitter.BackgroundColor = backgroundColor;
            _buttonToolEmitter.IconAtlas = _atlasButtonIcon;
            _buttonToolEmitter.ShortcutKey = Keys.F4;
            _buttonToolEmitter.ShortCutControl = false;
            _buttonToolEmitter.Tooltip = string.Format("Tool emitter [{0}]", _buttonToolEmitter.ShortcutKey);
            _buttonToolEmitter.OnClick += OnButonToolEmitterClick;
            pos += buttonoffset;


            pos.X += 3;

            // Switch light
            _buttonLights = new Button(this);
            _buttonLights.Position = pos;
            _buttonLights.Width = buttonWidth;
            _buttonLights.Height = buttonHeight;
            _buttonLights.BackgroundColor = backgroundColor;
            _buttonLights.IconAtlas = _atlasButtonIcon;
            _buttonLights.ShortcutKey = Keys.F5;
            _buttonLights.ShortCutControl = false;
            _buttonLights.Tooltip = string.Format("Lights on / off [{0}]", _buttonLights.ShortcutKey);
            _buttonLights.OnClick += OnButonLightsClick;
            pos += buttonoffset;

            // Switch light maps
            _buttonLightMaps = new Button(this);
            _buttonLightMaps.Position = pos;
            _buttonLightMaps.Width = buttonWidth;
            _buttonLightMaps.Height = buttonHeight;
            _buttonLightMaps.BackgroundColor = backgroundColor;
            _buttonLightMaps.IconAtlas = _atlasButtonIcon;
            _buttonLightMaps.ShortcutKey = Keys.F5;
            _buttonLightMaps.ShortCutControl = true;
            _buttonLightMaps.Tooltip = string.Format("Show light maps [Ctrl + {0}]", _buttonLightMaps.ShortcutKey);
            _buttonLightMaps.OnClick += OnButonLightMapsClick;
            pos += buttonoffset;



            // Switch Physic
            _buttonPhysic = new Button(this);
            _buttonPhysic.Position = pos;
            _buttonPhysic.Width = buttonWidth;
            _buttonPhysic.Height = buttonHeight;
            _buttonPhysic.BackgroundColor = backgroundColor;
            _buttonPhysic.IconAtlas = _atlasButtonIcon;
            _buttonPhysic.ShortcutKey = Keys.F6;
            _buttonPhysic.ShortCutControl = false;
            _buttonPhysic.Tooltip = string.Format("Physics on / off [{0}]", _buttonPhysic.ShortcutKey);
            _buttonPhysic.OnClick += OnButonPhysicsClick;
            pos += buttonoffset;

           

            // Switch colisoids
            _buttonColisoids = new Button(this);
            _buttonColisoids.Position = pos;
            _buttonColisoids.Width = buttonWidth;
            _buttonColisoids.Height = buttonHeight;
            _buttonColisoids.BackgroundColor = backgroundColor;
            _buttonColisoids.IconAtlas = _atlasButtonIcon;
            _buttonColisoids.ShortcutKey = Keys.F6;
            _buttonColisoids.ShortCutControl = true;
            _buttonColisoids.Tooltip = string.Format("Show colisoids on / off [Ctrl + {0}]", _buttonColisoids.ShortcutKey);
            _buttonColisoids.OnClick += OnButonColisoidsClick;
            pos += buttonoffset;

         


            // Symbol mode switch
            _buttonSymbolMode = new Button(this);
            _buttonSymbolMode.Position = pos;
            _buttonSymbolMode.Width = buttonWidth;
            _buttonSymbolMode.Height = buttonHeight;
            _buttonSymbolMode.BackgroundColor = backgroundColor;
            _buttonSymbolMode.IconAtlas = _atlasButtonIcon;
            _buttonSymbolMode.ShortcutKey = Keys.G;
            _buttonSymbolMode.ShortCutControl = false;
            _buttonSymbolMode.Tooltip = string.Format("Symbol mode [{0}]", _buttonSymbolMode.ShortcutKey);
            _buttonSymbolMode.OnClick += OnButonSymbolModeClick;
            pos += buttonoffset;


            // Switch Minimal gizmo mode
            _buttonMinimalGizmo = new Button(this);
            _buttonMinimalGizmo.Position = pos;
            _buttonMinimalGizmo.Width = buttonWidth;
            _buttonMinimalGizmo.Height = buttonHeight;
            _buttonMinimalGizmo.BackgroundColor = backgroundColor;
            _buttonMinimalGizmo.IconAtlas = _atlasButtonIcon;
            _buttonMinimalGizmo.ShortcutKey = Keys.G;
            _buttonMinimalGizmo.ShortCutControl = true;
            _buttonMinimalGizmo.Tooltip = string.Format("Editor stuff on / off [Ctrl + {0}]", _buttonMinimalGizmo.ShortcutKey);
            _buttonMinimalGizmo.OnClick += OnButonMnimalGizmoClick;
            pos += buttonoffset;

            // Switch on/off bullet time
            _buttonBulletTime = new Button(this);
            _buttonBulletTime.Position = pos;
            _buttonBulletTime.Width = buttonWidth;
            _buttonBulletTime.Height = buttonHeight;
            _buttonBulletTime.BackgroundColor = backgroundColor;
            _buttonBulletTime.IconAtlas = _atlasButtonIcon;
          
            _buttonBulletTime.Tooltip = string.Format("Bullet time on / off [{0}]", _buttonBulletTime.ShortcutKey);
            _buttonBulletTime.OnClick += OnButtonBulletTimeLineClick;
            pos += buttonoffset;

            // Switch safe line mode
            _buttonSafeLine = new Button(this);
            _buttonSafeLine.Position = pos;
            _buttonSafeLine.Width = buttonWidth;
            _buttonSafeLine.Height = buttonHeight;
            _buttonSafeLine.BackgroundColor = backgroundColor;
            _buttonSafeLine.IconAtlas = _atlasButtonIcon;
            _buttonSafeLine.ShortcutKey = Keys.OemSemicolon;
            _buttonSafeLine.ShortCutControl = true;
            _buttonSafeLine.Tooltip = string.Format("Show safe line on / off [Ctrl + {0}]", _buttonSafeLine.ShortcutKey);
            _buttonSafeLine.OnClick += OnButtonSafeLineClick;
            pos += buttonoffset;

            // Switch store camera position
            _buttonStoreCameraPosition = new Button(this);
            _buttonStoreCameraPosition.Position = pos;
            _buttonStoreCameraPosition.Width = buttonWidth;
            _buttonStoreCameraPosition.Height = buttonHeight;
            _buttonStoreCameraPosition.BackgroundColor = backgroundColor;
            _buttonStoreCameraPosition.IconAtlas = _atlasButtonIcon;
            _buttonStoreCameraPosition.Tooltip = "Store camera position";
            _buttonStoreCameraPosition.OnClick += OnButtonStoreCameraPositionClick;


            Width = (int)(pos.X + buttonWidth + 12);
            Height = (int)(pos.Y + buttonHeight + 3);
        }

      


        void OnButonToolNormalClick(Button button)
        {
            Editor.SetTool(EditorToolEnum.Object);
        }


        void OnButonToolPolygonClick(Button button)
        {
            Editor.SetTool(EditorToolEnum.Polygon);
        }

        void OnButonToolPathClick(Button button)
        {
            if (Editor.CurrentTool == EditorToolEnum.Path)
            {
                Editor.ToolPath.ToggleMode();
            }
            Editor.SetTool(EditorToolEnum.Path);
        }

        void OnButonToolEmitterClick(Button button)
        {
            Editor.SetTool(EditorToolEnum.Emiter);
        }

        void OnButonLightsClick(Button button)
        {
            Options.IsLightsOn = !Options.IsLightsOn;
        }

        void OnButonPhysicsClick(Button button)
        {
            Editor.CurrentLevel.PhysicsPaused = !Editor.CurrentLevel.PhysicsPaused;
        }

        void OnButonColisoidsClick(Button button)
        {
            Options.ShowDebugPhysics = !Options.ShowDebugPhysics;
        }

        void OnButonSymbolModeClick(Button button)
        {
            Editor.MinimalGizmoMode = false;
            Editor.ShowAllSymbols = !Editor.ShowAllSymbols;
        }

        void OnButonMnimalGizmoClick(Button button)
        {
            Editor.MinimalGizmoMode = !Editor.MinimalGizmoMode;
        }

        void OnButtonSafeLineClick(Button button)
        {
            Editor.IsShowSafeLineEnabled = !Editor.IsShowSafeLineEnabled;
        }

        void OnButtonStoreCameraPositionClick(Button button)
        {
            Editor.IsStoreCameraPositionEnabled = !Editor.IsStoreCameraPositionEnabled;
        }

        void OnButtonBulletTimeLineClick(Button button)
        {
            GameCore.ChangeTimeFactor(GameInput.ShiftDown ? 2.0f : 0.25f);
        }

        void OnButonLightMapsClick(Button button)
        {
            Options.ShowLightmaps = !Options.ShowLightmaps;
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
            if (IsMinimized)
            {
                return;
            }
            _buttonToolNormal.IconFrame = Editor.CurrentTool == EditorToolEnum.Object ? 17 : 18;
            _buttonToolPolygon.IconFrame = Editor.CurrentTool == EditorToolEnum.Polygon ? 19 : 20;
            _buttonToolPath.IconFrame = Editor.CurrentTool == EditorToolEnum.Path ? (Editor.ToolPath.Mode == ToolPathModeEnum.ControlPoints ? 22 : 21) : 23;
            _buttonToolEmitter.IconFrame = Editor.CurrentTool == EditorToolEnum.Emiter ? 24 : 25;
           
            _buttonPhysic.IconFrame = Editor.CurrentLevel.PhysicsPaused ? 1 : 0;
            _buttonColisoids.IconFrame = Options.ShowDebugPhysics ? 2 : 3;

            _buttonLights.IconFrame = Options.IsLightsOn ? 4 : 5;
            _buttonLightMaps.IconFrame = Options.ShowLightmaps ? 11 : 12;
            _buttonSymbolMode.IconFrame = Editor.ShowAllSymbols ? 13 : 14;
            _buttonMinimalGizmo.IconFrame = Editor.MinimalGizmoMode ? 7 : 6;
            _buttonSafeLine.IconFrame = Editor.IsShowSafeLineEnabled ? 15 : 16;
            _buttonBulletTime.IconFrame = GameCore.TargetTimeFactor < 1 ? 9 : GameCore.TargetTimeFactor == 1 ? 8 : 10;
            _buttonSafeLine.IconFrame = Editor.IsShowSafeLineEnabled ? 15 : 16;
            _buttonStoreCameraPosition.IconFrame = Editor.IsStoreCameraPositionEnabled ? 26 : 27;
            

        }


    }
}
