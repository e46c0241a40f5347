/*
 * Runs the in-game level editor. Init builds the drawing batches, tools and panels once, SetLevel
 * binds the editor to a level, and Popup and Hide switch editing on and off. Each frame, Update
 * hit-tests gizmos, trigger points, safe points and objects, then handles shortcuts, selection,
 * moves, scales, rotations, layer drags and the selection box. Most of this state is shared
 * through DragAction (the drag in progress), SelectedDragAction (what is hovered this frame) and
 * DragOffset. Draw then renders decorations, gizmos, panels and the cursor, and SaveOptionsToFile
 * and LoadOptionsFromFile keep editor settings and panel placement between sessions.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.IO;
using SyreVel.Script;
using SyreVel.JnG;
using SyreVel.Debug;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using System.Linq;

namespace SyreVel.Editor
{
	/// <summary>
	/// Holds all editor state for one level at a time. Most members are public so that panels and
	/// tools, which receive the editor in their constructors, can read and change selection and
	/// drag state directly.
	/// </summary>
	public class Editor
	{
		/// <summary>
		/// The four batches and the cursor are created in Init. They stay null until Init has run,
		/// so Update and Draw must not be called before it.
		/// </summary>
		public SpriteBatch SpriteBatch;
		public LineBatch LineBatch;
		public TriangleBatch TriangleBatch;
		public TriangleBatchTextured TriangleBatchTextured;
		public Cursor Cursor;
		/// <summary>
		/// Screen-space transformation of CurrentObject. It is rebuilt from the object's world
		/// transformation in Update before the gizmos are hit-tested, and again in Draw before they
		/// are drawn, so it follows an object that moved in between.
		/// </summary>
		public Transformation CurrObjectScreenTrans;
		/// <summary>
		/// Layer that editing happens in. Update points the camera at it to compute CursorWorldPos,
		/// and Draw, CloneObject and the creator block temporarily assign it to
		/// CurrentLevel.CurrentLayer.
		/// </summary>
		public Layer CurrentLayer;
		public ToolEdge ToolEdge;
		public ToolPath ToolPath;
		public ToolPolygon ToolPolygon;
		public ToolTimeLine ToolTimeLine;
		/// <summary>
		/// Active tool. It decides the cursor tint, which gizmos are hit-tested and drawn, which
		/// keyboard shortcuts apply, and, through SetTool, which emitter panels are enabled.
		/// </summary>
		public EditorToolEnum CurrentTool;
		/// <summary>
		/// Camera position remembered by Hide and ReloadLevelFull. Popup moves the camera back here
		/// when IsStoreCameraPositionEnabled is set.
		/// </summary>
		public Vector2 StartCameraPosition;

		/// <summary>
		/// Object that the move, rotate and scale gizmos act on. It may be a selection group's
		/// SelectionObject, which stands in for all members, or a child part of a larger object.
		/// </summary>
		public GameObject CurrentObject { get; internal set;}
		public PartData CurrentPartData { get; internal set; }
		/// <summary>
		/// Preview object built from CurrentPartData. It follows the cursor, and each left click
		/// stamps a new level object from it. It is destroyed by DestroyCurrentPartData.
		/// </summary>
		public GameObject CreatorObject { get; internal set; }
		/// <summary>
		/// Object under the cursor this frame, found by the hit test in Update. It is the hover
		/// target, distinct from CurrentObject, and several shortcuts prefer it over the current
		/// object.
		/// </summary>
		public GameObject SelectedObject { get; internal set; }
		public SafePoint SelectedSafePoint { get; internal set; }
		/// <summary>
		/// Multi-object selection. Its members hang under SelectionObject as front children, and
		/// only SetCurrentObject, UnselectSelectionGroup, UpdateSelectionGroup and the Ctrl-click
		/// code in Update replace or clear it.
		/// </summary>
		public SelectionGroup CurrentSelectionGroup { get; private set; }

		/// <summary>
		/// Drag that is in progress while a button or key is held. The reset at the end of Update
		/// returns it to None once the left button is up, unless a keyboard layer drag or a
		/// right-button selection box is still running.
		/// </summary>
		public DragAction DragAction;
		/// <summary>
		/// Control hovered this frame. Update resets it to None early each frame, and the first hit
		/// test that claims it blocks later ones through IsDragAvailable, so the order of hit tests
		/// in Update decides priority.
		/// </summary>
		public DragAction SelectedDragAction;
		/// <summary>
		/// Object whose trigger point is hovered or dragged. It is cleared whenever the left button
		/// is up.
		/// </summary>
		public GameObject SelectedTriggerPointObject;

		public PanelComponent SelectedComponent;
		public Panel SelectedPanel;
		public Panel DraggedPanel;

		public static BitmapFont Font { get; internal set; }
		public GameLevel CurrentLevel { get; private set; }
		/// <summary>
		/// Cursor position in CurrentLayer coordinates, refreshed at the start of Update after the
		/// camera is set to that layer. Edge and scale hit tests use it in world units, not pixels.
		/// </summary>
		public Vector2 CursorWorldPos { get; private set; }
		public GameInput.MouseButton DragButton;
		/// <summary>
		/// Shared drag scratch values. For moves, DragOffset holds the cursor-to-object offset; for
		/// rotation its X holds an angle offset; for camera drags it holds the camera position and
		/// DragCenter the scaled cursor. The drag reset at the end of Update zeroes both.
		/// </summary>
		public Vector2 DragOffset, DragCenter;
		/// <summary>
		/// A move drag applies nothing until the cursor has travelled more than 2 pixels from this
		/// press point, so a plain click on an object does not nudge it.
		/// </summary>
		private Vector2 _dragTresholdCenter;
		/// <summary>
		/// One entry per mouse button index 0 to 2. Once another component sets an entry false, the
		/// loop at the end of Update sets it true again only after that button is released.
		/// </summary>
		public bool[] IsMouseClickFree = new bool[] {true,true,true};
		bool _isDragTresholdReached;
		/// <summary>
		/// When set, Hide writes the level loader file before reloading the level.
		/// </summary>
		public bool SaveLevelOnHide;
		public bool DarkDisabledEditorSets;
		public bool IsShowPolygonEnabled = true, IsShowSafeLineEnabled;
		public bool IsShowPathEnabled = true;
		public bool IsUpdateBehaviorsEnabled;
		public bool IsStoreCameraPositionEnabled;
		public bool IsNoPanelModeEnabled;
		public bool IsInitialized;
		public bool DeleteObjectAllowed;
	
		/// <summary>
		/// Values 0, 1 and 2 are toggled with F8 and persisted in the options file. Draw sets it to
		/// 0 temporarily around the creator preview and panels, then restores it.
		/// </summary>
		public int ScissorsMode = 1;
		public PanelComponent FocusComponent;

		public Undo Undo;
		public bool ShowAllSymbols;
		public bool MinimalGizmoMode;
		/// <summary>
		/// Ten flags sized in Init, one per digit key 0 to 9, saying which part-data editor sets
		/// are listed and have their symbols drawn.
		/// </summary>
		public bool[] EditorSetEnabledArray;
		/// <summary>
		/// Marks sets that were switched off with Ctrl+digit, so that the plain-digit "show all
		/// again" step in ParseInput leaves them off.
		/// </summary>
		public bool[] EditorSetManualyDisabledArray;

		private GameCore _gameCore;
		private PanelLayerBar _panelLayerBar;
		private PanelToolBar _panelToolBar;

		public SpriteRenderer ComponentRenderer;
		private SpriteRenderer _objectTransformGizmoRenderer;
		private SpriteRenderer _objectSymbolRenderer;
		private SpriteRenderer _diffSymbolRenderer;
		private SpriteRenderer _rotationRingRenderer;
		private PanelGameObjectList _panelObjectList;
		private PanelPartDataList _panelPartDataList;
		private PanelGameObject _panelGameObject;
		private PanelGameObjectDebug _panelGameObjectDebug;
		private PanelGameObjectTree _panelGameObjectTree;
		private PanelBeaviorEvent _panelBehaviorEvent;
		private PanelEmitter _panelEmitter;
		private PanelLayer _panelLayer;
		private PanelEmitterStrip _panelEmitterStrip;
		private PanelEmitterTime _panelEmitterTime;
		private PanelAtlasList _panelAtlasList;
		private LevelScrollBar _levelScrollBar;
		private GameObjectPreview _gameObjectPreview;
		private ObjectMover _objectMover;
		private ObjectListModeEnum _objectListMode;
		private Vector2 _selectionTopLeft, _selectionBottomRight;

		/// <summary>
		/// Objects and safe points captured when an Insert-key layer drag starts. _dragLayerOffset
		/// is the cursor position from the previous frame, and _dragLayerStart is where the drag
		/// began, both in main-layer coordinates.
		/// </summary>
		private List<GameObject> _dragLayerObjectList;
		private List<SafePoint> _dragLayerSafePointList;
		private Vector2 _dragLayerOffset;
		private Vector2 _dragLayerStart;

		/// <summary>
		/// Order of these panels is both draw order and input priority. Draw walks forward so the
		/// last panel is on top, Update walks backward so the top panel handles input first, and
		/// SetPanelFocus moves a panel to the end.
		/// </summary>
		private List<Panel> _panelList;

		/// <summary>
		/// Set each frame while Insert is held for a layer drag. It stops the end-of-Update reset
		/// from clearing DragAction while the mouse is still held.
		/// </summary>
		private bool _keyboardDrag;
		/// <summary>
		/// Deferred refresh requests. Update serves them once per frame and clears them, so
		/// repeated requests within a frame cost a single rebuild.
		/// </summary>
		private bool _refreshLayerBarRequest;
		private bool _refreshObjecttListRequest;

		/// <summary>
		/// Gizmo colors chosen by GetDragControlColor. The fourth value is alpha.
		/// </summary>
		private static Color _colorControlNormal = new Color(150, 150, 150, 240);
		public static Color ColorControlNormalGroup = new Color(0, 200, 255, 200);
		private static Color _colorControlSelected = new Color(255, 255, 0, 240);
		private static Color _colorControlActivated = new Color(0, 255, 0, 240);
		private static Color _colorControlPolygon = new Color(200, 160, 0, 100);
		private static Color _colorControlEdge = new Color(160, 200, 0, 100);
		private static Color _colorControlPath = new Color(255, 20, 20, 200);
		private static Color _colorControlParticle = new Color(100, 200, 255, 200);

		/// <summary>
		/// Only sets a flag; the layer bar and object list are rebuilt during the next Update.
		/// </summary>
		public void RequestRefreshLayerBar()
		{
			_refreshLayerBarRequest = true;
		}

		/// <summary>
		/// True only when no drag is running, nothing has been hovered yet this frame, no part data
		/// is picked for placement, and no path angle event is being dragged. Each hit test checks
		/// this before claiming the hover, so earlier tests in Update win.
		/// </summary>
		public bool IsDragAvailable
		{
			get { return (DragAction == DragAction.None && SelectedDragAction == DragAction.None && CurrentPartData == null && ToolPath.DraggedAngleEvent == null); }
		}

		/// <summary>
		/// Drag kinds that create an undo snapshot when the left button is released (see the end of
		/// Update). Drags not listed, such as the selection box, camera moves and layer drags, end
		/// without a snapshot.
		/// </summary>
		public bool IsDragUndoable
		{
			get
			{
				if (DragAction == DragAction.MoveX
					|| DragAction == DragAction.MoveXY
					|| DragAction == DragAction.MoveY
					|| DragAction == DragAction.MovePathNode
					|| DragAction == DragAction.MovePathPoint
					|| DragAction == DragAction.MoveSafePoint
					|| DragAction == DragAction.MoveTimeNode
					|| DragAction == DragAction.ScaleEast
					|| DragAction == DragAction.ScaleWest
					|| DragAction == DragAction.ScaleNorth
					|| DragAction == DragAction.ScaleSouth
					|| DragAction == DragAction.ScaleBottomLeft
					|| DragAction == DragAction.ScaleTopLeft
					|| DragAction == DragAction.Rotate)
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// False while a text field, combo box or emitter time field has focus, or while the
		/// console is open, so typed characters do not trigger editor shortcuts. The check compares
		/// exact types, so a subclass of these controls does not block shortcuts.
		/// </summary>
		public bool IsKeyboardFree
		{
			get { return ((FocusComponent == null || (FocusComponent.GetType() != typeof(TextField) &&
				FocusComponent.GetType() != typeof(ComboBox) && FocusComponent.GetType() != typeof(EmitterTimeField))) && !GameCore.Console.IsActive); }
		}

		/// <summary>
		/// True when the current object is the group's SelectionObject, meaning edits apply to
		/// every member.
		/// </summary>
		public bool IsGroupSelected
		{
			get { return CurrentSelectionGroup != null && CurrentSelectionGroup.SelectionObject == CurrentObject; }
		}

		public SpriteRenderer ObjectTransformGizmoRenderer
		{
			get { return _objectTransformGizmoRenderer; }
			set { _objectTransformGizmoRenderer = value; }
		}

		/// <summary>
		/// Only light setup happens here; panels, batches and tools come from Init, which must run
		/// before SetLevel, Popup, Update or Draw. The font is stored in a static property, so the
		/// last editor constructed sets it for all.
		/// </summary>
		public Editor(GameCore gameCore, BitmapFont font)
		{
			_gameCore = gameCore;
			Editor.Font = font;
			_panelList = new List<Panel>();
			Undo = new Undo();
		}

		/// <summary>
		/// Switches editing to another level and resets selection and lists. It uses panels created
		/// in Init, so Init must have run first.
		/// </summary>
		public void SetLevel(GameLevel level)
		{
			CurrentLevel = level;
			CurrentLayer = CurrentLevel.MainLayer;
			CurrentLevel.PhysWorld.Step(0);
			// CurrentObject is cleared directly before calling SetCurrentObject(null). That way
			// SetCurrentObject does not recalculate the path length of an object that belongs to
			// the previous level.
			CurrentPartData = null;
			CurrentObject = null;
			SetCurrentObject(null);
			_panelLayerBar.Refresh();
			_panelAtlasList.BuildAtlasList();
			RefreshObjectList();
			RefreshPartDataList();
		}

		#region [ Init ]

		/// <summary>
		/// Creates batches, renderers, panels and tools in a fixed order, because several panels
		/// are sized or placed from panels made before them. Saved options are loaded last so they
		/// override the defaults set here.
		/// </summary>
		internal void Init()
		{
			this.SpriteBatch = new SpriteBatch(GameCore.GraphicsDeviceStatic);
			this.LineBatch = new LineBatch(GameCore.GraphicsDeviceStatic);
			this.TriangleBatch = new TriangleBatch(GameCore.GraphicsDeviceStatic);
			this.TriangleBatchTextured = new TriangleBatchTextured(GameCore.GraphicsDeviceStatic);
			this.Cursor = new Cursor(this);

			// editor sets 
			EditorSetEnabledArray = new bool[10];
			// All ten editor sets start enabled and none are marked as manually disabled.
			EditorSetManualyDisabledArray = new bool[EditorSetEnabledArray.Length];
			for (int i = 0; i < EditorSetEnabledArray.Length; i++)
			{
				EditorSetEnabledArray[i] = true;
			}

			// Each renderer draws frames from one editor atlas. The frame number is chosen before
			// every draw call, for example 1 for safe points and scale handles, and 2 for the
			// move-center handle.
			var spriteAtlas = GameCore.GlobalContent.GetSpriteAtlas("editor_object_symbol");
			_objectSymbolRenderer = new SpriteRenderer(spriteAtlas, null);

			spriteAtlas = GameCore.GlobalContent.GetSpriteAtlas("editor_diff_symbol");
			_diffSymbolRenderer = new SpriteRenderer(spriteAtlas, null);

			spriteAtlas = GameCore.GlobalContent.GetSpriteAtlas("editor_object_transform_gizmo");
			_objectTransformGizmoRenderer = new SpriteRenderer(spriteAtlas, null);

			spriteAtlas = GameCore.GlobalContent.GetSpriteAtlas("editor_rotation_ring");
			_rotationRingRenderer = new SpriteRenderer(spriteAtlas, null);

			// Panel layer bar
			_panelLayerBar = new PanelLayerBar(this, 0, 0, 37, 50);
			// The layer bar, tool bar and scroll bar are not put in _panelList. Update and Draw
			// handle them separately, and the tool bar is updated and drawn even in no-panel mode.
			_panelLayerBar.FrameColor = _panelLayerBar.BackgroundColor = new Color(70, 70, 80, 240);
			_panelLayerBar.TitleBarBackgroundColor = new Color(40, 40, 50);
			_panelLayerBar.TitleBarHeight = 12;
			_panelLayerBar.ShadowSize = 0;
			_panelLayerBar.IsDocked = false;

			#region [ Panels ]

			spriteAtlas = GameCore.GlobalContent.GetSpriteAtlas("editor_component");
			ComponentRenderer = new SpriteRenderer(spriteAtlas, null);

			_gameObjectPreview = new GameObjectPreview(this);
			_objectMover = new ObjectMover(this);

			// ToolBar panel
			_panelToolBar = new PanelToolBar(this, 220, 0, 33, 50);
			_panelToolBar.FrameColor = _panelToolBar.BackgroundColor = new Color(50, 50, 50);
			_panelToolBar.IsDocked = false;
			_panelToolBar.ShadowSize = 3;
			_panelToolBar.Init();

			// LevelScrollBar panel
			_levelScrollBar = new LevelScrollBar(this, _panelToolBar.Width, GameCore.MainViewPort.Bounds.Height - 16, GameCore.MainViewPort.Bounds.Width - _panelToolBar.Width, 16);
			// Placed along the bottom edge to the right of the tool bar. UpdatePanelPositions
			// later moves it to x = 0 at full viewport width every frame.
			_levelScrollBar.IsDocked = true;
			_levelScrollBar.ShadowSize = 0;

			// Object list panel
			_panelObjectList = new PanelGameObjectList(this, (int)_panelToolBar.Position.X, (int)_panelToolBar.Position.Y + _panelToolBar.Height + 4, 180, 500);
			// The object list sits 4 pixels below the tool bar and starts minimized. The slider
			// area begins 22 pixels below the title bar, which leaves room for the search field.
			_panelObjectList.FrameColor = new Color(62, 81, 115, 240);
			_panelObjectList.BackgroundColor = new Color(40, 70, 60, 240);
			_panelObjectList.IsEnabled = true;
			_panelObjectList.IsMinimized = true;
			_panelObjectList.IsSizeable = true;
			_panelObjectList.TitleBarHeight = 22;
			_panelObjectList.TitleBarBackgroundColor = new Color(10, 40, 30);
			_panelObjectList.TitleText = "Level objects";
			_panelObjectList.TitleBarTextColor = new Color(200, 255, 0);
			_panelObjectList.MinWidth = 100;
			_panelObjectList.MinHeight = 50;

			_panelObjectList.SliderColor = new Color(10, 50, 30, 120);
			_panelObjectList.SliderSelectedColor = new Color(30, 70, 50, 120);
			_panelObjectList.SliderDragColor = new Color(60, 100, 80, 200);
			_panelObjectList.SliderDragSelectedColor = new Color(120, 180, 160, 220);
			_panelObjectList.SliderAreaOfsetTop = _panelObjectList.TitleBarHeight + 22;
			_panelObjectList.SliderAreaOfsetBottom = -5;

			// PartList panel
			_panelPartDataList = new PanelPartDataList(this, _panelLayerBar.Width, 0, _panelObjectList.Width, 500);
			// The part list starts right of the layer bar, with the object list's width. Its
			// height fills the viewport above the scroll bar with a 4 pixel gap.
			_panelPartDataList.FrameColor = new Color(62, 81, 115, 240);
			_panelPartDataList.BackgroundColor = new Color(40, 60, 90, 240);
			_panelPartDataList.Height = GameCore.GraphicsDeviceStatic.Viewport.Height - _levelScrollBar.Height - 4;
			_panelPartDataList.TitleBarHeight = 12;
			_panelPartDataList.TitleBarTextColor = new Color(100, 120, 125, 180);
			_panelPartDataList.TitleBarBackgroundColor = new Color(20, 40, 50);

			_panelPartDataList.SliderColor = new Color(10, 30, 50, 120);
			_panelPartDataList.SliderSelectedColor = new Color(20, 50, 70, 120);
			_panelPartDataList.SliderDragColor = new Color(60, 80, 100, 200);
			_panelPartDataList.SliderDragSelectedColor = new Color(140, 140, 180, 220);
			_panelPartDataList.SliderAreaOfsetTop = _panelPartDataList.TitleBarHeight + 40;
			_panelPartDataList.SliderAreaOfsetBottom = -5;

			_panelPartDataList.IsSizeable = true;
			// The minimum width equals the starting width, so the list can be widened but never
			// narrowed.
			_panelPartDataList.MinWidth = _panelPartDataList.Width;
			_panelPartDataList.MinHeight = 50;
			_panelPartDataList.Init();

			// Game object panel
			_panelGameObject = new PanelGameObject(this, (int)_panelToolBar.Position.X + _panelToolBar.Width + 4, 0, 212, 220);
			_panelGameObject.FrameColor = new Color(62, 81, 115, 240);
			_panelGameObject.BackgroundColor = new Color(60, 20, 80, 240);
			_panelGameObject.TitleBarBackgroundColor = new Color(40, 0, 60, 240);
			_panelGameObject.TitleBarTextColor = new Color(240, 255, 0, 255);
			_panelGameObject.TitleBarHeight = 22;

			// Game object debug panel
			_panelGameObjectDebug = new PanelGameObjectDebug(this, 0, 0, 500, 300);
			// Position 0,0 is only a start value. UpdatePanelPositions places this panel next to
			// the object or event panel every frame.
			_panelGameObjectDebug.FrameColor = new Color(62, 100, 150, 240);
			_panelGameObjectDebug.BackgroundColor = new Color(0, 30, 50, 180);
			_panelGameObjectDebug.IsEnabled = false;

			// Game object tree panel
			_panelGameObjectTree = new PanelGameObjectTree(this, (int)_panelGameObject.Position.X, (int)_panelGameObject.Position.Y + _panelGameObject.Height + 4, 500, 300);
			_panelGameObjectTree.FrameColor = new Color(70, 40, 100, 240);
			_panelGameObjectTree.BackgroundColor = new Color(40, 10, 60, 240);
			_panelGameObjectTree.TitleBarBackgroundColor = new Color(60, 30, 80, 240);
			_panelGameObjectTree.TitleBarTextColor = new Color(240, 255, 70, 255);
			_panelGameObjectTree.TitleBarHeight = 22;
			_panelGameObjectTree.IsEnabled = false;

			// Layer panel
			_panelLayer = new PanelLayer(this, 800, 400, 230, 200);
			_panelLayer.FrameColor = new Color(120, 120, 120, 240);
			_panelLayer.BackgroundColor = new Color(60, 60, 60, 240);
			_panelLayer.TitleBarBackgroundColor = new Color(40, 40, 40, 240);
			_panelLayer.TitleBarTextColor = new Color(240, 255, 200, 255);
			_panelLayer.TitleBarHeight = 22;

			// Emitter panel
			_panelEmitter = new PanelEmitter(this, 500, 600, 318, 775);
			_panelEmitter.FrameColor = new Color(160, 160, 150, 240);
			_panelEmitter.BackgroundColor = new Color(85, 94, 90, 240);
			_panelEmitter.TitleBarBackgroundColor = new Color(50, 60, 55, 255);
			_panelEmitter.TitleBarTextColor = new Color(240, 255, 100, 255);
			_panelEmitter.TitleBarHeight = 22;
			_panelEmitter.IsEnabled = false;
			_panelEmitter.IsSizeable = false;

			// Emitter strip panel
			_panelEmitterStrip = new PanelEmitterStrip(this, 500, 600, _panelEmitter.Width, 122);
			_panelEmitterStrip.FrameColor = new Color(160, 160, 150, 240);
			_panelEmitterStrip.BackgroundColor = new Color(75, 74, 80, 240);
			_panelEmitterStrip.TitleBarBackgroundColor = new Color(50, 60, 55, 255);
			_panelEmitterStrip.TitleBarTextColor = new Color(240, 255, 100, 255);
			_panelEmitterStrip.TitleBarHeight = 22;
			_panelEmitterStrip.IsEnabled = false;
			_panelEmitterStrip.IsSizeable = false;
			_panelEmitterStrip.TitleText = "Strip parameters";

			// Emitter time panel
			_panelEmitterTime = new PanelEmitterTime(this, 300, 700, 975, 230);
			_panelEmitterTime.FrameColor = new Color(60, 60, 50, 240);
			_panelEmitterTime.BackgroundColor = new Color(30, 30, 25, 240);
			_panelEmitterTime.TitleBarBackgroundColor = new Color(50, 50, 40, 255);
			_panelEmitterTime.TitleBarTextColor = new Color(240, 255, 100, 255);
			_panelEmitterTime.TitleBarHeight = 22;
			_panelEmitterTime.IsEnabled = false;

			// Atlas list
			_panelAtlasList = new PanelAtlasList(this, 800, 500, 340, 340);
			_panelAtlasList.FrameColor = new Color(50, 50, 60, 240);
			_panelAtlasList.BackgroundColor = new Color(25, 25, 30, 240);
			_panelAtlasList.TitleBarBackgroundColor = new Color(40, 40, 50, 255);
			_panelAtlasList.TitleBarTextColor = new Color(240, 255, 100, 255);
			_panelAtlasList.TitleBarHeight = 22;
			_panelAtlasList.TitleText = "Atlas list";
			_panelAtlasList.TitleBarHeight = 22;
			_panelAtlasList.IsEnabled = false;
			_panelAtlasList.IsSizeable = true;
			_panelAtlasList.OnAtlasSelected += OnAtlasSelected;

			// Beaviour event panel
			_panelBehaviorEvent = new PanelBeaviorEvent(this, (int)_panelGameObject.Position.X, (int)_panelGameObject.Position.Y, 200, 300);
			_panelBehaviorEvent.FrameColor = new Color(90, 150, 100, 240);
			_panelBehaviorEvent.BackgroundColor = new Color(40, 100, 50, 220);
			_panelBehaviorEvent.TitleBarBackgroundColor = new Color(30, 80, 40, 220);
			_panelBehaviorEvent.TitleBarTextColor = new Color(240, 255, 0, 255);
			_panelBehaviorEvent.TitleBarHeight = 22;
			_panelBehaviorEvent.TitleText = "Path events";

			// The event panel starts at the object panel's spot and moves right by that panel's
			// width when the object panel is enabled and docked. It is then pulled up if its
			// bottom would overlap the scroll bar.
			if (_panelGameObject.IsEnabled && _panelGameObject.IsDocked)
			{
				_panelBehaviorEvent.Position.X += _panelGameObject.Width;
			}

			if (_panelBehaviorEvent.Position.Y + _panelBehaviorEvent.Height > GameCore.MainViewPort.Height - _levelScrollBar.Height)
			{
				_panelBehaviorEvent.Position.Y = GameCore.MainViewPort.Height - _levelScrollBar.Height - _panelBehaviorEvent.Height;
			}
			_panelBehaviorEvent.IsEnabled = true;

			// List order sets the starting stack. The layer panel, added last, is drawn on top and
			// receives input first.
			_panelList.Add(_panelObjectList);
			_panelList.Add(_panelPartDataList);
			_panelList.Add(_panelGameObject);
			_panelList.Add(_panelGameObjectDebug);
			_panelList.Add(_panelGameObjectTree);
			_panelList.Add(_panelEmitterTime);
			_panelList.Add(_panelEmitterStrip);
			_panelList.Add(_panelEmitter);
			_panelList.Add(_panelAtlasList);
			_panelList.Add(_panelBehaviorEvent);
			_panelList.Add(_panelLayer);
			#endregion

			// Init tools
			this.ToolPath = new ToolPath(this);
			// Only the path, polygon and timeline tools are created here. ToolEdge stays null
			// until something else assigns it, and both SetTool and UnselectAll reset it to null.
			this.ToolPolygon = new ToolPolygon(this);
			this.ToolTimeLine = new ToolTimeLine(this);

			// Set editor options
			LoadOptionsFromFile();

			IsInitialized = true;
		}
		#endregion

		#region [ Refresh lists ]

		/// <summary>
		/// Rebuilds the object list panel for CurrentLayer in the chosen mode, then applies the
		/// search filter. Nothing happens when no layer is set.
		/// </summary>
		public void RefreshObjectList()
		{
			if (CurrentLayer != null)
			{
				List<GameObject> gameObjectList = null;

				switch (_objectListMode)
				{
					case ObjectListModeEnum.All:

						// In All mode with no search, gameObjectList is the layer's own list
						// rather than a copy. The RemoveAll below therefore drops destroyed
						// objects from the layer itself, while the other modes and any search work
						// on new lists.
						gameObjectList = CurrentLayer.GameObjectList;
						_panelObjectList.TitleText = string.Format("All objects: {0}", CurrentLayer.GameObjectList.Count);
						break;

					case ObjectListModeEnum.Visible:

						// Visible mode copies the visible list and sorts it by Id. Activated mode
						// filters all objects by IsActivated, and its title counts the filtered
						// result.
						gameObjectList = CurrentLayer.VisibleGameObjectList.OrderBy(o => o.Id).ToList();
						_panelObjectList.TitleText = string.Format("Visible objects: {0} / {1}", CurrentLayer.VisibleGameObjectList.Count, CurrentLayer.GameObjectList.Count);
						break;

					case ObjectListModeEnum.Activated:
						gameObjectList = CurrentLayer.GameObjectList.Where(go => go.IsActivated).ToList();
						_panelObjectList.TitleText = string.Format("Activated objects: {0} / {1}", gameObjectList.Count, CurrentLayer.GameObjectList.Count);
						break;
				}

				// A search starting with "*" matches the rest as a substring of EditorName; any
				// other non-empty text matches as a prefix. Both results are sorted by name, and
				// an empty search keeps mode order. For example, "*tree" finds "big_tree", but
				// "tr" finds "tree" and not "big_tree"; a lone "*" matches everything sorted.
				string search = _panelObjectList.SearchValue.Trim().ToLower();
				if (search.StartsWith("*"))
				{
					gameObjectList = gameObjectList.Where(obj => obj.PartData.EditorName.ToLower().Contains(search.Substring(1)))
					.OrderBy(obj => obj.PartData.EditorName).ToList();
				}
				else if (search.Length > 0)
				{
					gameObjectList = gameObjectList.Where(obj => obj.PartData.EditorName.ToLower().StartsWith(search))
					.OrderBy(obj => obj.PartData.EditorName).ToList();
				}
				// Destroyed objects are removed after filtering, so neither the count in the title
				// nor the filter excludes them, but the panel never shows them.
				gameObjectList.RemoveAll(obj => obj.IsDestroyed);
				_panelObjectList.SetItems(gameObjectList, true);
			}
		}

		/// <summary>
		/// Lists part data from global content and then level content. Entries with a negative
		/// EditorSet are never listed, and the rest must belong to an enabled set and match the
		/// search.
		/// </summary>
		public void RefreshPartDataList()
		{
			var pdControl = GameCore.GlobalContent.PartDatas.Values.Where(obj => obj.EditorSet >= 0).ToList();
			pdControl.AddRange(CurrentLevel.Content.PartDatas.Values.Where(obj => obj.EditorSet >= 0).ToList());

			string search = _panelPartDataList.SearchValue.Trim().ToLower();
			if (search.StartsWith("*"))
			{
				_panelPartDataList.SetItems(pdControl.Where(obj => IsEditorSetEnabled(obj.EditorSet) && obj.EditorName.ToLower().Contains(search.Substring(1)))
					.OrderBy(obj => obj.EditorName).ToList());
			}
			else
			{
				// For an empty search, StartsWith("") is true, so every part in an enabled set is
				// listed, sorted by EditorName.
				_panelPartDataList.SetItems(pdControl.Where(obj => IsEditorSetEnabled(obj.EditorSet) && obj.EditorName.ToLower().StartsWith(search))
					.OrderBy(obj => obj.EditorName).ToList());
			}

			// Re-highlights the current placement part data in the new item list.
			_panelPartDataList.SelectPartData();
		}
		#endregion

		#region [ Move Layers ]

		/// <summary>
		/// Moves the current object, or every member of the current group, into CurrentLayer while
		/// keeping where it appears on screen. Runs on Alt+C and does nothing if the object is
		/// already in that layer.
		/// </summary>
		private void MoveObjectToLayer()
		{
			if (CurrentObject != null && CurrentLayer != CurrentObject.MyLayer)
			{
				// The group's screen position is read in its old layer before members are moved.
				// SetScreenPosition then converts it into the new layer, so layers with different
				// scroll factors give a different world position but the same on-screen spot.
				if (CurrentSelectionGroup != null && CurrentObject == CurrentSelectionGroup.SelectionObject)
				{
					Vector2 newScreenPos = CurrentSelectionGroup.SelectionObject.MyLevel.Camera.LayerPosToScreen(CurrentSelectionGroup.SelectionObject.WorldPosition, CurrentSelectionGroup.SelectionObject.MyLayer);

					for (int i = CurrentSelectionGroup.ObjectList.Count - 1; i >= 0; i--)
					{
						var gob = CurrentSelectionGroup.ObjectList[i];
						gob.MyLayer.GameObjectList.Remove(gob);
						CurrentLayer.AddGameObject(gob);
					}

					CurrentSelectionGroup.SelectionObject.SetLayer(CurrentLayer);
					CurrentSelectionGroup.SelectionObject.SetScreenPosition(newScreenPos);
				}
				else
				{
					// Same screen-position preserving move for a single object. It is removed from
					// its old layer's list before being added to the new one, so it never sits in
					// both.
					Vector2 newScreenPos = CurrentObject.MyLevel.Camera.LayerPosToScreen(CurrentObject.WorldPosition, CurrentObject.MyLayer);
					CurrentObject.MyLayer.GameObjectList.Remove(CurrentObject);
					CurrentLayer.AddGameObject(CurrentObject);
					CurrentObject.SetScreenPosition(newScreenPos);
				}
			}
		}
		#endregion

		#region [ Drag avail ]

		public void SetDragAction(DragAction dragAction)
		{
			this.DragAction = dragAction;
		}
		#endregion

		#region [ Editor start / end ]

		/// <summary>
		/// Enters edit mode. It falls back to the level's main layer, then freezes play: physics
		/// paused, camera quake and sounds stopped, checkpoints cleared.
		/// </summary>
		public void Popup()
		{
			if (CurrentLayer == null)
			{
				CurrentLayer = CurrentLevel.MainLayer;
			}

			// With neither a current nor a main layer, the editor cannot run, so it logs an error
			// and turns itself off.
			if (CurrentLayer == null)
			{
				GameCore.LogErr("No Layer in editor");
				GameCore.IsEditorEnabled = false;

				return;
			}

			DragAction = DragAction.None;
			RefreshObjectList();
			_panelLayerBar.Refresh();
			SetCurrentObject(null);

			// Pauza fyziky
			CurrentLevel.PhysicsPaused = true;
			// A zero-length physics step while paused.
			CurrentLevel.PhysWorld.Step(0);

			// Zastav tremor
			CurrentLevel.Camera.StopQuake();
			GameCore.SoundSystem.StopAll();

			// Zrus cheackpointy
			GameJnG.CheckpointInfo.Clear();

			// Obnov
			_gameCore.Pause(false);
			// Records a baseline undo snapshot so the first undo returns to the state the editor
			// opened with.
			Undo.SaveUndo("Editor start");

			// Each panel checks itself against the current screen size, since saved positions may
			// come from a different window size.
			foreach (var panel in _panelList)
			{
				panel.CheckOutOfScreen();
			}

			// Restores the camera saved by Hide or ReloadLevelFull when the option is on.
			if (IsStoreCameraPositionEnabled)
			{
				CurrentLevel.Camera.Position = StartCameraPosition;
			}
		}

		public void Hide()
		{
			// Ziskej potrebne data
			UnselectAll();
			// Selection, the creator object and the preview are cleared first, and options are
			// saved each time the editor closes.
			SaveOptionsToFile();

			
			// The optional loader save comes before CurrentLevel.Reload below.
			if (SaveLevelOnHide)
			{
				SaveLevel();
			}

			// Reloadni level + navrat do povodne dynamiky
			CurrentLevel.Reload();
			// The object preview is cleared and physics unpaused for play.
			_gameObjectPreview.Clear();
			CurrentLevel.PhysicsPaused = false;
			_gameCore.Pause(false);
			// Remembers the camera position after the reload, for Popup to restore next time.
			StartCameraPosition = CurrentLevel.Camera.Position;
		}
		#endregion

		#region [ Input acciones ]

		/// <summary>
		/// Hit-tests the rotation handle. The handle sits 116 pixels above the object's screen
		/// position, turned by its world rotation, with an 18 pixel hit radius. For example, an
		/// object at screen (500, 400) with rotation 0 has its handle at (500, 284).
		/// </summary>
		private DragAction RotationRingSelected(Vector2 center)
		{
			var screenPos = CurrentLevel.Camera.CurrentLayerPosToScreen(CurrentObject.WorldPosition);
			
			var ringPos = screenPos +	Vector2.Transform(new Vector2(0, -116), Matrix.CreateRotationZ(CurrentObject.WorldRotation));

			if (Cursor.IsInCircle(ringPos, 18))
				return DragAction.Rotate;
			return DragAction.None;
		}

		/// <summary>
		/// Hit-tests the move gizmo around the object's screen position. A 16 pixel circle gives
		/// MoveXY, a 32×32 box 16 to 48 pixels above gives MoveY, and a box 15 to 47 pixels left
		/// gives MoveX. These match where DrawObjectMoveGizmo draws the handles.
		/// </summary>
		private DragAction GetObjectTransformSelected(Vector2 center)
		{
			// In the path tool the move gizmo is not hit-tested here, so clicks go to path
			// editing.
			if (CurrentTool == EditorToolEnum.Path)
				return DragAction.None;

			// The center circle is tested first, so the overlapping edge of a box still counts as
			// MoveXY.
			if (Cursor.IsInCircle(center, 16))
				return DragAction.MoveXY;

			if (Cursor.IsInRect((int)center.X - 16, (int)center.Y - 48, 32, 32))
				return DragAction.MoveY;

			if (Cursor.IsInRect((int)center.X - 47, (int)center.Y - 16, 32, 32))
				return DragAction.MoveX;

			return DragAction.None;
		}

		/// <summary>
		/// Hit-tests the scale frame. Corners use a 12 pixel screen radius and win over edges;
		/// edges use a 6-unit distance in layer coordinates, so their hit width on screen grows
		/// with zoom.
		/// </summary>
		private DragAction GetScaleActionSelected()
		{
			if (CurrentObject == null)
				return DragAction.None;

			var frameVerices = CurrentObject.GetFrameVerices(true);

			// Returns ScaleTopLeft + i for corner i. This relies on the four corner actions
			// following ScaleTopLeft in the same order as the frame vertices.
			for (int i = 0; i < frameVerices.Length; i++)
			{
				if (Cursor.IsInCircle(CurrentLevel.Camera.CurrentLayerPosToScreen(frameVerices[i]), 12))
				{
					return (DragAction.ScaleTopLeft + i);
				}
			}

			// The edge pairs 0–1 north, 1–2 east, 2–3 south and 3–0 west imply the vertex order
			// top-left, top-right, bottom-right, bottom-left.
			if (Utils.GetMinimumDistance(frameVerices[0], frameVerices[1], CursorWorldPos) <= 6)
			{
				return DragAction.ScaleNorth;
			}

			if (Utils.GetMinimumDistance(frameVerices[1], frameVerices[2], CursorWorldPos) <= 6)
			{
				return DragAction.ScaleEast;
			}

			if (Utils.GetMinimumDistance(frameVerices[2], frameVerices[3], CursorWorldPos) <= 6)
			{
				return DragAction.ScaleSouth;
			}

			if (Utils.GetMinimumDistance(frameVerices[3], frameVerices[0], CursorWorldPos) <= 6)
			{
				return DragAction.ScaleWest;
			}

			return DragAction.None;
		}

		/// <summary>
		/// Picks a gizmo color by priority. Green goes to the control being dragged, yellow to the
		/// hovered control while no drag runs and the left button is up, then cyan for a group,
		/// then a tint for the polygon, edge, emitter or path tool, else gray.
		/// </summary>
		private Color GetDragControlColor(DragAction selectedAction, DragAction checkAction)
		{
			// The drag check comes first, so an active control stays green even when the cursor
			// leaves it.
			if (DragAction == checkAction)
			{
				return _colorControlActivated;
			}

			if (DragAction == DragAction.None && selectedAction == checkAction && !GameInput.MouseDown(GameInput.MouseButton.Left))
			{
				return _colorControlSelected;
			}

			if (CurrentSelectionGroup != null)
			{
				return ColorControlNormalGroup;
			}

			if (CurrentObject != null && CurrentTool == EditorToolEnum.Polygon)
			{
				return _colorControlPolygon;
			}

			if (CurrentObject != null && CurrentTool == EditorToolEnum.Edge)
			{
				return _colorControlEdge;
			}

			if (CurrentObject != null && CurrentTool == EditorToolEnum.Emiter)
			{
				return _colorControlParticle;
			}

			if (CurrentObject != null && CurrentTool == EditorToolEnum.Path)
			{
				return _colorControlPath;
			}

			return _colorControlNormal;
		}

		#endregion

		#region [ Selection group ]

		/// <summary>
		/// Keeps the selection group in step with the current object, starts a selection box on a
		/// click on empty space, and on release turns the box into the group's members.
		/// </summary>
		private void UpdateSelectionGroup()
		{
			// Vypocet centra skupniny
			if (CurrentSelectionGroup != null && DragAction != DragAction.SelectionBox)
			{
				// The group's cached values are reset every frame except while the box is being
				// drawn. Choosing any other object as current dissolves the group.
				CurrentSelectionGroup.SelectionObject.ResetPrecalculations();
				if (CurrentObject != null && CurrentObject != CurrentSelectionGroup.SelectionObject)
				{
					UnselectSelectionGroup();
				}
			}

			// Zadani parametrov boxu
			if (SelectedComponent == null)
			{
				// A left press needs IsDragAvailable, so a click that hit a gizmo or object
				// earlier this frame does not start a box. A right press starts one regardless of
				// hover. Clicks on a panel component never start one.
				if ((IsDragAvailable && GameInput.MousePressed(GameInput.MouseButton.Left)) || GameInput.MousePressed(GameInput.MouseButton.Right))
				{
					if (CurrentTool != EditorToolEnum.Path)
					{
						DragOffset = CursorWorldPos;
						DragAction = DragAction.SelectionBox;
						if (GameInput.MousePressed(GameInput.MouseButton.Right))
						{
							DragButton = GameInput.MouseButton.Right;
						}
						else
						{
							DragButton = GameInput.MouseButton.Left;
						}
						// Without Ctrl, the old group and current object are dropped and the box
						// starts a new selection. With Ctrl, the existing group is kept and the
						// box adds to it.
						if (!GameInput.ControlDown)
						{
							UnselectSelectionGroup();
							SetCurrentObject(null);
						}

						// A new group is created so the box has somewhere to collect objects.
						if (CurrentSelectionGroup == null)
						{
							CurrentSelectionGroup = new SelectionGroup(this);
						}
					}
				}
			}

			// Zobrazeni boxu
			if (DragAction == DragAction.SelectionBox)
			{
				if (CurrentSelectionGroup != null)
				{
					// The box corners are raw layer positions, so dragging up or left gives a
					// TopLeft that is below or right of BottomRight.
					CurrentSelectionGroup.TopLeft = DragOffset;
					CurrentSelectionGroup.BottomRight = CursorWorldPos;
					_selectionTopLeft = DragOffset;
					_selectionBottomRight = CursorWorldPos;

					// Odznaceni
					if (!GameInput.MouseDown(GameInput.MouseButton.Left) && !GameInput.MouseDown(GameInput.MouseButton.Right))
					{
						// Runs once both buttons are up, so the right button ends a right-started
						// box the same way the left ends a left-started one.
						CurrentSelectionGroup.SelectObjects();

						// When the box caught objects, the group becomes current and its corners
						// are stored relative to the selection object's position. An empty box
						// discards the group entirely.
						if (CurrentSelectionGroup.SelectionObject.ChildObjectListFront != null && CurrentSelectionGroup.SelectionObject.ChildObjectListFront.Count > 0)
						{
							SetCurrentObject(CurrentSelectionGroup.SelectionObject);
							CurrentSelectionGroup.TopLeft -= CurrentSelectionGroup.SelectionObject.Position;
							CurrentSelectionGroup.BottomRight -= CurrentSelectionGroup.SelectionObject.Position;
						}
						else
						{
							CurrentSelectionGroup = null;
						}
					}
				}
			}
			else
			{
				// Zeroing both corners makes them equal, which DrawSelectionRectangle reads as "no
				// box".
				_selectionTopLeft = _selectionBottomRight = Vector2.Zero;
			}
		}

		/// <summary>
		/// Draws into the LineBatch that Draw has already begun. Group member rectangles are
		/// recalculated before drawing, so they follow members moved this frame.
		/// </summary>
		private void DrawSelectionRectangle()
		{
			// Equal corners mean no box is being drawn.
			if (_selectionTopLeft != _selectionBottomRight)
			{
				LineBatch.DrawRect(CurrentLevel.Camera.CurrentLayerPosToScreen(_selectionTopLeft), CurrentLevel.Camera.CurrentLayerPosToScreen(_selectionBottomRight), ColorControlNormalGroup);
			}

			if (CurrentSelectionGroup != null && CurrentObject == CurrentSelectionGroup.SelectionObject)
			{
				foreach (var gobj in CurrentSelectionGroup.SelectionObject.ChildObjectListFront)
				{
					gobj.ResetPrecalculations();
					if (!MinimalGizmoMode)
					{
						DebugDraw.ShowGameObjectRect(gobj, gobj.FrameRectangle, new Color(200, 50, 200, 200));
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Drives the Insert-key layer drag. ParseInput collects the objects and sets
		/// SelectedDragAction earlier in the frame; this method starts and ends the drag and shifts
		/// everything by each frame's cursor delta in main-layer coordinates.
		/// </summary>
		private void UpdateMoveLayer()
		{
			var v2Cursor = Cursor.GetMainLayerPosition();
			// Only the hovered layer-move action can start or end the drag; releasing Insert stops
			// the hover, so the cursor text disappears.
			if (SelectedDragAction == DragAction.LayerMoveX || SelectedDragAction == DragAction.LayerMoveY)
			{
				// A left press turns the hovered layer move into the running drag.
				if (GameInput.MousePressed(GameInput.MouseButton.Left))
				{
					DragAction = SelectedDragAction;
				}

				// On release, the captured object list is dropped so the next press captures
				// again. Safe points are re-sorted because the safe line is drawn in list order.
				if (!GameInput.MouseDown(GameInput.MouseButton.Left))
				{
					DragAction = DragAction.None;
					_dragLayerObjectList = null;

					if (_dragLayerSafePointList != null)
					{
						_dragLayerSafePointList = null;
						CurrentLevel.SortSafePointList();
					}

					if (SelectedDragAction == DragAction.LayerMoveX)
					{
						Cursor.Text = string.Format("Drag layers pos X: {0}", (int)v2Cursor.X);
					}
					else
					{
						Cursor.Text = string.Format("Drag layers pos Y: {0}", (int)v2Cursor.Y);
					}
				}
				else
				{
					// While dragging, the cursor text shows the offset from where the drag
					// started; after release it shows the absolute cursor coordinate.
					if (SelectedDragAction == DragAction.LayerMoveX)
					{
						Cursor.Text = string.Format("Drag layers offset X: {0}", (int)(v2Cursor.X - _dragLayerStart.X));
					}
					else
					{
						Cursor.Text = string.Format("Drag layers offset Y: {0}", (int)(v2Cursor.Y - _dragLayerStart.Y));
					}
				}
			}

			if (DragAction == DragAction.LayerMoveX || DragAction == DragAction.LayerMoveY)
			{
				// Delta since the previous frame, not since the drag started, because
				// _dragLayerOffset is updated at the end of each step.
				var delta = v2Cursor - _dragLayerOffset;
				foreach (GameObject gameObject in _dragLayerObjectList)
				{
					// Each object moves by delta times its own layer's scroll factor, so parallax
					// layers shift by the same on-screen amount. For example, delta.X 10 on a
					// layer with scroll 0.5 moves an object by 5.
					Vector2 newPos;

					// Vypocitej novou absolutni pozici objektu
					if (DragAction == DragAction.LayerMoveX)
						newPos = new Vector2(gameObject.Position.X + (delta.X * gameObject.MyLayer.ScrollFactor.X), gameObject.Position.Y);
					else
						newPos = new Vector2(gameObject.Position.X, gameObject.Position.Y + (delta.Y * gameObject.MyLayer.ScrollFactor.Y));

					// Vypocitej posun objektu
					var fixMove = newPos - gameObject.WorldPosition;

					// Posun
					if (fixMove != Vector2.Zero)
					{
						// Objects on a path move by moving the path. Others get their position
						// set. Trigger points with a non-zero X move by the same amount.
						if (gameObject.MyPath != null)
						{
							gameObject.MyPath.Move(fixMove);
						}
						else
						{
							gameObject.SetPosition(newPos);
						}

						if (gameObject.TriggerPoint.X != 0)
							gameObject.TriggerPoint += fixMove;
					}
				}

				// Safe points live in main-layer units, so they take the full delta with no scroll
				// factor.
				if (_dragLayerSafePointList != null)
				{
					if (DragAction == DragAction.LayerMoveX)
					{
						foreach (var p in _dragLayerSafePointList)
						{
							p.Position.X += delta.X;
						}
					}
					else if (DragAction == DragAction.LayerMoveY)
					{
						foreach (var p in _dragLayerSafePointList)
						{
							p.Position.Y += delta.Y;
						}
					}
				}

				// Posun loopu
				foreach (var layer in CurrentLevel.LayerList)
				{
					// Loop markers of enabled layers with LoopX of 0 or more are also dragged.
					// fLoopX is the layer's loop position in main-layer terms, LoopX + cameraX ×
					// (1 − scroll).
					if (layer.IsEnabled && layer.IsEnabledByEditor && layer.LoopX >= 0)
					{
						var fLoopX = layer.LoopX + CurrentLevel.Camera.Position.X * (1 - layer.ScrollFactor.X);
						// A drag that started left of the loop line moves the whole loop. One that
						// started between the loop line and its end (LoopX + LoopOffsetX) only
						// stretches the offset. For example, with fLoopX 2000 and offset 1920, a
						// start at 1500 moves LoopX, and a start at 2500 grows LoopOffsetX.
						if (_dragLayerStart.X <= fLoopX)
						{
							layer.LoopX += (delta.X * layer.ScrollFactor.X);
						}
						else if (_dragLayerStart.X <= fLoopX + layer.LoopOffsetX)
						{
							layer.LoopOffsetX += (delta.X * layer.ScrollFactor.X);
						}
					}
				}

				// Saving the cursor makes the next frame's delta incremental.
				_dragLayerOffset = v2Cursor;
			}
		}

		/// <summary>
		/// Draws a vertical (X drag) or horizontal (Y drag) guide across the view, in the LineBatch
		/// that Draw has begun. Orange marks the drag start once objects are captured, and blue
		/// follows the cursor.
		/// </summary>
		private void DrawDragLayerLines()
		{
			// Screen corners converted to main-layer coordinates, so the guides span the whole
			// visible area.
			Vector2 topLeft = CurrentLevel.Camera.ScreenPosToMainLayer(Vector2.Zero);
			Vector2 botRght = CurrentLevel.Camera.ScreenPosToMainLayer(new Vector2(GameCore.MainViewPort.Width - 1, GameCore.MainViewPort.Height - 1));

			if (SelectedDragAction == DragAction.LayerMoveX)
			{
				if (_dragLayerObjectList != null)
				{
					LineBatch.DrawLine(CurrentLevel.Camera.CurrentLayerPosToScreen(new Vector2(_dragLayerStart.X, topLeft.Y)), CurrentLevel.Camera.MainLayerPosToScreen(new Vector2(_dragLayerStart.X, botRght.Y)), new Color(255, 150, 50, 150));

				}

				LineBatch.DrawLine(CurrentLevel.Camera.CurrentLayerPosToScreen(new Vector2(CursorWorldPos.X, topLeft.Y)), CurrentLevel.Camera.MainLayerPosToScreen(new Vector2(CursorWorldPos.X, botRght.Y)), new Color(0, 200, 255, 180));
			}
			else if (SelectedDragAction == DragAction.LayerMoveY)
			{
				if (_dragLayerObjectList != null)
				{
					LineBatch.DrawLine(CurrentLevel.Camera.CurrentLayerPosToScreen(new Vector2(topLeft.X, _dragLayerStart.Y)), CurrentLevel.Camera.MainLayerPosToScreen(new Vector2(botRght.X, _dragLayerStart.Y)), new Color(255, 150, 50, 150));
				}

				LineBatch.DrawLine(CurrentLevel.Camera.CurrentLayerPosToScreen(new Vector2(topLeft.X, CursorWorldPos.Y)), CurrentLevel.Camera.MainLayerPosToScreen(new Vector2(botRght.X, CursorWorldPos.Y)), new Color(0, 200, 255, 180));
			}
		}

		/// <summary>
		/// Edits the level's safe points. Runs only when the safe line is shown.
		/// </summary>
		private void UpdateSafeLine()
		{
			// ";" without Ctrl adds a point at the cursor's main-layer position and re-sorts,
			// since the safe line connects points in list order.
			if (!GameInput.ControlDown && KeyPressed(Keys.OemSemicolon))
			{
				CurrentLevel.AddSafePoint(CurrentLevel.Camera.ScreenPosToMainLayer(Cursor.Position));
				CurrentLevel.SortSafePointList();
			}

			else if (SelectedSafePoint != null && KeyPressed(Keys.Delete))
			{
				CurrentLevel.RemoveSafePoint(SelectedSafePoint);
				SelectedSafePoint = null;
				DeleteObjectAllowed = false;
			}

			// When no point is being dragged, the list is re-sorted and the hover cleared each
			// frame. Sorting after a drag ends puts a moved point back in order, and the loop
			// below finds the hover again.
			if (DragAction != DragAction.MoveSafePoint && SelectedSafePoint != null)
			{
				CurrentLevel.SortSafePointList();
				SelectedSafePoint = null;
			}

			// Only the first point within 8 pixels is hovered. A press starts a MoveSafePoint drag
			// and claims SelectedDragAction.
			foreach (SafePoint point in CurrentLevel.SafePointList)
			{
				Vector2 screenPos = CurrentLevel.Camera.MainLayerPosToScreen(point.Position);

				if (Cursor.IsInCircle(screenPos, 8))
				{
					SelectedSafePoint = point;
					if (GameInput.MousePressed(GameInput.MouseButton.Left))
					{
						DragAction = DragAction.MoveSafePoint;
						DragOffset = point.Position - Cursor.GetCurrentLayerPosition();
					}

					SelectedDragAction = DragAction.MoveSafePoint;
					break;
				}
			}

			// A dragged point follows the cursor in main-layer units plus the offset taken at the
			// press.
			if (SelectedSafePoint != null && DragAction == DragAction.MoveSafePoint)
			{
				SelectedSafePoint.Position = CurrentLevel.Camera.ScreenPosToMainLayer(Cursor.Position) + DragOffset;
			}
		}

		/// <summary>
		/// Draws the current layer's loop line and its end, LoopX + LoopOffsetX, as full-height
		/// lines. A negative LoopX means no loop and draws nothing. This method begins and ends its
		/// own LineBatch.
		/// </summary>
		private void DrawLoopLine()
		{
			if (CurrentLayer.LoopX >= 0)
			{
				LineBatch.Begin(BlendState.NonPremultiplied, Matrix.Identity);
				Vector2 pos = CurrentLevel.Camera.LayerPosToScreen(new Vector2(CurrentLayer.LoopX, 0), CurrentLayer);
				LineBatch.DrawLine(new Vector2(pos.X, 0), new Vector2(pos.X, GameCore.MainViewPort.Height), new Color(0, 255, 0, 250));

				pos = CurrentLevel.Camera.LayerPosToScreen(new Vector2(CurrentLayer.LoopX + CurrentLayer.LoopOffsetX, 0), CurrentLayer);
				LineBatch.DrawLine(new Vector2(pos.X, 0), new Vector2(pos.X, GameCore.MainViewPort.Height), new Color(0, 200, 0, 240));
				LineBatch.End();				
			}
		}

		/// <summary>
		/// Draws the safe line as segments between consecutive points in list order, plus a marker
		/// at each point. It relies on the list being sorted and on the SpriteBatch begun by Draw.
		/// </summary>
		private void DrawSafeLine()
		{
			SafePoint previousPoint = null;

			LineBatch.Begin(BlendState.Additive, Matrix.Identity);

			foreach (SafePoint point in CurrentLevel.SafePointList)
			{
				var objScreenPos = CurrentLevel.Camera.MainLayerPosToScreen(point.Position);
				Matrix matrix = Matrix.CreateTranslation(objScreenPos.X, objScreenPos.Y, 0);
				Color color;

				// A point being dragged is drawn pink at 1.6× size; a hovered point is drawn light
				// blue at 1.5×.
				if (SelectedSafePoint == point && DragAction == DragAction.MoveSafePoint)
				{
					color = new Color(255, 150, 255, 250);
					matrix = Matrix.CreateScale(1.6f) * matrix;
				}
				else if (SelectedSafePoint == point)
				{
					color = new Color(50, 150, 255, 250);
					matrix = Matrix.CreateScale(1.5f) * matrix;
				}
				else
				{
					color = new Color(0, 100, 255, 200);
				}

				// Each segment runs back to the previous point, so n points give n − 1 segments.
				if (previousPoint != null)
				{
					Vector2 prevScreenPos = CurrentLevel.Camera.MainLayerPosToScreen(previousPoint.Position);
					LineBatch.DrawLine(objScreenPos, prevScreenPos, color);
				}

				_objectTransformGizmoRenderer.Color = color;
				_objectTransformGizmoRenderer.Frame = 1;
				_objectTransformGizmoRenderer.Draw(matrix, SpriteBatch);

				previousPoint = point;
			}
			LineBatch.End();

			foreach (SafePoint point in CurrentLevel.SafePointList)
			{
				Vector2 screenPos = CurrentLevel.Camera.MainLayerPosToScreen(point.Position);
			}
		}

		#region [ UpdateObject ]

		/// <summary>
		/// Computes a scale from the cursor position for the current corner drag, read from the
		/// DragAction field. The cursor offset is turned into the object's local axes by undoing
		/// its world rotation, then divided by the frame size times zoom, or half of it with a
		/// fixed center. For example, frame width 100, zoom 1, fixed center and cursor 75 right
		/// give scale X 1.5.
		/// </summary>
		private Vector2 GetScaleRectangleScale(DragAction dragAction, bool bFixedCenter)
		{
			Vector2 mouse_offset = Vector2.Transform(CursorWorldPos - CurrentObject.WorldPosition, Matrix.CreateRotationZ(-CurrentObject.WorldRotation));

			Vector2 half;

			if (bFixedCenter)
			{
				half =  new Vector2(CurrentObject.FrameRectangle.Width, CurrentObject.FrameRectangle.Height) / 2 * CurrentLevel.Camera.Zoom;
			}
			else
			{
				half =  new Vector2(CurrentObject.FrameRectangle.Width, CurrentObject.FrameRectangle.Height) * CurrentLevel.Camera.Zoom;
			}

			Vector2 newScale = CurrentObject.WorldScale;

			// Top corners measure upward, so the Y offset is negated. With Shift held, X copies Y
			// for uniform scaling.
			if (DragAction == DragAction.ScaleTopRight || DragAction == DragAction.ScaleTopLeft)
			{
				newScale.Y = -mouse_offset.Y / half.Y;

				if (GameInput.ShiftDown)
				{
					newScale.X = newScale.Y;
				}
			}
			else if (DragAction == DragAction.ScaleBottomRight || DragAction == DragAction.ScaleBottomLeft)
			{
				newScale.Y = mouse_offset.Y / half.Y;
				if (GameInput.ShiftDown)
				{
					newScale.X = newScale.Y;
				}
			}

			// Right corners measure to the right and left corners to the left. X is taken from the
			// cursor only when Shift is up.
			if (DragAction == DragAction.ScaleTopRight || DragAction == DragAction.ScaleBottomRight)
			{
				if (!GameInput.ShiftDown)
				{
					newScale.X = mouse_offset.X / half.X;
				}
			}
			else if (DragAction == DragAction.ScaleTopLeft || DragAction == DragAction.ScaleBottomLeft)
			{
				if (!GameInput.ShiftDown)
				{
					newScale.X = -mouse_offset.X / half.X;
				}
			}

			return newScale;
		}

		/// <summary>
		/// Sets the cursor shape and scale readout while a scale handle is hovered or dragged. It
		/// relies on the corner actions ScaleTopLeft to ScaleBottomLeft and the edge actions
		/// ScaleNorth to ScaleWest each forming a contiguous range.
		/// </summary>
		public void UpdateCursorType()
		{
			if (CurrentObject != null)
			{
				if ((SelectedDragAction >= DragAction.ScaleTopLeft && SelectedDragAction <= DragAction.ScaleBottomLeft) || (DragAction >= DragAction.ScaleTopLeft && DragAction <= DragAction.ScaleBottomLeft))
				{
					Cursor.SetType(CursorType.Hand);
					Cursor.Text = string.Format("ScaleXY: {0}, {1}", Utils.FormatFloat2(CurrentObject.Scale.X), Utils.FormatFloat2(CurrentObject.Scale.Y));
				}

				else if ((SelectedDragAction >= DragAction.ScaleNorth && SelectedDragAction <= DragAction.ScaleWest) ||
				(DragAction >= DragAction.ScaleNorth && DragAction <= DragAction.ScaleWest))
				{
					// Edge handles use a resize cursor turned with the object; east and west add
					// 90° so the arrow runs horizontally.
					Cursor.SetType(CursorType.ResizeVertical);
					Cursor.Rotation = CurrentObject.Rotation;
					if (SelectedDragAction == DragAction.ScaleEast ||
						SelectedDragAction == DragAction.ScaleWest ||
						DragAction == DragAction.ScaleEast ||
						DragAction == DragAction.ScaleWest)
					{
						Cursor.Rotation += MathHelper.PiOver2;
						Cursor.Text = string.Format("ScaleX: {0}, {1}", Utils.FormatFloat2(CurrentObject.Scale.X), Utils.FormatFloat2(CurrentObject.Scale.Y));
					}
					else
					{
						Cursor.Text = string.Format("ScaleY: {0}, {1}", Utils.FormatFloat2(CurrentObject.Scale.X), Utils.FormatFloat2(CurrentObject.Scale.Y));
					}
				}
			}
		}

		/// <summary>
		/// Re-anchors the object after scaling so that the frame vertex opposite the dragged one
		/// stays where it was: 0 ↔ 2 and 1 ↔ 3. For edge drags the index is the edge's first
		/// vertex, so the opposite edge stays put.
		/// </summary>
		private void FixSelectedObjectPosition(Vector2[] oldFrameVertices, int changedVertexIndex)
		{
			var newFrameVertices = CurrentObject.GetFrameVerices(true);

			int fixedIndex;

			switch (changedVertexIndex)
			{
				case 0:
					fixedIndex = 2;
					break;

				case 1:
					fixedIndex = 3;
					break;

				case 2:
					fixedIndex = 0;
					break;

				default:
					fixedIndex = 1;
					break;
			}

			// Shifts by how far the fixed vertex moved. For example, if it moved from (100, 50) to
			// (110, 55), the object moves by (−10, −5).
			CurrentObject.SetPosition(CurrentObject.WorldPosition + (oldFrameVertices[fixedIndex] - newFrameVertices[fixedIndex]));
		}

		/// <summary>
		/// Starts and applies scale drags. With bFixedCenter (Shift in Update), the object scales
		/// about its pivot; otherwise the opposite frame vertex stays anchored. Frame vertices are
		/// read before any change this frame.
		/// </summary>
		private void UpdateScaleRectangle(bool bFixedCenter)
		{
			int index = 0;
			Vector2[] oldFrameVertices = null;

			{
				oldFrameVertices = CurrentObject.GetFrameVerices(true);

				// Hit tests run only when no other control has claimed the frame.
				if (IsDragAvailable)
				{
					SelectedDragAction = GetScaleActionSelected();

					if (SelectedDragAction >= DragAction.ScaleTopLeft && SelectedDragAction <= DragAction.ScaleBottomLeft)
					{
						if (GameInput.MousePressed(GameInput.MouseButton.Left))
						{
							// Subtracting 8 turns the corner action into its frame-vertex index,
							// which relies on the corner actions' numeric values.
							index = (int)SelectedDragAction - 8;
							if (GameInput.DoubleClick)
							{
								CurrentObject.SetScale(1);
								FixSelectedObjectPosition(oldFrameVertices, index);
							}
							else
							{
								DragAction = SelectedDragAction;
								// DragOffset records where on the handle the press landed. The
								// handle's target is then cursor minus DragOffset, so grabbing
								// slightly off-center does not make the frame jump.
								DragOffset = CursorWorldPos - oldFrameVertices[index];
							}
						}
					}
					else if (SelectedDragAction >= DragAction.ScaleNorth && SelectedDragAction <= DragAction.ScaleWest)
					{
						// Edges use their first vertex as the index. A double-click resets only
						// the scale axis that edge controls and returns without starting a drag.
						if (GameInput.MousePressed(GameInput.MouseButton.Left))
						{
							switch (SelectedDragAction)
							{
								case DragAction.ScaleNorth:
									index = 0;
									if (GameInput.DoubleClick)
									{
										CurrentObject.SetScale(CurrentObject.Scale.X, 1);
										FixSelectedObjectPosition(oldFrameVertices, index);
										return;
									}
									break;

								case DragAction.ScaleEast:
									index = 1;
									if (GameInput.DoubleClick)
									{
										CurrentObject.SetScale(1, CurrentObject.Scale.Y);
										FixSelectedObjectPosition(oldFrameVertices, index);
										return;
									}
									break;

								case DragAction.ScaleSouth:
									index = 2;
									if (GameInput.DoubleClick)
									{
										CurrentObject.SetScale(CurrentObject.Scale.X, 1);
										FixSelectedObjectPosition(oldFrameVertices, index);
										return;
									}
									break;

								case DragAction.ScaleWest:
									index = 3;
									if (GameInput.DoubleClick)
									{
										CurrentObject.SetScale(1, CurrentObject.Scale.Y);
										FixSelectedObjectPosition(oldFrameVertices, index);
										return;
									}
									break;
							}

							DragAction = SelectedDragAction;
							// Same grab offset as for corners, measured from the edge's first
							// vertex.
							DragOffset = CursorWorldPos - oldFrameVertices[index];
						}
					}
				}
			}

			// This range covers both the edge and the corner actions, so the apply step serves
			// both.
			if (DragAction >= DragAction.ScaleNorth && DragAction <= DragAction.ScaleBottomLeft)
			{
				Vector2 scaleMul;

				// Each edge shares its index and sign pattern with a corner. scaleMul flips axes
				// so that dragging outward from that vertex always yields a positive offset.
				switch (DragAction)
				{
					case DragAction.ScaleNorth:
					case DragAction.ScaleTopLeft:
						index = 0;
						scaleMul = new Vector2(1, 1);
						break;

					case DragAction.ScaleEast:
					case DragAction.ScaleTopRight:
						index = 1;
						scaleMul = new Vector2(-1, 1);
						break;

					case DragAction.ScaleSouth:
					case DragAction.ScaleBottomRight:
						index = 2; scaleMul = new Vector2(-1, -1);
						break;

					default:
						index = 3;
						scaleMul = new Vector2(1, -1);
						break;
				}

				// How far the grabbed vertex must move to reach the cursor target, expressed in
				// the object's local axes. For example, a top-left corner pulled 20 units left on
				// an unrotated object gives (+20, 0).
				Vector2 mouse_offset = Vector2.Transform(oldFrameVertices[index] - CursorWorldPos + DragOffset, Matrix.CreateRotationZ(-CurrentObject.WorldRotation)) * scaleMul;
				
				// Edge drags scale one axis only, so the other offset component is cleared.
				if (DragAction == DragAction.ScaleNorth || DragAction == DragAction.ScaleSouth)
				{
					mouse_offset.X = 0;
				}
				else if (DragAction == DragAction.ScaleWest || DragAction == DragAction.ScaleEast)
				{
					mouse_offset.Y = 0;
				}

				// Current frame size in scaled units. Polygon objects use their polygon bounds
				// instead of the frame rectangle.
				Vector2 frameSize;
				if (CurrentObject.PolygonRenderer != null)
				{
					frameSize = (CurrentObject.PolygonRenderer.BoundingBottomRight - CurrentObject.PolygonRenderer.BoundingTopLeft) * CurrentObject.Scale;
				}
				else
				{
					frameSize = new Vector2(CurrentObject.FrameRectangle.Width, CurrentObject.FrameRectangle.Height) * CurrentObject.Scale;
				}

				// Scale grows in proportion to size. For example, a width of 100 at scale 1 with
				// offset +20 gives 1 × 120 / 100 = 1.2.
				var newScale = CurrentObject.Scale * ((frameSize + mouse_offset) / frameSize);

				CurrentObject.SetScale(newScale);

				// Without a fixed center, cached frame data is reset so the new vertices can be
				// read, and the opposite vertex is pinned.
				if (!bFixedCenter)
				{
					CurrentObject.ResetPrecalculations();
					FixSelectedObjectPosition(oldFrameVertices, index);
				}
			}
		}

		/// <summary>
		/// Draws the four frame-corner handles. A handle is green when its corner, or an edge it
		/// belongs to, is being dragged; yellow when hovered; white otherwise.
		/// </summary>
		private void DrawScaleRectangle()
		{
			if (CurrentObject == null)
				return;

			var frameVertices = CurrentObject.GetFrameVerices(true);

			if (frameVertices != null)
			{
				_objectTransformGizmoRenderer.Frame = 1;
				for (int i = 0; i < frameVertices.Length; i++)
				{
					Vector2 screenPosition = CurrentObject.MyCamera.LayerPosToScreen(frameVertices[i], CurrentObject.MyLayer);

					// Edge-to-vertex mapping: north uses vertices 0 and 1, east 1 and 2, south 2
					// and 3, west 3 and 0, matching GetScaleActionSelected.
					if (DragAction == DragAction.ScaleTopLeft + i ||
						((i == 0 || i == 1) && DragAction == DragAction.ScaleNorth ||
						((i == 1 || i == 2) && DragAction == DragAction.ScaleEast ||
						((i == 2 || i == 3) && DragAction == DragAction.ScaleSouth ||
						((i == 3 || i == 0) && DragAction == DragAction.ScaleWest)))))
					{
						_objectTransformGizmoRenderer.Color = new Color(0, 255, 0);
					}
					else if (SelectedDragAction == DragAction.ScaleTopLeft + i ||
						((i == 0 || i == 1) && SelectedDragAction == DragAction.ScaleNorth ||
						((i == 1 || i == 2) && SelectedDragAction == DragAction.ScaleEast ||
						((i == 2 || i == 3) && SelectedDragAction == DragAction.ScaleSouth ||
						((i == 3 || i == 0) && SelectedDragAction == DragAction.ScaleWest)))))
					{
						_objectTransformGizmoRenderer.Color = new Color(255, 255, 0);
					}
					else
					{
						_objectTransformGizmoRenderer.Color = new Color(255, 255, 255);
					}
					_objectTransformGizmoRenderer.Draw(Transformation.CreateByPosition(screenPosition), SpriteBatch, BlendModeEnum.Additive);
				}
			}
		}

		/// <summary>
		/// Hit-tests and applies rotation. It runs before the move gizmo and scale frame in Update,
		/// so the ring wins when they overlap.
		/// </summary>
		private void UpdateRotationRing()
		{
			// The ring is only tested if nothing claimed the hover earlier this frame.
			if (SelectedDragAction == DragAction.None)
			{
				SelectedDragAction = RotationRingSelected(CurrObjectScreenTrans.Position);
			}

			if (SelectedDragAction == DragAction.Rotate)
			{
				// A double-click on the ring resets rotation to 0 and wakes the physics body so
				// the change is picked up.
				if (GameInput.DoubleClick)
				{
					CurrentObject.SetRotation(0);
					CurrentObject.AwakePhysics(true);
				}

				// A press records the angle offset so rotation continues from the current angle
				// instead of snapping to the cursor.
				if (GameInput.MousePressed(GameInput.MouseButton.Left))
				{
					DragAction = DragAction.Rotate;
					SetDragRotationOffset();
				}
			}

			if (DragAction == DragAction.Rotate)
			{
				GameObject orientObj;

				// With Ctrl held, the current part itself rotates. Otherwise the whole object's
				// main part rotates, measured around that part's screen position.
				if (GameInput.ControlDown)
				{
					orientObj = CurrentObject;
				}
				else
				{
					orientObj = CurrentObject.GetMainPart();
				}

				float rotation;

				if (orientObj == CurrentObject)
				{
					rotation = Utils.GetRotationTo(CurrObjectScreenTrans.Position, this.Cursor.Position, 0);
				}
				else
				{
					var screenTransform = new Transformation(orientObj.WorldTransformation);

					Transformation.ConvertToScreen(ref screenTransform, orientObj.MyLayer);
					rotation = Utils.GetRotationTo(screenTransform.Position, this.Cursor.Position, 0);
				}

				// Cursor angle plus the press-time offset. For example, an object at 30° with the
				// cursor at 90° at the press gives offset −60°; moving the cursor to 100° sets
				// 40°.
				orientObj.SetRotation(rotation + DragOffset.X);
			}
		}

		/// <summary>
		/// Draws the ring at the object's screen position and turns it with the object. Ring color
		/// comes from GetDragControlColor.
		/// </summary>
		private void DrawRotationRing()
		{
			_rotationRingRenderer.Color = GetDragControlColor(SelectedDragAction, DragAction.Rotate);
			var draw_matrix = Matrix.CreateRotationZ(CurrObjectScreenTrans.Rotation) *
			Matrix.CreateTranslation(CurrObjectScreenTrans.Position.X, CurrObjectScreenTrans.Position.Y, 0);

			_rotationRingRenderer.Draw(draw_matrix, SpriteBatch);

			// Objects following a path show their angle in red as "Path angle"; others show
			// "Rotate". Both are in degrees with one decimal.
			if (SelectedDragAction == DragAction.Rotate || DragAction == DragAction.Rotate)
			{
				if (CurrentObject.PathFollowMode == PathFollowModeEnum.Follow)
				{
					this.Cursor.Text = string.Format("Path angle: {0}", Utils.FormatDecimal1(Utils.RadToDeg(CurrentObject.Rotation)));
					this.Cursor.TextColor = new Color(255, 50, 50);
				}
				else
				{
					this.Cursor.Text = string.Format("Rotate: {0}", Utils.FormatDecimal1(Utils.RadToDeg(CurrentObject.Rotation)));
				}
			}
		}

		/// <summary>
		/// Hit-tests the move gizmo when nothing earlier claimed the hover. A press stores the
		/// cursor-to-object offset, starts the drag and resets the 2 pixel threshold; a
		/// double-click resets rotation and scale to defaults.
		/// </summary>
		private void UpdateObjectMoveGizmo()
		{
			if (SelectedDragAction == DragAction.None)
			{
				// The screen transform is computed here because CurrObjectScreenTrans is assigned
				// in Update after this check would need it.
				Transformation objectScreenTransform = new Transformation(CurrentObject.WorldTransformation);

				Transformation.ConvertToScreen(ref objectScreenTransform, CurrentObject.MyLayer);
				SelectedDragAction = GetObjectTransformSelected(objectScreenTransform.Position);

				if (SelectedDragAction != DragAction.None)
				{
					if (GameInput.MousePressed(GameInput.MouseButton.Left))
					{
						SetDragMoveOffset();
						DragAction = SelectedDragAction;
						SetDragTreshold();
					}

					// The double-click reset applies on any of the three move handles.
					if (GameInput.DoubleClick)
					{
						CurrentObject.SetRotation(0);
						CurrentObject.SetScale(new Vector2(1, 1));
						CurrentObject.AwakePhysics(true);
					}
				}
			}
		}

		/// <summary>
		/// Draws the move gizmo in the same places GetObjectTransformSelected tests. Frame 2 is at
		/// the center, frame 0 is 32 pixels up, and frame 3 is 33 pixels left after the two chained
		/// translations.
		/// </summary>
		private void DrawObjectMoveGizmo()
		{
			Matrix drawMatrix = Matrix.CreateTranslation(CurrObjectScreenTrans.Position.X, CurrObjectScreenTrans.Position.Y, 0);

			_objectTransformGizmoRenderer.Frame = 2;
			_objectTransformGizmoRenderer.Color = GetDragControlColor(SelectedDragAction, DragAction.MoveXY);
			_objectTransformGizmoRenderer.Draw(drawMatrix, SpriteBatch, 0, BlendModeEnum.Additive);

			if (CurrentTool != EditorToolEnum.Path)
			{
				// Axis handles are skipped in the path tool, matching the hit test.
				drawMatrix = drawMatrix * Matrix.CreateTranslation(0, -32, 0);

				// In minimal gizmo mode an axis handle appears only while it is hovered.
				if (SelectedDragAction == DragAction.MoveY || !MinimalGizmoMode)
				{
					_objectTransformGizmoRenderer.Frame = 0;
					_objectTransformGizmoRenderer.Color = GetDragControlColor(SelectedDragAction, DragAction.MoveY);
					_objectTransformGizmoRenderer.Draw(drawMatrix, SpriteBatch, 0, BlendModeEnum.Additive);
				}

				// This translation is added to the earlier −32 in Y, so the net offset is (−33, 0)
				// from the center.
				drawMatrix = drawMatrix * Matrix.CreateTranslation(-33, 32, 0);

				if (SelectedDragAction == DragAction.MoveX || !MinimalGizmoMode)
				{
					_objectTransformGizmoRenderer.Frame = 3;
					_objectTransformGizmoRenderer.Color = GetDragControlColor(SelectedDragAction, DragAction.MoveX);
					_objectTransformGizmoRenderer.Draw(drawMatrix, SpriteBatch, 0, BlendModeEnum.Additive);
				}
			}

			if (SelectedDragAction == DragAction.MoveXY || DragAction == DragAction.MoveXY)
			{
				this.Cursor.Text = string.Format("Move XY: {0}, {1}", CurrentObject.Position.X.ToString("0.##", Utils.FloatFI), CurrentObject.Position.Y.ToString("0.##", Utils.FloatFI));
			}
			else if (SelectedDragAction == DragAction.MoveX || DragAction == DragAction.MoveX)
			{
				this.Cursor.Text = string.Format("Move X: {0}, {1}", CurrentObject.Position.X.ToString("0.##", Utils.FloatFI), CurrentObject.Position.Y.ToString("0.##", Utils.FloatFI));
			}
			else if (SelectedDragAction == DragAction.MoveY || DragAction == DragAction.MoveY)
			{
				this.Cursor.Text = string.Format("Move Y: {0}, {1}", CurrentObject.Position.X.ToString("0.##", Utils.FloatFI), CurrentObject.Position.Y.ToString("0.##", Utils.FloatFI));
			}
		}

		/// <summary>
		/// Stores in DragOffset.X the angle between the object's rotation and the cursor direction.
		/// Y is left as it was.
		/// </summary>
		private void SetDragRotationOffset()
		{
			DragOffset = new Vector2(
				CurrentObject.Rotation - Utils.GetRotationTo(CurrentObject.WorldTransformation.Position, CursorWorldPos, 0),
				DragOffset.Y);
		}

		/// <summary>
		/// The offset is taken to the main part's position, because MoveXY in Update moves the main
		/// part to cursor plus this offset.
		/// </summary>
		private void SetDragMoveOffset()
		{
			DragOffset = CurrentObject.GetMainPart().Position - Cursor.GetCurrentLayerPosition();
		}
		#endregion

		#region [ Input ]
		/// <summary>
		/// Editor key checks return false while IsKeyboardFree is false. Code that calls
		/// GameInput.SystemKeyPressed directly, such as P for pause and Ctrl+L, skips this check.
		/// </summary>
		public bool KeyPressed(Keys key)
		{
			if (!IsKeyboardFree)
				return false;
			return GameInput.SystemKeyPressed(key);
		}

		/// <summary>
		/// Held-key variant with the same keyboard-focus check.
		/// </summary>
		public bool KeyDown(Keys key)
		{
			if (!IsKeyboardFree)
				return false;
			return GameInput.SystemKeyDown(key);
		}

		/// <summary>
		/// Writes the level's loader file. A directory archive puts it inside that archive, a level
		/// with no archive puts it beside the level file, and any other archive type uses the first
		/// directory archive or logs an error. For example, archive "content" and level
		/// "levels/forest/level.x" give "content/levels/forest/loader.jnl".
		/// </summary>
		private void SaveLevel()
		{
			string fileName;

			if (CurrentLevel.ContentArchive != null && CurrentLevel.ContentArchive.Type == ContentArchiveTypeEnum.Directory)
			{
				fileName = Path.Combine(CurrentLevel.ContentArchive.Name, Path.GetDirectoryName(CurrentLevel.FileName), "loader.jnl");
			}
			else if (CurrentLevel.ContentArchive == null)
			{
				fileName = Path.Combine(Path.GetDirectoryName(CurrentLevel.FileName), "loader.jnl");
			}
			else
			{
				var archive = GameContent.GetFirstArchive(ContentArchiveTypeEnum.Directory);
				if (archive != null)
				{
					fileName = Path.Combine(archive.Name, Path.GetDirectoryName(CurrentLevel.FileName), "loader.jnl");
				}
				else
				{
					GameCore.LogErr("Unable to save level - No content dir is defined.");

					return;
				}
			}
			// The backup name inserts "_back" before the extension, for example loader_back.jnl in
			// the same folder.
			string backFile = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + "_back" + Path.GetExtension(fileName));

			// Prepis backup
			try
			{
				// The old loader is copied over the backup first. A failed copy, for example on
				// the first save when no loader exists, is ignored and the save goes ahead.
				File.Copy(fileName, backFile, true);
			}
			catch
			{
			}
			// An undo snapshot follows the save.
			CurrentLevel.SaveLoader(fileName);
			Undo.SaveUndo("Save level");
			
		}

		/// <summary>
		/// Counts enabled editor sets; ParseInput uses it to see whether a digit key left none
		/// enabled.
		/// </summary>
		public int GetEnabledEditorSetCount()
		{
			int count = 0;

			foreach (var set in EditorSetEnabledArray)
			{
				if (set)
					count++;
			}

			return count;
		}

		/// <summary>
		/// Hooked to the atlas list in Init. The picked atlas is passed to the emitter panel only
		/// while that panel is enabled and not switched off, which Update decides from whether the
		/// current object has an emitter.
		/// </summary>
		private void OnAtlasSelected(SpriteAtlas atlas, int frame)
		{
			if (_panelEmitter.IsEnabled && !_panelEmitter.IsOff)
			{
				_panelEmitter.SetAtlas(atlas);
			}
		}

		/// <summary>
		/// Copies each part's IsEnabled flag from the source object to the part with the same Id
		/// anywhere under the target. ReloadCurrentObject uses it so parts hidden for emitter
		/// editing stay hidden on the rebuilt object.
		/// </summary>
		void SetSamePartEditValues(GameObject goSource, GameObject goTarget)
		{
			if (goSource == goTarget)
			{
				return;
			}

			foreach (var goPart in goSource.GetPartList())
			{
				// Parts missing from the target are skipped.
				var goTargetPart = goTarget.GetChildByIdDeep(goPart.Id);
				if (goTargetPart != null)
				{
					if (goTargetPart.IsEnabled != goPart.IsEnabled)
					{
						goTargetPart.IsEnabled = goPart.IsEnabled;
					}
				}
			}
		}

		#endregion

		#region [ Update ]
		/// <summary>
		/// Ctrl+F2 toggles polygon display and Ctrl+F3 path display. Each returns early, so only
		/// one of them acts per frame.
		/// </summary>
		private void ParseInputTools()
		{
			if (GameInput.ControlDown && KeyPressed(Keys.F2))
			{
				IsShowPolygonEnabled = !IsShowPolygonEnabled;
				return;
			}
			if (GameInput.ControlDown && KeyPressed(Keys.F3))
			{
				IsShowPathEnabled = !IsShowPathEnabled;
				return;
			}
		}

		/// <summary>
		/// Handles editor keyboard shortcuts and the mouse wheel. Tools and the scroll bar parse
		/// input first. Several blocks are chained with else-if, so some combinations act only once
		/// per frame.
		/// </summary>
		private void ParseInput(float elapsedTime)
		{
			// Cleared each frame and set again below while Insert is held, so the drag reset at
			// the end of Update can tell a keyboard layer drag is still running.
			_keyboardDrag = false;

			// The path tool, the timeline tool and the scroll bar see input before the editor's
			// own shortcuts. After them, P without Ctrl toggles the game pause.
			this.ToolPath.ParseInput();
			this.ToolTimeLine.ParseInput();
			_levelScrollBar.ParseInput();

			// Pauza
			if (!GameCore.Console.IsActive && IsKeyboardFree && !GameInput.ControlDown && GameInput.SystemKeyPressed(Keys.P))
				_gameCore.Pause(!GameCore.IsPaused);

			// Posun kamery
			if (!KeyDown(Keys.OemBackslash))
			{
				// Arrow keys pan at 1000 units per second, times 3 with Shift, 5 with Ctrl, and 15
				// with both. For example, 0.016 s at 1000 moves 16 units. Panning is off while
				// backslash is held, because the arrows then nudge the loop line.
				int camSpeed = 1000;
				if (GameInput.ShiftDown) camSpeed *= 3;
				if (GameInput.ControlDown) camSpeed *= 5;

				if (KeyDown(Keys.Left))
					CurrentLevel.Camera.Position.X -= camSpeed * elapsedTime;
				else if (KeyDown(Keys.Right))
					CurrentLevel.Camera.Position.X += camSpeed * elapsedTime;

				if (KeyDown(Keys.Up))
					CurrentLevel.Camera.Position.Y -= camSpeed * elapsedTime;
				else if (KeyDown(Keys.Down))
					CurrentLevel.Camera.Position.Y += camSpeed * elapsedTime;
			}

			// 0 - 9
			for (int number = 0; number <= 9; number++)
			{
				// Digit keys 0 to 9 map to editor sets via Keys.D0 + number, which relies on the
				// digit keys being consecutive.
				if (KeyPressed(Keys.D0 + number))
				{
					if (GameInput.ControlDown)
					{
						// Ctrl+digit flips one set and records whether it is now off by hand, so
						// the "show all" step below leaves it off.
						EditorSetEnabledArray[number] = !EditorSetEnabledArray[number];
						EditorSetManualyDisabledArray[number] = !EditorSetEnabledArray[number];
						RefreshPartDataList();

					}
					else
					{
						// A plain digit works as a solo toggle. For example, from all on, pressing
						// 3 flips set 3 off, 9 sets remain, so everything is cleared and only set
						// 3 is switched on. Pressing 3 again flips it off, 0 remain, so every set
						// not switched off by hand comes back.
						EditorSetEnabledArray[number] = !EditorSetEnabledArray[number];

						// No set left enabled means "show all again", skipping sets marked as
						// manually disabled.
						if (GetEnabledEditorSetCount() == 0)
						{
							for (int i = 0;i <= 9;i++)
							{
								if (!EditorSetManualyDisabledArray[i])
									EditorSetEnabledArray[i] = true;
							}
						} 
						else
						{
							// Otherwise only the pressed set stays enabled.
							for (int i = 0;i <= 9;i++)
							{
								EditorSetEnabledArray[i] = false;
							}
							EditorSetEnabledArray[number] = true;
						}

						
						RefreshPartDataList();
					}
				}
			}

			// Minus
			if (KeyPressed(Keys.OemMinus))
			{
				// Minus focuses the part list's search field. Numpad multiply puts "*" there to
				// start a substring search, or, with Ctrl in the emitter tool, into the atlas
				// list's search.
				_panelPartDataList.SetSearchFocus(true);
			}
			else if (KeyPressed(Keys.Multiply))
			{
				if (!GameInput.ControlDown)
				{
					_panelPartDataList.SetSearchValue("*");
				}
				else if (CurrentTool == EditorToolEnum.Emiter)
				{
					_panelAtlasList.SetSearchValue("*");
				}
			}

			// X Mover
			if (KeyPressed(Keys.M))
			{
				// M controls the object mover. Alt switches its speed between 1 and 2, Ctrl+Shift
				// selects its next mode, and Ctrl starts it on the current object's main part.
				if (GameInput.AltDown)
				{
					if (_objectMover.Speed == 1)
					{
						_objectMover.Speed = 2;
					}
					else
					{
						_objectMover.Speed = 1;
					}
				}
				else if (GameInput.ControlDown)
				{
					if (GameInput.ShiftDown)
					{
						_objectMover.NextMode();
					}
					else 
					{
						// Ctrl+M stops the mover when nothing is selected or it already moves this
						// object, so the same shortcut toggles it.
						if (CurrentObject == null || _objectMover.MyObject == CurrentObject.GetMainPart())
						{
							_objectMover.Stop();
						}
						else
						{
							_objectMover.Start(CurrentObject.GetMainPart());
						}
					}
				}
			}

			// Undo / Redo
			if (GameInput.ControlDown && KeyPressed(Keys.Z))
			{
				// Selection is cleared before undo or redo restores a snapshot, so editor state
				// does not point at objects replaced by it. Ctrl+Z, Ctrl+Y, F8, F9, F10 and Ctrl+S
				// form one chain, so at most one acts per frame.
				UnselectAll();
				Undo.DoUndo();
			}
			else if (GameInput.ControlDown && KeyPressed(Keys.Y))
			{
				UnselectAll();
				Undo.DoRedo();
			}

			// Nastrihovacka
			else if (KeyPressed(Keys.F8))
			{
				// Ctrl+F8 toggles between modes 0 and 1, and plain F8 between 0 and 2. For
				// example, from mode 1 F8 gives 2 and a second F8 gives 0.
				if (GameInput.ControlDown)
				{
					ScissorsMode = ScissorsMode == 1 ? 0 : 1;
				}
				else
				{
					ScissorsMode = ScissorsMode == 2 ? 0 : 2;
				}
			}

			// Behavior
			else if (KeyPressed(Keys.F9))
			{
				// Ctrl+F9 switches behavior updates for the whole level. The undo snapshot is
				// taken before enabling, so undo returns to the state before the simulation ran.
				if (GameInput.ControlDown)
				{
					// No snapshot when switching off, only when switching on.
					if (!IsUpdateBehaviorsEnabled)
						Undo.SaveUndo("Behaviors");

					IsUpdateBehaviorsEnabled = !IsUpdateBehaviorsEnabled;
				}
				else
				{
					if (CurrentObject != null)
					{
						CurrentObject.IsUpdateInEditorEnabled = !CurrentObject.IsUpdateInEditorEnabled;
					}
					else if (SelectedObject != null)
					{
						SelectedObject.IsUpdateInEditorEnabled = !SelectedObject.IsUpdateInEditorEnabled;
					}
				}
			}

			// Panely on / off
			else if (KeyPressed(Keys.F10))
			{
				// F10 hides or shows the panels in _panelList and the layer bar. The tool bar and
				// scroll bar stay visible.
				IsNoPanelModeEnabled = !IsNoPanelModeEnabled;
			}

			// Save
			else if (GameInput.ControlDown && KeyPressed(Keys.S))
			{
				// Ctrl+S writes the loader file through SaveLevel.
				SaveLevel();
			}

			// Reload part data + editor level
			if (KeyPressed(Keys.L) && !GameInput.ControlDown)
			{
				// L without Ctrl reloads constants. It then reloads the part data picked for
				// placement, or otherwise rebuilds the current object from freshly loaded part
				// data.
				DataConstant.Reload();

				// A placement part is reloaded through its main part data. The new instance
				// replaces the dictionary entry in whichever content holds it, and keys are
				// lowercase ids.
				if (CurrentPartData != null)
				{
					var newPartData = ReloadPartData(CurrentPartData.GetMainPartData().Id);
					// The level's dictionary is updated if it has the id; otherwise the global one
					// is.
					if (CurrentLevel.Content.PartDatas.ContainsKey(newPartData.Id.ToLower()))
					{
						CurrentLevel.Content.PartDatas[newPartData.Id.ToLower()] = newPartData;
					}
					else
					{
						GameCore.GlobalContent.PartDatas[CurrentPartData.GetMainPartData().Id.ToLower()] = newPartData;
					}
					RefreshPartDataList();
					// Cleared first so that SetCurrentPartData sees a change and rebuilds the
					// creator object from the new data.
					CurrentPartData = null;
					SetCurrentPartData(newPartData);
				}
				else
				{
					// Without placement part data, the current object is rebuilt.
					ReloadCurrentObject();
				}
			}
			else if (GameInput.SystemKeyPressed(Keys.L) && GameInput.ControlDown)
			{
				// Ctrl+L uses SystemKeyPressed, so it works even while a text field has focus.
				// Focus is dropped before and after, and the key press is cancelled so later
				// checks in this frame do not react to it.
				SetFocusComponent(null);
				DataConstant.Reload();
				UnselectAll();
				GameInput.CancelKeyPressed();
				SetFocusComponent(null);

				// Ctrl+Shift+L also reloads the campaign and the whole level through
				// ReloadLevelFull; Ctrl+L alone calls the level's own Reload.
				if (GameInput.ShiftDown)
				{
					ReloadLevelFull();
				}
				else
				{
					CurrentLevel.Reload();
				}
			}

			// Panel Info
			if (KeyPressed(Keys.I))
			{
				if (GameInput.ControlDown)
				{
					_panelGameObjectDebug.ToggleEnabled();
				}
				else if (GameInput.ShiftDown)
				{
					_panelBehaviorEvent.ToggleEnabled();
				}
				else
				{
					_panelGameObject.ToggleEnabled();
				}
			}

			// Open objects panel
			else if (KeyPressed(Keys.O))
			{
				// Alt+O picks the hovered object's part data, or else the current object's, for
				// placement.
				if (GameInput.AltDown)
				{
					if (CurrentObject != null || SelectedObject != null)
						SetCurrentPartData((SelectedObject ?? CurrentObject).PartData);
				}
				else if (GameInput.ControlDown)
				{
					if (GameInput.ShiftDown)
					{
						// Ctrl+Shift+O cycles the list mode All → Visible → Activated → All and
						// rebuilds the list; Ctrl+O shows or hides the list panel.
						if (_objectListMode == ObjectListModeEnum.All)
						{
							_objectListMode = ObjectListModeEnum.Visible;
						}
						else if (_objectListMode == ObjectListModeEnum.Visible)
						{
							_objectListMode = ObjectListModeEnum.Activated;
						}
						else
						{
							_objectListMode = ObjectListModeEnum.All;
						}
						RefreshObjectList();
					}
					else
					{
						_panelObjectList.ToggleEnabled();
					}
				}
			}

			else if (CurrentTool == EditorToolEnum.Polygon)
			{
				// Polygon shortcuts act on the hovered object, or else the current one, and only
				// if it has a polygon renderer.
				GameObject controlObject = SelectedObject ?? CurrentObject;
				if (controlObject != null && controlObject.PolygonRenderer != null)
				{
					// Space moves the object's pivot to the cursor, or with Ctrl to the center of
					// the polygon's bounds. The vertices shift the other way, so the shape stays
					// where it is on screen.
					if (KeyPressed(Keys.Space))
					{
						Vector2 move;
						Matrix scaleMat;

						if (GameInput.ControlDown)
						{
							var half = controlObject.PolygonRenderer.BoundingTopLeft + (controlObject.PolygonRenderer.BoundingBottomRight - controlObject.PolygonRenderer.BoundingTopLeft) / 2;
							var transPosition = Vector2.Transform(half, controlObject.WorldMatrix);
							move = controlObject.WorldPosition - transPosition;
						}
						else
						{
							move = controlObject.WorldPosition - CursorWorldPos;
						}

						// The world offset is turned into local vertex units by undoing rotation
						// and dividing by scale. For example, with scale 2 and the cursor 10 units
						// right of the pivot, move is (−10, 0), vertices shift by (−5, 0) locally,
						// and the position then moves +10, putting the pivot under the cursor.
						scaleMat = Matrix.CreateRotationZ(-controlObject.WorldRotation) * Matrix.CreateScale(1/controlObject.WorldScale.X, 1/controlObject.WorldScale.Y, 1);

						controlObject.PolygonRenderer.MoveAllVertices(Vector2.Transform(move, scaleMat));
						controlObject.PolygonRenderer.RecalculateData();
						controlObject.UpdateVisibilityRect();
						

						// Fix position
						controlObject.SetPosition(controlObject.WorldPosition - move);

					}
					else if (KeyPressed(Keys.R))
					{
						// R advances the texture mapping from Free to RelativeToPivot to
						// RelativeToLevel; RelativeToLevel is left unchanged.
						if (controlObject.PolygonRenderer.TextureMappingMode == PolygonTextureMappingModeEnum.Free)
						{
							controlObject.PolygonRenderer.TextureMappingMode = PolygonTextureMappingModeEnum.RelativeToPivot;
						}
						else if (controlObject.PolygonRenderer.TextureMappingMode == PolygonTextureMappingModeEnum.RelativeToPivot)
						{
							controlObject.PolygonRenderer.TextureMappingMode = PolygonTextureMappingModeEnum.RelativeToLevel;
						}
					}
					else if (KeyDown(Keys.T))
					{
						// Holding T drags the texture offset with the left mouse button, and
						// Ctrl+T resets it to zero. Claiming SelectedDragAction stops other hit
						// tests this frame.
						Cursor.Text = string.Format("Move texture offset ({0}) of {1}", controlObject.PolygonRenderer.TextureOffset, controlObject.Id);
						if (KeyPressed(Keys.T) && GameInput.ControlDown)
						{
							controlObject.PolygonRenderer.TextureOffset = Vector2.Zero;
						}

						SelectedDragAction = DragAction.MoveTexture;

						// Offsets are in texture-size units. For example, with a 256 pixel wide
						// texture, moving the cursor 128 units right lowers the X offset by 0.5.
						Vector2 textureSize = new Vector2(controlObject.PolygonRenderer.Data.Texture.Width, controlObject.PolygonRenderer.Data.Texture.Height);
						if (GameInput.MousePressed(GameInput.MouseButton.Left))
						{
							// At the press, DragOffset keeps cursor/size plus the current offset,
							// so the texture does not jump when the drag starts.
							DragOffset = (CursorWorldPos / textureSize) + controlObject.PolygonRenderer.TextureOffset;
						}
						if (GameInput.MouseDown(GameInput.MouseButton.Left))
						{
							DragAction = DragAction.MoveTexture;
							controlObject.PolygonRenderer.TextureOffset = -((CursorWorldPos / textureSize) - DragOffset);
						}
					}
				}
			}

			// Select player 1
			else if (KeyPressed(Keys.H) && GameInput.ControlDown && GameInput.ShiftDown)
			{
				// Ctrl+Shift+H selects the first hero's object; it assumes HeroList has at least
				// one entry.
				SetCurrentObject(GameJnG.HeroList[0].MyObject);
			}

			// GoTo position in level
			if (GameInput.AltDown && KeyPressed(Keys.Home))
			{
				// Alt+Home moves the camera to the level origin. Alt+End moves it to X = level
				// width minus 1920.
				CurrentLevel.Camera.Position = new Vector2(0, 0);
			}
			else if (GameInput.AltDown && KeyPressed(Keys.End))
			{
				// Plain Home is part of this chain, so Alt+Home and group alignment never act
				// together.
				CurrentLevel.Camera.Position = new Vector2(CurrentLevel.Size.X - 1920f, 0);
			}

			else if (CurrentSelectionGroup != null && CurrentSelectionGroup.SelectionObject != null && CurrentSelectionGroup.SelectionObject.ChildObjectListFront != null &&
				CurrentSelectionGroup.SelectionObject.ChildObjectListFront.Count > 0 && !GameInput.AltDown && KeyPressed(Keys.Home))
			{
				// Zarovnej pozice
				Undo.SaveUndo("Same pos");

				// Home aligns the group's members on the center of their position bounds, measured
				// in Position units relative to the selection object. For example, member Y values
				// 10, 30 and 70 give a center of 40.
				Vector2 min = new Vector2(float.MaxValue);
				Vector2 max = new Vector2(float.MinValue);

				foreach (GameObject obj in CurrentSelectionGroup.SelectionObject.ChildObjectListFront)
				{
					if (obj.Position.X < min.X) min.X = obj.Position.X;
					if (obj.Position.Y < min.Y) min.Y = obj.Position.Y;

					if (obj.Position.X > max.X) max.X = obj.Position.X;
					if (obj.Position.Y > max.Y) max.Y = obj.Position.Y;
				}

				// Midpoint of the bounding box, not the average of positions.
				Vector2 center = (min + max) / 2;

				foreach (GameObject obj in CurrentSelectionGroup.SelectionObject.ChildObjectListFront)
				{
					var oldPos = obj.Position;

					// Ctrl aligns X into a column; plain Home aligns Y into a row.
					if (GameInput.ControlDown)
					{
						var fixMove = new Vector2(center.X, oldPos.Y) - obj.Position;
						// MoveObject gets the world target, the local target plus the selection
						// object's world position, and fixMove, so paths and trigger points shift
						// by the same amount. SetPosition then writes the member's local position
						// directly.
						MoveObject(obj, new Vector2(center.X, obj.Position.Y) + CurrentSelectionGroup.SelectionObject.WorldPosition, fixMove);
						obj.SetPosition(center.X, oldPos.Y);
					}
					else
					{
						var fixMove = new Vector2(oldPos.X, center.Y) - obj.Position;
						MoveObject(obj, new Vector2(obj.Position.X, center.Y) + CurrentSelectionGroup.SelectionObject.WorldPosition, fixMove);
						obj.SetPosition(oldPos.X, center.Y);
					}
				}
			}

			// Drag layers
			if (CurrentTool != EditorToolEnum.Path && CurrentTool != EditorToolEnum.Polygon && CurrentTool != EditorToolEnum.Emiter && KeyDown(Keys.Insert))
			{
				// Holding Insert outside the path, polygon and emitter tools arms a layer drag.
				// Selection is cleared, and Ctrl chooses vertical instead of horizontal.
				UnselectAll();
				if (GameInput.ControlDown)
				{
					SelectedDragAction = DragAction.LayerMoveY;
				}
				else
				{
					SelectedDragAction = DragAction.LayerMoveX;
				}

				// On the first frame the left button is down, every object in enabled layers at or
				// right of (or below) the cursor's main-layer position is captured. The list stays
				// until UpdateMoveLayer clears it on release.
				if (_dragLayerObjectList == null && GameInput.MouseDown(GameInput.MouseButton.Left))
				{
					_dragLayerObjectList = new List<GameObject>();
					var currpos = Cursor.GetMainLayerPosition();

					foreach (Layer layer in CurrentLevel.LayerList)
					{
						if (layer.IsEnabledByEditor && layer.IsEnabled)
						{
							foreach (var obj in layer.GameObjectList)
							{
								// The comparison uses each object's position converted to the main
								// layer, so parallax layers split at the same screen line.
								if (((SelectedDragAction == DragAction.LayerMoveX) && (obj.GetMainLayerPosition().X >= currpos.X)) ||
									((SelectedDragAction == DragAction.LayerMoveY) && (obj.GetMainLayerPosition().Y >= currpos.Y)))
								{
									_dragLayerObjectList.Add(obj);
								}
							}
						}
					}
					// Safe points move only if the main layer is enabled, since they live in
					// main-layer coordinates.
					if (CurrentLevel.MainLayer.IsEnabledByEditor && CurrentLevel.MainLayer.IsEnabled)
					{
						_dragLayerSafePointList = new List<SafePoint>();
						foreach (var p in CurrentLevel.SafePointList)
						{
							if (((SelectedDragAction == DragAction.LayerMoveX) && (p.Position.X >= currpos.X)) ||
								((SelectedDragAction == DragAction.LayerMoveY) && (p.Position.Y >= currpos.Y)))
							{
								_dragLayerSafePointList.Add(p);
							}
						}
					}
					else
					{
						_dragLayerSafePointList = null;
					}
					// Both the per-frame reference and the drag origin start at the press
					// position.
					_dragLayerOffset = Cursor.GetMainLayerPosition();
					_dragLayerStart = _dragLayerOffset;
				}

				// Marks a keyboard drag so the end-of-Update reset does not clear DragAction while
				// Insert is held.
				_keyboardDrag = true;
			}

			// Ctrl+Space copies scale and rotation from the current object to the hovered one.
			if (SelectedObject != null && KeyPressed(Keys.Space) && GameInput.ControlDown && CurrentObject != null && SelectedObject != CurrentObject)
			{
				SelectedObject.SetScale(CurrentObject.Scale);
				SelectedObject.SetRotation(CurrentObject.Rotation);
			}

			// Set object physic property
			if (KeyPressed(Keys.P) && GameInput.ControlDown)
			{
				// Ctrl+P toggles whether the hovered or current object has a physics body. Any
				// existing body is destroyed first.
				GameObject controlObject = SelectedObject ?? CurrentObject;
				if (controlObject != null)
				{
					if (controlObject.RigidBody != null)
					{
						controlObject.RigidBody.Destroy();
						controlObject.RigidBody = null;
					}
					// Turning physics on recreates the body only if the object's current state
					// allows it, that is, physics is enabled or the state does not use that flag.
					if (controlObject.CreatePhysBody)
					{
						controlObject.CreatePhysBody = false;
					}
					else
					{
						controlObject.CreatePhysBody = true;
						if (controlObject.CurrentState != null)
						{
							if (controlObject.CurrentState.PhysEnabled || !controlObject.CurrentState.UsePhysEnabled)
							{
								controlObject.CreateRigidBodyByData();
								controlObject.CreateRigidBodyByPoygonRenderer();
							}
						}
					}

					// For a group, every member follows the new setting of the control object, and
					// each member's body is destroyed and rebuilt the same way.
					if (IsGroupSelected)
					{
						foreach (GameObject obj in CurrentSelectionGroup.SelectionObject.ChildObjectListFront)
						{
							if (obj.RigidBody != null)
							{
								obj.RigidBody.Destroy();
								obj.RigidBody = null;
							}
							obj.CreatePhysBody = controlObject.CreatePhysBody;
							if (obj.CreatePhysBody)
							{
								if (obj.CurrentState.PhysEnabled || !obj.CurrentState.UsePhysEnabled)
								{
									obj.CreateRigidBodyByData();
									obj.CreateRigidBodyByPoygonRenderer();
								}
							}
						}
					}

				}
			}

			// Move Loop
			if (KeyDown(Keys.OemBackslash))
			{
				// Holding backslash edits CurrentLayer's loop. Ctrl edits the loop end offset, and
				// plain backslash edits the loop line. Arrows nudge by 1, and the left button
				// places the value at the cursor.
				SelectedDragAction = DragAction.LoopX;
				float loopX = CurrentLayer.LoopX;
				float loopOffsetX = CurrentLayer.LoopOffsetX;

				if (GameInput.ControlDown)
				{
					Cursor.Text = string.Format("Place loop offset - X: {0}", CurrentLayer.LoopOffsetX);
					if (KeyPressed(Keys.Left))
					{
						loopOffsetX -= 1;
					}
					else if (KeyPressed(Keys.Right))
					{
						loopOffsetX += 1;
					}
					else if (GameInput.MouseDown(GameInput.MouseButton.Left) && loopX < int.MaxValue)
					{
						// With the mouse, the offset becomes the cursor's distance from the loop
						// line.
						loopOffsetX = CursorWorldPos.X - CurrentLayer.LoopX;
					}
				}
				else
				{
					Cursor.Text = string.Format("Place loop line - X: {0}", CurrentLayer.LoopX);
					if (KeyPressed(Keys.Left))
					{
						loopX -= 1;
					}
					else if (KeyPressed(Keys.Right))
					{
						loopX += 1;
					}
					else if (GameInput.MouseDown(GameInput.MouseButton.Left))
					{
						// The loop line snaps to the cursor's X truncated to an integer.
						loopX = (int)CursorWorldPos.X;
					}
				}

				// The offset never goes below 1920. For example, LoopX 1000 with the cursor at
				// 2500 gives 1500, which becomes 1920.
				if (loopOffsetX < 1920f)
				{
					loopOffsetX = 1920f;
				}

				CurrentLayer.LoopX = loopX;
				CurrentLayer.LoopOffsetX = loopOffsetX;
			}

			// Shortcuts below need a current object.
			if(CurrentObject != null)
			{
				// Go to object's physic body
				if (KeyPressed(Keys.J) && GameInput.ControlDown)
				{
					// Ctrl+J pins the current object to the object under the cursor with a
					// revolute joint. The anchor is the cursor point, expressed relative to each
					// body's position in physics units. Both objects need rigid bodies.
					var gobPb = GameLevel.GetGameObjectAtPoint(CurrentLevel.CurrentLayer.VisibleGameObjectList, CursorWorldPos, true, false, true, CurrentObject);
				
					if (gobPb != null && gobPb.RigidBody != null && CurrentObject.RigidBody != null)
					{
						// Vytvor joint
						var pt1 = ConvertUnits.ToSimUnits(Cursor.GetCurrentLayerPosition() - CurrentObject.WorldPosition);
						var pt2 = ConvertUnits.ToSimUnits(Cursor.GetCurrentLayerPosition() - gobPb.WorldPosition);
						CurrentObject.RigidBody.AddJoint(JointType.Revolute, gobPb.RigidBody, pt1, pt2);
					}
				}

				// rotuj pin joint
				else if (KeyPressed(Keys.A) && CurrentObject.RigidBody != null)
				{
					// A moves the anchor of the first joint in the current body's list to the
					// cursor. It sets the anchor on whichever side of the joint belongs to the
					// current object.
					var joints = CurrentObject.RigidBody.GetJointList();

					if (joints != null)
					{
						RevoluteJoint revolute = joints.FirstOrDefault() as RevoluteJoint;

						if (revolute != null)
						{
							Vector2 anchor = ConvertUnits.ToSimUnits(Cursor.GetCurrentLayerPosition()) ;

							if (revolute.BodyA == CurrentObject.RigidBody.PhysBody)
							{
								revolute.WorldAnchorA = anchor;
							}
							else
							{
								revolute.WorldAnchorB = anchor;
							}
						}
					}
				}

				// move objectu
				int zDistance = 0;
				// Without Shift, brackets change ZOrder by 1, or 10 with Ctrl, and clamp it to the
				// range −1000 to 1000.
				if (!GameInput.ShiftDown)
				{
					if (KeyPressed(Keys.OemCloseBrackets))
					{
						if (GameInput.ControlDown)
						{
							zDistance = 10;
						}
						else
						{
							zDistance = 1;
						}
					}
					else if (KeyPressed(Keys.OemOpenBrackets))
					{
						if (GameInput.ControlDown)
						{
							zDistance -= 10;
						}
						else
						{
							zDistance = -1;
						}
					}
					// For a group, each member gets the same change and its own clamp.
					if (zDistance != 0)
					{
						CurrentObject.ZOrder += zDistance;

						if (CurrentObject.ZOrder >= 1000)
						{
							CurrentObject.ZOrder = 1000;
						}
						else if (CurrentObject.ZOrder < -1000)
						{
							CurrentObject.ZOrder = -1000;
						}

						if (IsGroupSelected)
						{
							foreach (GameObject obj in CurrentObject.ChildObjectListFront)
							{
								obj.ZOrder += zDistance;
								if (obj.ZOrder >= 1000)
								{
									obj.ZOrder = 1000;
								}
								else if (obj.ZOrder < -1000)
								{
									obj.ZOrder = -1000;
								}
							}
						}
					}
				}
				else
				{
					// With Shift, brackets reorder the layer's GameObjectList instead. "]" moves
					// the object, or each group member, to the end, and "[" moves it to the start.
					if (KeyPressed(Keys.OemCloseBrackets))
					{
						if (CurrentSelectionGroup != null && CurrentSelectionGroup.SelectionObject == CurrentObject)
						{
							for (int i = CurrentSelectionGroup.ObjectList.Count - 1;i >= 0;i--)
							{
								var go = CurrentSelectionGroup.ObjectList[i];

								int index = CurrentObject.MyLayer.GameObjectList.IndexOf(go);
								if (index >= 0)
								{
									CurrentObject.MyLayer.GameObjectList.RemoveAt(index);
									CurrentObject.MyLayer.GameObjectList.Add(go);
								}
							}
						}
						else
						{
							int index = CurrentObject.MyLayer.GameObjectList.IndexOf(CurrentObject);
							if (index >= 0)
							{
								CurrentObject.MyLayer.GameObjectList.RemoveAt(index);
								CurrentObject.MyLayer.GameObjectList.Add(CurrentObject);
							}
						}
					}
					else if (KeyPressed(Keys.OemOpenBrackets))
					{
						// Same start-of-list move applied to each member of the group.
						if (CurrentSelectionGroup != null && CurrentSelectionGroup.SelectionObject == CurrentObject)
						{
							foreach (var go in CurrentSelectionGroup.ObjectList)
							{
								int index = CurrentObject.MyLayer.GameObjectList.IndexOf(go);
								if (index >= 0)
								{
									CurrentObject.MyLayer.GameObjectList.RemoveAt(index);
									CurrentObject.MyLayer.GameObjectList.Insert(0, go);
								}
							}
						}
						else
						{
							int index = CurrentObject.MyLayer.GameObjectList.IndexOf(CurrentObject);
							if (index >= 0)
							{
								CurrentObject.MyLayer.GameObjectList.RemoveAt(index);
								CurrentObject.MyLayer.GameObjectList.Insert(0, CurrentObject);
							}
						}
					}
				}

				// Flip objectu
				if (KeyPressed(Keys.F))
				{
					// F calls SwapFlip(true, false) and Ctrl+F calls SwapFlip(false, true).
					if (GameInput.ControlDown)
					{
						CurrentObject.SwapFlip(false, true);
					}
					else
					{
						CurrentObject.SwapFlip(true, false);
					}
				}

				// Delete
				if ((CurrentTool == EditorToolEnum.Object || (CurrentTool == EditorToolEnum.Path && SelectedDragAction == DragAction.None && DragAction == DragAction.None && CurrentEventNode == null))
					&& DeleteObjectAllowed && FocusComponent == null && !GameInput.ControlDown && SelectedTriggerPointObject == null && KeyPressed(Keys.Delete))
				{
					// Delete works in the object tool, or in the path tool when nothing is
					// hovered, dragged or selected as an event node. DeleteObjectAllowed is
					// cleared earlier in the frame by safe-point or trigger-point deletes, so one
					// key press removes only one thing.
					CurrentObject.Destroy();
					UnselectAll();
					// References to destroyed objects are removed from timelines and path events,
					// and the object list is rebuilt in the next Update.
					UnlinkDestroyedObjects();
					_refreshObjecttListRequest = true;
					Undo.SaveUndo("del");
				}

				// Duplikuj
				else if (GameInput.ControlDown && KeyPressed(Keys.C))
				{
					// Ctrl+C clones at the cursor; Ctrl+Shift+C keeps the original Y and takes
					// only the cursor's X.
					if (GameInput.ShiftDown)
					{
						CloneObject(CurrentObject, new Vector2(Cursor.GetCurrentLayerPosition().X, CurrentObject.WorldPosition.Y));
					}
					else
					{
						CloneObject(CurrentObject, Cursor.GetCurrentLayerPosition());
					}
					Undo.SaveUndo("copy");
				}

				else
				{
					// Move object
					float fStep;
					// Numpad 4, 6, 8 and 2 move by 1 unit, or 10 with Ctrl.
					if (GameInput.ControlDown)
						fStep = 10;
					else
						fStep = 1;

					if (KeyPressed(Keys.NumPad4))
						MoveObject(CurrentObject, new Vector2(CurrentObject.Position.X - fStep, CurrentObject.Position.Y));
					else if (KeyPressed(Keys.NumPad6))
						MoveObject(CurrentObject, new Vector2(CurrentObject.Position.X + fStep, CurrentObject.Position.Y));
					else if (KeyPressed(Keys.NumPad8))
						MoveObject(CurrentObject, new Vector2(CurrentObject.Position.X, CurrentObject.Position.Y - fStep));
					else if (KeyPressed(Keys.NumPad2))
						MoveObject(CurrentObject, new Vector2(CurrentObject.Position.X, CurrentObject.Position.Y + fStep));

					// Rotate object
					if (GameInput.ControlDown)
						fStep = MathHelper.PiOver4;
					else
						fStep = MathHelper.PiOver2 / 90;

					// Numpad 7 and 9 rotate by 1° (π/2 ÷ 90), or by 45° with Ctrl.
					if (KeyPressed(Keys.NumPad7))
						CurrentObject.SetRotation(CurrentObject.Rotation - fStep);
					else if (KeyPressed(Keys.NumPad9))
						CurrentObject.SetRotation(CurrentObject.Rotation + fStep);

					// Scale object
					if (GameInput.ControlDown)
						fStep = 0.5f;
					else
						fStep = 0.1f;

					// Numpad 1 and 3 change scale by 0.1, or 0.5 with Ctrl. SetScale gets one
					// value derived from Scale.X.
					if (KeyPressed(Keys.NumPad1))
						CurrentObject.SetScale(CurrentObject.Scale.X - fStep);
					else if (KeyPressed(Keys.NumPad3))
						CurrentObject.SetScale(CurrentObject.Scale.X + fStep);

					// pres alt c
					else if (!GameInput.ControlDown && GameInput.AltDown && GameInput.AltDown && KeyPressed(Keys.C))
					{
						// Alt+C moves the current object or group to CurrentLayer.
						MoveObjectToLayer();
					}
				}
			}

			// Right click or Escape clears the selection, except when the cursor is over a panel
			// or a path event node is selected in the path tool.
			if (SelectedDragAction != DragAction.OnPanel)
			{
				// Unselect
				if (GameInput.MousePressed(GameInput.MouseButton.Right) || KeyPressed(Keys.Escape))
				{
					if (CurrentTool != EditorToolEnum.Path || CurrentEventNode == null)
					{
						UnselectSelectionGroup();
						SetCurrentObject(null);
					}
				}
			}

			// Zoom in/out
			if (SelectedPanel == null && SelectedDragAction != DragAction.OnPanelComponent && SelectedDragAction != DragAction.OnPanel && !GameInput.MouseDown(GameInput.MouseButton.Middle) && DragAction != DragAction.OnPanel)
			{
				// The mouse wheel zooms by a factor of 1.25 (1 ÷ 0.8) in and 0.8 out, but not over
				// panels or while the middle button drives camera moves. For example, zoom 1
				// becomes 1.25 and then 1.5625.
				if (GameInput.GetMouseWheelDelta() > 0)
				{
					CurrentLevel.Camera.ZoomTo(CurrentLevel.Camera.Zoom / 0.8f, CurrentLevel.Camera.Zoom * 2);
				}
				else if (GameInput.GetMouseWheelDelta() < 0)
				{
					CurrentLevel.Camera.ZoomTo(CurrentLevel.Camera.Zoom * 0.8f, CurrentLevel.Camera.Zoom * 2);
				}
			}
		}

		/// <summary>
		/// Rebuilds the current object from freshly loaded part data. It clones the main part into
		/// the same list slot, moves links to the clone, restores the selected child part, and
		/// destroys the old object last so it can still be read during the swap.
		/// </summary>
		public void ReloadCurrentObject()
		{
			if (CurrentObject == null || CurrentObject.PartData == null)
				return;

			var mainPart = CurrentObject.GetMainPart();
			var childPart = CurrentObject;
			
			// In the emitter tool, edited emitter data is saved first so the reload picks it up.
			if (CurrentObject.Emitter != null && CurrentTool == EditorToolEnum.Emiter)
			{
				CurrentObject.Emitter.Data.Save();
			}

			// The old list slot keeps the rebuilt object's draw position among its neighbours.
			int index = mainPart.MyLayer.GameObjectList.IndexOf(mainPart);
			// The reloaded data replaces the old part data on the old object. CloneObject then
			// copies this object with the new data and makes the clone current.
			mainPart.PartData = ReloadPartData(mainPart.PartData.Id);
			CloneObject(mainPart, mainPart.WorldTransformation.Position);

			if (CurrentObject != null)
			{
				// The clone is moved into the old slot, or to the front if the list has shrunk
				// below that index.
				if (index >= 0)
				{
					CurrentObject.MyLayer.GameObjectList.Remove(CurrentObject);
					CurrentObject.MyLayer.GameObjectList.Insert(index < CurrentObject.MyLayer.GameObjectList.Count ? index : 0, CurrentObject);
				}

				// Links other objects held to the old main part now point at the clone.
				CurrentObject.Activate();
				CurrentLevel.ChangeLinkedObject(mainPart, CurrentObject);

				// The new part data replaces the old entry under the lowercase id, in whichever
				// content holds it.
				if (CurrentLevel.Content.PartDatas.ContainsKey(CurrentObject.PartData.Id.ToLower()))
				{
					CurrentLevel.Content.PartDatas[mainPart.PartData.Id.ToLower()] = CurrentObject.PartData;
				}
				else
				{
					GameCore.GlobalContent.PartDatas[mainPart.PartData.Id.ToLower()] = CurrentObject.PartData;
				}
			}

			// Set child part
			if (CurrentObject != null && mainPart != childPart)
			{
				// If a child part was selected, the part with the same Id in the clone becomes
				// current.
				var newCurrentPart = CurrentObject.GetChildByIdDeep(childPart.Id);
				if (newCurrentPart != null)
					CurrentObject = newCurrentPart;
			}

			// set the same emitter properties
			if (CurrentObject != null && mainPart != CurrentObject.GetMainPart())
			{
				// In the emitter tool, parts switched off on the old object are also switched off
				// on the clone.
				if (CurrentTool == EditorToolEnum.Emiter)
				{
					SetSamePartEditValues(mainPart, CurrentObject.GetMainPart());
				}
			}

			// The object mover is pointed at the new main part if it was moving the old one.
			if (_objectMover.MyObject == mainPart)
			{
				_objectMover.RefresObject(CurrentObject.GetMainPart());
			}

			// The old object is destroyed only after everything above has read from it.
			mainPart.Destroy();

			
			RefreshPartDataList();
		}

		/// <summary>
		/// Reloads constants, the campaign for the current difficulty, and the level file, keeping
		/// the current layer and camera when the editor is on.
		/// </summary>
		public void ReloadLevelFull()
		{
			DataConstant.Reload();
			GameJnG.Campaign = Campaign.LoadCampaign(GameJnG.Difficulty);
			GameCore.Console.AddMessage("- Campaign for difficulty " + GameJnG.Difficulty + " reloaded.", ConsoleMessageType.System);

			// The layer is remembered by Id because the reload creates new Layer objects.
			var tLayer = this.CurrentLayer;
			StartCameraPosition = CurrentLevel.Camera.Position;
			GameCore.Console.AddMessage($"- Reloading current level: '{GameCore.GameLevel.Id}' from '{GameCore.GameLevel.FileName}'...", ConsoleMessageType.Command);

			// Level data comes from the newly loaded campaign; a level without LevelData reloads
			// with null.
			LevelData levelData = GameCore.GameLevel.LevelData == null ? null : GameJnG.Campaign.GetLevelData(GameCore.GameLevel.LevelData.Id);
			// The last argument is true only when the editor is off.
			GameCore.LoadGameLevel(GameCore.GameLevel.FileName, levelData, !GameCore.IsEditorEnabled);

			if (GameCore.IsEditorEnabled)
			{
				// The layer with the same Id becomes current again; if none matches, CurrentLayer
				// keeps the old layer object.
				if (tLayer != null)
				{
					foreach (Layer l in GameCore.GameLevel.LayerList)
						if (Utils.Equals(l.Id, tLayer.Id))
						{
							this.CurrentLayer = l;
							break;
						}
				}

				// Popup resets editor state; the camera is then set to the saved position
				// regardless of IsStoreCameraPositionEnabled.
				this.Popup();
				CurrentLevel.Camera.Position = StartCameraPosition;
			}
		}

		/// <summary>
		/// Switches tools. UnselectAll(false) keeps the current object but clears tool state such
		/// as the path, polygon vertex and edge painter.
		/// </summary>
		public void SetTool(EditorToolEnum tool)
		{
			CurrentTool = tool;
			UnselectAll(false);
			this.ToolEdge = null;
			// The path tool edits the current object's path; other tools drop the edited path.
			if (tool == EditorToolEnum.Path)
			{
				if (CurrentObject != null)
				{
					this.ToolPath.CurrentPath = CurrentObject.MyPath;
				}
			}
			else
			{
				this.ToolPath.CurrentPath = null;
			}

			// The emitter, emitter time, strip, object tree and atlas panels are enabled only in
			// the emitter tool.
			if (tool == EditorToolEnum.Emiter)
			{
				_panelEmitter.IsEnabled = true;
				_panelEmitterTime.IsEnabled = true;
				_panelEmitterStrip.IsEnabled = true;
				_panelGameObjectTree.IsEnabled = true;
				_panelAtlasList.IsEnabled = true;
			}
			else
			{
				_panelEmitter.IsEnabled = false;
				_panelEmitterTime.IsEnabled = false;
				_panelEmitterStrip.IsEnabled = false;
				_panelGameObjectTree.IsEnabled = false;
				_panelAtlasList.IsEnabled = false;
			}
		}

		/// <summary>
		/// Reloads the emitter data named by this part, then recurses into child parts.
		/// </summary>
		private ParticleEmitterData ReloadEmitterData(PartData partData)
		{
			// Reload emitter
			ParticleEmitterData ret = null;
			// Only the part's own emitter id is reloaded by the id overload here; children are
			// handled by the recursion below.
			if (partData.EmitterDataId != null)
				ret = ReloadEmitterData(partData.EmitterDataId);

			// Reload child emitters
			partData.ChildList?.ForEach(childData =>
			{
				ReloadEmitterData(childData);
			});

			return ret;
		}

		/// <summary>
		/// Finds the emitter data in global content first, then in level content, and reloads it
		/// from its file into the same content.
		/// </summary>
		private ParticleEmitterData ReloadEmitterData(string emitterId)
		{
			GameContent content = null;
			ParticleEmitterData ret = null;

			ParticleEmitterData oldData = GameCore.GlobalContent.GetParticleEmitterData(emitterId);
			if (oldData != null)
			{
				content = GameCore.GlobalContent;
			}
			else
			{
				oldData = CurrentLevel.Content.GetParticleEmitterData(emitterId);
				if (oldData != null)
				{
					content = CurrentLevel.Content;
				}
			}

			if (content != null)
			{
				// A template is reloaded first, recursively, so the data loads against fresh
				// template values.
				if (oldData.TemplateId != null)
					ReloadEmitterData(oldData.TemplateId);

				// The old entry is removed before loading so the file can add the id again.
				content.RemoveParticleEmitterData(emitterId);
				DataLoader.LoadDataFile(oldData.FileName, content, DataType.Emitter, emitterId);

				GameCore.Log($"Emitter data {emitterId} reloaded.");
			}
			else
			{
				GameCore.LogErr($"Unable to reload emitter data [{emitterId}]");
			}

			return ret;
		}

		/// <summary>
		/// Walks child part data depth-first, reloading each child's template part data.
		/// </summary>
		private void ReloadChildPartData(PartData partData)
		{
			partData.ChildList?.ForEach(childData =>
			{
				// The template is reloaded before descending, so grandchildren see the fresh
				// template.
				if (childData.TeplateId != null)
				{
					ReloadPartData(childData.TeplateId);
				}

				ReloadChildPartData(childData);
			});
		}

		/// <summary>
		/// Finds part data in global content first, then in level content, reloads it from its
		/// file, and returns the new instance. It returns null if the id is unknown or the reload
		/// produced nothing.
		/// </summary>
		private PartData ReloadPartData(string id)
		{
			GameContent content = null;
			PartData partData = null;

			partData = GameCore.GlobalContent.GetPartData(id);
			if (partData != null)
			{
				content = GameCore.GlobalContent;
			}
			else
			{
				partData = CurrentLevel.Content.GetPartData(id);
				if (partData != null)
				{
					content = CurrentLevel.Content;
				}
			}
			if (content != null)
			{
				// The old entry is removed, under its lowercase key, before the template and the
				// file are loaded.
				content.PartDatas.Remove(partData.Id.ToLower());

				// The template is reloaded first so the file loads against the fresh template.
				if (partData.TeplateId != null)
				{
					ReloadPartData(partData.TeplateId);
				}

				// Loading creates a new instance, which is read back from the content by Id.
				DataLoader.LoadDataFile(partData.FileName, content, DataType.Part, partData.Id);
				partData = content.GetPartData(partData.Id);

				// A failed load leaves the id missing and only logs; the caller receives null.
				if (partData == null)
				{
					GameCore.LogErr("Reload part data [{0}] failed.", id);
				}
				else
				{
					// Reload emitter data
					if (partData.EmitterDataId != null)
					{
						// The new part's emitter data, child templates and child emitters are
						// reloaded, then the part is initialised.
						partData.EmitterData = ReloadEmitterData(partData);
					}

					// Reload children
					ReloadChildPartData(partData);

					// Reload particle emitters
					ReloadEmitterData(partData);

					// Do init
					partData.Init();

					// Logs success with the reloaded id.
					GameCore.Log($"Part data {partData.Id} reloaded.");
				}
			}
			else
			{
				GameCore.LogErr($"Unable to reload part data [{id}]");
			}
			return partData;
		}

		/// <summary>
		/// Re-lays out the docked panels each frame: the tool bar under the layer bar, the scroll
		/// bar along the bottom, and the debug panel beside the object or event panel.
		/// </summary>
		private void UpdatePanelPositions()
		{
			var sceenViewPort = GameCore.GraphicsDeviceStatic.Viewport;

			// Level scroll bar
			if (_panelToolBar.IsDocked)
			{
				// A docked tool bar sits directly below the layer bar.
				_panelToolBar.Position.Y = _panelLayerBar.Height;
			}
			// The scroll bar is placed at x = 0 with full viewport width, replacing the placement
			// from Init.
			_levelScrollBar.Position = new Vector2(0, sceenViewPort.Height - _levelScrollBar.Height);
			_levelScrollBar.Width = (int)(sceenViewPort.Width - _levelScrollBar.Position.X);

			// Panel beavior event
			_panelBehaviorEvent.CheckOutOfScreen();

			// Panel debug
			_panelGameObjectDebug.Position = _panelGameObject.Position;
			// The debug panel starts at the object panel's position and extends down to the scroll
			// bar.
			_panelGameObjectDebug.Height = (int)(GameCore.MainViewPort.Bounds.Bottom - _panelGameObjectDebug.Position.Y - _levelScrollBar.Height);
			// It is then moved right of the event panel if that panel is visible, or right of the
			// object panel otherwise.
			if (_panelBehaviorEvent.IsEnabled && !_panelBehaviorEvent.IsOff)
			{
				_panelGameObjectDebug.Position.X = _panelBehaviorEvent.Position.X + _panelBehaviorEvent.Width;
			}
			else if (_panelGameObject.IsEnabled)
			{
				_panelGameObjectDebug.Position.X += _panelGameObject.Width;
			}

			UpdateObjectPreviewPosition();
		}

		/// <summary>
		/// Places the part preview beside the part list and vertically centred on the cursor.
		/// </summary>
		public void UpdateObjectPreviewPosition()
		{
			// Preview
			if (_panelPartDataList.Position.X + _panelPartDataList.Width + _gameObjectPreview.Width > _gameCore.Window.ClientBounds.Width)
			{
				// The preview sits right of the part list, or left of it if it would leave the
				// window.
				_gameObjectPreview.Position.X = _panelPartDataList.Position.X - _gameObjectPreview.Width;
			}
			else
			{
				_gameObjectPreview.Position.X = _panelPartDataList.Position.X + _panelPartDataList.Width;
			}
			// Y is clamped between 0 and window height − preview height − 40. For example, with
			// window 1080 and preview 200, a cursor at 1000 gives 900, clamped to 840.
			_gameObjectPreview.Position.Y = System.Math.Min(System.Math.Max(0f, Cursor.Position.Y - _gameObjectPreview.Height / 2), _gameCore.Window.ClientBounds.Height - _gameObjectPreview.Height - 40);
		}

		/// <summary>
		/// Removes destroyed objects from timelines and from path event link lists in every layer.
		/// It runs after a delete.
		/// </summary>
		private void UnlinkDestroyedObjects()
		{
			foreach (var layer in CurrentLevel.LayerList)
			{
				foreach (var go in layer.GameObjectList)
				{
					// Each object's timeline and each path event's timeline clear their own
					// destroyed references.
					if (go.MyTimeLine != null)
					{
						go.MyTimeLine.UnlinkDestroyedObjects();
					}

					if (go.MyPath != null)
					{
						foreach (var behaviorEvent in go.MyPath.EventNodeList)
						{
							if (behaviorEvent.LinkedObjectList != null)
							{
								behaviorEvent.LinkedObjectList.RemoveAll(o => o.IsDestroyed);
							}
							if (behaviorEvent.TimeLine != null)
							{
								behaviorEvent.TimeLine.UnlinkDestroyedObjects();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Handles R for linking objects. The path tool gets the key first, and if its
		/// ParseLinkInput returns true nothing else happens.
		/// </summary>
		public void ParseLinkInput()
		{
			if (CurrentObject != null && SelectedComponent == null && SelectedPanel == null && KeyPressed(Keys.R) && !this.ToolPath.ParseLinkInput())
			{
				// Alt+R clears the current object's links, or every group member's links.
				if (GameInput.AltDown)
				{
					if (CurrentSelectionGroup != null && CurrentObject == CurrentSelectionGroup.SelectionObject)
					{
						foreach (GameObject obj in CurrentSelectionGroup.SelectionObject.ChildObjectListFront)
						{
							if (obj.LinkedObjectList != null)
							{
								obj.LinkedObjectList.Clear();
							}
						}
					}
					else if (CurrentObject.LinkedObjectList != null)
					{
						CurrentObject.LinkedObjectList.Clear();
					}
				}
				else if (SelectedObject != null && CurrentObject != SelectedObject)
				{
					GameObject srcObject;
					GameObject targetObject;

					// R links the current object to the hovered one; Ctrl reverses the direction.
					// An existing link is removed instead, so R toggles.
					if (GameInput.ControlDown)
					{
						srcObject = SelectedObject;
						targetObject = CurrentObject;
					}
					else
					{
						srcObject = CurrentObject;
						targetObject = SelectedObject;
					}

					// If the source is a group, each member is toggled toward the target
					// separately.
					if (CurrentSelectionGroup != null && srcObject == CurrentSelectionGroup.SelectionObject)
					{
						foreach (var obj in CurrentSelectionGroup.SelectionObject.ChildObjectListFront)
						{
							if (obj.LinkedObjectList != null && obj.LinkedObjectList.Contains(targetObject))
							{
								obj.RemoveLinkedObject(targetObject);
							}
							else
							{
								obj.AddLinkedObject(targetObject);
							}
						}
					}
					else if (CurrentSelectionGroup != null && targetObject == CurrentSelectionGroup.SelectionObject)
					{
						// If the target is a group, the source is toggled toward each member.
						foreach (var obj in CurrentSelectionGroup.SelectionObject.ChildObjectListFront)
						{
							if (srcObject.LinkedObjectList != null && srcObject.LinkedObjectList.Contains(obj))
							{
								srcObject.RemoveLinkedObject(obj);
							}
							else
							{
								srcObject.AddLinkedObject(obj);
							}
						}
					}
					else if (srcObject.LinkedObjectList != null && srcObject.LinkedObjectList.Contains(targetObject))
					{
						// Plain objects toggle a single link.
						srcObject.RemoveLinkedObject(targetObject);
					}
					else
					{
						srcObject.AddLinkedObject(targetObject);
					}

					// With Shift, the target becomes the current object after linking.
					if (GameInput.ShiftDown)
					{
						SetCurrentObject(targetObject);
					}
				}
			}
		}

		/// <summary>
		/// Hover, drag and key edits for trigger points. A trigger point at Vector2.Zero counts as
		/// "not set" everywhere here.
		/// </summary>
		public void UpdateTriggerPoint(float elapsedTime)
		{
			// The hovered trigger object is dropped whenever the left button is up, and found
			// again below.
			if (!GameInput.MouseDown(GameInput.MouseButton.Left))
			{
				SelectedTriggerPointObject = null;
			}
			// Trigger points can only be claimed when no other control has the hover this frame.
			if (IsDragAvailable)
			{
				foreach (var obj in CurrentLayer.GameObjectList)
				{
					if (obj != null)
					{
						// All objects' trigger points are hittable when paths are shown; otherwise
						// only the current object's is.
						if (IsShowPathEnabled || obj == CurrentObject)
						{
							// The hit radius is 10 screen pixels around the trigger point in the
							// current layer.
							if (obj.TriggerPoint != Vector2.Zero && Cursor.IsInCircle(CurrentLevel.Camera.CurrentLayerPosToScreen(obj.TriggerPoint), 10))
							{
								if (KeyPressed(Keys.Delete) || KeyPressed(Keys.D))
								{
									// Delete or D with no modifier clears the hovered point and
									// blocks object deletion this frame.
									if (!GameInput.ShiftDown && !GameInput.ControlDown && !GameInput.AltDown)
									{
										DeleteObjectAllowed = false;
										obj.TriggerPoint = Vector2.Zero;
										SelectedTriggerPointObject = null;
										break;
									}
								}

								// Hovering claims the action; a press on the same frame also
								// starts the drag with the grab offset.
								SelectedDragAction = DragAction.MoveTriggerPoint;
								SelectedTriggerPointObject = obj;
								if (!GameInput.MousePressed(GameInput.MouseButton.Left))
									break;

								DragAction = DragAction.MoveTriggerPoint;
								DragOffset = CursorWorldPos - obj.TriggerPoint;
								break;
							}
						}
					}
				}
			}
			// Key edits act on the hovered trigger object, or else on the current object.
			var triggerObject = SelectedTriggerPointObject ?? CurrentObject;
			if (triggerObject != null)
			{
				// D, or T in the object tool, edits the trigger point.
				if (KeyPressed(Keys.D) || (KeyPressed(Keys.T) && CurrentTool == EditorToolEnum.Object))
				{
					// Shift clears it, and with a group clears every member's trigger point.
					if (GameInput.ShiftDown)
					{
						triggerObject.TriggerPoint = Vector2.Zero;
						if (CurrentSelectionGroup != null)
						{
							foreach (var obj in CurrentSelectionGroup.SelectionObject.ChildObjectListFront)
							{
								obj.TriggerPoint = Vector2.Zero;
							}
						}
					}
					else if (GameInput.AltDown && triggerObject.TriggerPoint != Vector2.Zero)
					{
						// Alt sets the camera X to (TriggerPoint.X − 1920 + 1) divided by the
						// layer's X scroll factor.
						CurrentLevel.Camera.Position.X = (triggerObject.TriggerPoint.X - 1920f + 1) / CurrentLayer.ScrollFactor.X;
					}
					else if (GameInput.ControlDown)
					{
						// Ctrl sets the trigger X to the right edge of the screen in world units.
						// Y keeps the existing trigger's Y, or the object's Y if none is set.
						if (CurrentSelectionGroup != null)
						{
							foreach (var obj in CurrentSelectionGroup.SelectionObject.ChildObjectListFront)
							{
								if (obj.TriggerPoint != Vector2.Zero)
								{
									obj.TriggerPoint = new Vector2(CurrentLevel.Camera.ScreenBottomRightInWorld.X, triggerObject.TriggerPoint.Y);
								}
								else
								{
									obj.TriggerPoint = new Vector2(CurrentLevel.Camera.ScreenBottomRightInWorld.X, triggerObject.WorldPosition.Y);
								}
							}
						}
						else if (triggerObject.TriggerPoint != Vector2.Zero)
						{
							triggerObject.TriggerPoint = new Vector2(CurrentLevel.Camera.ScreenBottomRightInWorld.X, triggerObject.TriggerPoint.Y);
						}
						else
						{
							triggerObject.TriggerPoint = new Vector2(CurrentLevel.Camera.ScreenBottomRightInWorld.X, triggerObject.WorldPosition.Y);
						}
					}
					else if (CurrentSelectionGroup != null)
					{
						// Without a modifier, the trigger is placed at the cursor, for each member
						// in a group.
						foreach (var obj in CurrentSelectionGroup.SelectionObject.ChildObjectListFront)
						{
							obj.TriggerPoint = CursorWorldPos;
						}
					}
					else
					{
						triggerObject.TriggerPoint = CursorWorldPos;
					}
				}
			}
			if (SelectedTriggerPointObject != null)
			{
				this.Cursor.Text = string.Format("Trigger point [{0}, {1}]", (int)SelectedTriggerPointObject.TriggerPoint.X, (int)SelectedTriggerPointObject.TriggerPoint.Y);
				// While dragging, the point follows the cursor minus the grab offset.
				if (DragAction == DragAction.MoveTriggerPoint)
				{
					SelectedTriggerPointObject.TriggerPoint = CursorWorldPos - DragOffset;
				}
			}
		}

		/// <summary>
		/// Updates the edge painter only when one is set.
		/// </summary>
		public void UpdateEdgePainter(float elapsedTime)
		{
			if (this.ToolEdge == null)
				return;

			this.ToolEdge.Update(elapsedTime);
		}

		/// <summary>
		/// Starts a new 2 pixel movement threshold at the current cursor position.
		/// </summary>
		private void SetDragTreshold()
		{
			_dragTresholdCenter = Cursor.Position;
			_isDragTresholdReached = false;
		}

		/// <summary>
		/// Moves a panel to the end of the list, so it draws on top and gets input first. Panels
		/// already last, or not in the list, are left as they are.
		/// </summary>
		public void SetPanelFocus(Panel panel)
		{
			int index = _panelList.IndexOf(panel);
			if (index >= 0 && index < _panelList.Count - 1)
			{
				_panelList.RemoveAt(index);
				_panelList.Add(panel);
			}
		}

		/// <summary>
		/// Moves an object to a world position and carries its paths and trigger points along.
		/// Trigger points shift by triggerDelta when given, else by the actual change. For example,
		/// moving from (100, 50) to (110, 50) moves a trigger at (300, 50) to (310, 50).
		/// </summary>
		public void MoveObject(GameObject go, Vector2 newPos, Vector2? triggerDelta = null)
		{
			var posDelta = newPos - go.WorldPosition;
			go.SetPosition(newPos);

			// For a group's selection object, members follow as children. Each member's own path
			// is turned and moved by the change since OldPosition and OldRotation were recorded at
			// the start of Update.
			if (CurrentSelectionGroup != null && go == CurrentSelectionGroup.SelectionObject)
			{
				foreach (var obj in go.ChildObjectListFront)
				{
					obj.ResetPrecalculations();
					// Only paths owned by that member are moved.
					if (obj.MyPath != null && obj.MyPath.MyObject == obj)
					{
						obj.MyPath.Rotate(obj.WorldTransformation.Rotation - obj.OldRotation);
						obj.MyPath.Move(obj.WorldTransformation.Position - obj.OldPosition);
					}

					if (obj.TriggerPoint != Vector2.Zero)
						obj.TriggerPoint += triggerDelta ?? posDelta;
				}
			}
			else if (go.MyPath != null && go.MyPath.MyObject == go)
			{
				// A single object's own path moves by triggerDelta, or by the local position
				// change since the start of this Update.
				go.MyPath.Move(triggerDelta ?? (go.Position - go.OldPosition));
			}

			if (go.TriggerPoint != Vector2.Zero)
				go.TriggerPoint += triggerDelta ?? posDelta;

			// The physics body is woken so it takes the new position.
			go.AwakePhysics(true);
		}

		/// <summary>
		/// Runs one editor frame. The order matters: cursor and camera first, then panels, trigger
		/// points, gizmos, safe line and path tool hit tests, then keyboard shortcuts, object
		/// selection or creation, object drag, layer drag, selection box, undo, camera drags, and
		/// finally the drag reset.
		/// </summary>
		public void Update(float elapsedTime)
		{
			// Starts each frame allowing Delete; handlers that consume Delete earlier switch it
			// off.
			DeleteObjectAllowed = true;

			// Cursor tint per tool.
			switch (CurrentTool)
			{
				case EditorToolEnum.Object:
					{
						this.Cursor.Color = Color.White;
						break;
					}

				case EditorToolEnum.Polygon:
					{
						this.Cursor.Color = new Color(255, 255, 100);
						break;
					}

				case EditorToolEnum.Emiter:
					{
						this.Cursor.Color = new Color(100, 200, 255);
						break;
					}

				case EditorToolEnum.Edge:
					{
						this.Cursor.Color = Color.Green;
						break;
					}

				case EditorToolEnum.Path:
					{
						this.Cursor.Color = new Color(255, 50, 50);
						break;
					}
			}
			this.Cursor.TextColor = Color.White;

			// CursorWorldPos is only refreshed when a layer is set.
			this.Cursor.Update(elapsedTime);
			if (CurrentLayer != null)
			{
				CurrentLevel.Camera.SetLayer(CurrentLayer);
				CursorWorldPos = Cursor.GetCurrentLayerPosition();
			}

			// Visible and Activated lists change as the camera moves, so they are rebuilt each
			// frame while the panel is enabled.
			if (_objectListMode == ObjectListModeEnum.Visible || _objectListMode == ObjectListModeEnum.Activated)
			{
				if (_panelObjectList.IsEnabled)
				{
					RefreshObjectList();
				}
			}

			// The object mover uses the game's elapsed time rather than the elapsedTime argument.
			_objectMover.Update(GameCore.ElapsedTime);

			// Records this frame's starting position and rotation so MoveObject can move paths by
			// this frame's change. Group members store world values, and a single object its local
			// values.
			if (CurrentObject != null)
			{
				CurrentObject.EditorUpdateBegin(this, elapsedTime);
				if (CurrentSelectionGroup != null && CurrentObject == CurrentSelectionGroup.SelectionObject)
				{
					foreach (var obj in CurrentObject.ChildObjectListFront)
					{
						obj.OldPosition = obj.WorldTransformation.Position;
						obj.OldRotation = obj.WorldTransformation.Rotation;
					}
				}
				else
				{
					CurrentObject.OldPosition = CurrentObject.Position;
					CurrentObject.OldRotation = CurrentObject.Rotation;
				}
			}

			// Hover state is cleared so every hit test below starts fresh this frame.
			SelectedDragAction = DragAction.None;
			SelectedPanel = null;
			this.Cursor.Text = null;
			this.Cursor.SetType(CursorType.Arrow);
			this.Cursor.Rotation = 0;

			// Postav camera
			if (DragAction == DragAction.MoveCamera)
			{
				// The camera moves opposite to the cursor, scaled by zoom, using the values stored
				// last frame by the middle-button code at the end of Update. For example, at zoom
				// 2 a 20 pixel move right lowers camera X by 10.
				CurrentLevel.Camera.Position = DragCenter - (Cursor.Position / CurrentLevel.Camera.Zoom - DragOffset);
				Cursor.Text = string.Format("Move camera ({0}, {1})", CurrentLevel.Camera.Position.X, CurrentLevel.Camera.Position.Y);
			}

			// Postav camera
			else if (DragAction == DragAction.ZoomCamera)
			{
				// Vertical cursor movement times zoom drives the zoom change, and DragCenter is
				// updated each frame so the change is incremental.
				float fChange = (Cursor.Position - DragCenter).Y * CurrentLevel.Camera.Zoom;
				DragCenter = Cursor.Position;

				// Moving up zooms in, capped at 10; moving down zooms out, floored at 0.01. For
				// example, zoom 1 and 30 pixels up give 1 + 30 / 300 = 1.1.
				if (fChange < 0)
				{
					CurrentLevel.Camera.SetZoom(CurrentLevel.Camera.Zoom - fChange / 300);
					if (CurrentLevel.Camera.Zoom > 10)
						CurrentLevel.Camera.SetZoom(10);
				}
				else if (fChange > 0)
				{
					CurrentLevel.Camera.SetZoom(CurrentLevel.Camera.Zoom - fChange / 300);
					if (CurrentLevel.Camera.Zoom < 0.01f)
						CurrentLevel.Camera.SetZoom(0.01f);
				}


				Cursor.Text = string.Format("Zoom camera ({0} %)", CurrentLevel.Camera.Zoom * 100);
			}

			// Parse shortcuts
			ParseInputTools();

			// Iterate through GUI
			_levelScrollBar.Update(elapsedTime);
			// The object and debug panels switch off when nothing is selected.
			UpdatePanelPositions();
			_panelGameObject.IsOff = CurrentObject == null;
			_panelGameObjectDebug.IsOff = _panelGameObject.IsOff;
			// The tool bar updates even in no-panel mode.
			_panelToolBar.Update(elapsedTime);

			if (!IsNoPanelModeEnabled)
			{
				_panelLayerBar.Update(elapsedTime);
				// Panels update from last to first, so the topmost panel claims input before the
				// panels under it.
				for (int curPanel = _panelList.Count - 1; curPanel >= 0; curPanel--)
				{
						_panelList[curPanel].Update(elapsedTime);
				}
			}
			// Component updates run as a second pass, after all panels have updated.
			_panelToolBar.UpdateComponents(elapsedTime);
			if (!IsNoPanelModeEnabled)
			{
				_panelLayerBar.UpdateComponents(elapsedTime);
				for (int curPanel = _panelList.Count - 1; curPanel >= 0; curPanel--)
					{
						_panelList[curPanel].UpdateComponents(elapsedTime);
					}
				
			}
			_panelPartDataList.AfterUpdate();

			// Prenasunie panelu
			if (DragAction == DragAction.MovePanel && DraggedPanel != null)
			{
				// A dragged panel is brought to the top.
				SetPanelFocus(DraggedPanel);
			}

			// Handle disabled panels
			if (CurrentObject == null || CurrentObject.Emitter == null)
			{
				// Emitter panels are off unless the current object has an emitter, and the strip
				// panel only for strip-line emitters.
				_panelEmitter.IsOff = true;
				_panelEmitterTime.IsOff = true;
				_panelEmitterStrip.IsOff = true;
				_panelAtlasList.IsOff = true;
			}
			else
			{
				_panelEmitter.IsOff = false;
				_panelEmitterTime.IsOff = false;
				_panelAtlasList.IsOff = false;
				if (CurrentObject.Emitter.Data.IsStripLine)
				{
					_panelEmitterStrip.IsOff = false;
				}
				else
				{
					_panelEmitterStrip.IsOff = true;
				}
			}

			// Disable event node if it has been destroyed
			if (CurrentEventNode != null && CurrentEventNode.IsDestroyd)
			{
				// A destroyed event node is deselected in both the editor and the event panel.
				SetCurretEventNode(null);
				_panelBehaviorEvent.CurrentEventNode = null;
			}
			// The level sees the editor's layer for the rest of the frame.
			CurrentLevel.CurrentLayer = CurrentLayer;

			_gameObjectPreview.Update(GameCore.ElapsedTime);

			// Update panels & tools
			if (_refreshLayerBarRequest)
			{
				// Deferred refresh requests are served once here.
				this._panelLayerBar.Refresh();
				RefreshObjectList();
				_refreshLayerBarRequest = false;
			}
			if (_refreshObjecttListRequest)
			{
				RefreshObjectList();
				_refreshObjecttListRequest = false;
			}

			// Update polygons
			if (CurrentTool == EditorToolEnum.Polygon)
			{
				// The polygon tool updates every visible polygon, or only the current object's
				// polygon when polygon display is off.
				this.ToolPolygon.Begin();
				if (IsShowPolygonEnabled)
				{
					foreach (var gameObject in CurrentLayer.VisibleGameObjectList)
					{
						if (gameObject.PolygonRenderer != null)
						{
							this.ToolPolygon.Update(gameObject, elapsedTime);
						}
					}
				}
				else if (CurrentObject != null && CurrentObject.PolygonRenderer != null)
				{
					this.ToolPolygon.Update(CurrentObject, elapsedTime);
				}
			}

			// Trigger points
			UpdateTriggerPoint(elapsedTime);

			// Gizmo hit tests run in priority order: rotation ring, move gizmo, then scale frame.
			// The scale frame is skipped for polygon objects in the polygon tool and in the path
			// tool.
			if (CurrentObject != null)
			{
				// Spocitej pozicia
				CurrObjectScreenTrans = new Transformation(CurrentObject.WorldTransformation);
				// The screen transform is refreshed before the ring uses it.
				Transformation.ConvertToScreen(ref CurrObjectScreenTrans, CurrentObject.MyLayer);
				
				UpdateRotationRing();
				UpdateObjectMoveGizmo();
				
				if (CurrentTool != EditorToolEnum.Polygon || CurrentObject.PolygonRenderer == null)
				{
					if (CurrentTool != EditorToolEnum.Path)
					{
						UpdateScaleRectangle(GameInput.ShiftDown);
					}
				}
			}
			// Safe points are edited only when the safe line is shown.
			if (IsShowSafeLineEnabled)
				UpdateSafeLine();

			UpdateEdgePainter(elapsedTime);

			// In the path tool, T creates a timeline when none is being edited.
			if (CurrentTool == EditorToolEnum.Path)
			{
				var g = CurrentObject;
				if (g != null && ToolTimeLine.CurrentTimeLine == null && KeyPressed(Keys.T))
				{
					// The hovered, dragged or current event node gets the new timeline.
					var node = this.ToolPath.SelectedEventNode ?? this.ToolPath.DraggedEventNode ?? CurrentEventNode;
					if (node != null)
					{
						if (node.TimeLine == null)
						{
							node.TimeLine = new BehaviorTimeLine();
							node.TimeLine.MyObject = g;
							if (g.MyPath != null)
							{
								// Its screen position comes from the path position at the node's
								// time.
								var posInLevel = g.MyPath.GetPosition(node.Time);
								var posOnScreen = GameCore.CurrentLevel.Camera.CurrentLayerPosToScreen(posInLevel);
								node.TimeLine.ScreenPosition = posOnScreen;
							}
							ToolTimeLine.CurrentTimeLine = node.TimeLine;
						}
					}
					else if (g.MyTimeLine == null || Utils.IsNullOrEmpty(g.MyTimeLine.EventNodeList))
					{
						// With no node, the object itself gets a timeline if it has none or an
						// empty one.
						g.MyTimeLine = new BehaviorTimeLine();
						g.MyTimeLine.MyObject = g;
						g.SetCurrentTimeLine(g.MyTimeLine);
						g.MyTimeLine.ScreenPosition = g.GetScreenPos();
						ToolTimeLine.CurrentTimeLine = g.MyTimeLine;
					}
				}
				// The timeline tool updates before the path tool.
				this.ToolTimeLine.Update(elapsedTime);
				this.ToolPath.Update(elapsedTime);
			}
			

			// Zpracuj input
			ParseInput(elapsedTime);

			// Emitter creator mode
			if (CreatorObject != null)
			{
				// Creator mode. The preview stays active, follows the cursor, and runs its own
				// update while the game is not paused, so emitters animate.
				CreatorObject.ActiveMode = ActiveModeEnum.AlwaysActive;

				CurrentLevel.CurrentLayer = CurrentLayer;
				CreatorObject.SetPosition(CursorWorldPos);

				if (!GameCore.IsPaused)
				{
					CreatorObject.OutOfView = OutOfFrame.None;
					CreatorObject.Update(GameCore.ElapsedTime);
				}

				// A left click with nothing hovered or dragged stamps a new level object.
				if (SelectedDragAction == DragAction.None && DragAction == DragAction.None && GameInput.MousePressed(GameInput.MouseButton.Left))
				{
					GameObject newObject;
					PartData partData = null;

					// Placement part data wins; otherwise the creator's own part data is used.
					if (CurrentPartData != null)
					{
						partData = CurrentPartData;
					}
					else if (CreatorObject.PartData != null)
					{
						partData = CreatorObject.PartData;
					}

					if (partData != null)
					{
						newObject = CurrentLayer.CreateObjectByPartData(partData, CreatorObject.Position,
							CreatorObject.Scale, CreatorObject.Rotation);

						// The new object is a level object and gets a physics body built from its
						// polygon.
						newObject.IsLevelObject = true;

						// Vytvor fyziku
						newObject.CreateRigidBodyByPoygonRenderer();
					}
					else
					{
						// Without part data, an empty GameObject is used.
						newObject = new GameObject();
					}

					newObject.Frame = CreatorObject.Frame;
					newObject.SetColor(CreatorObject.Color);

					// The new object's body is enabled and awake.
					if (newObject.RigidBody != null)
					{
						newObject.RigidBody.IsEnabled = true;
						newObject.RigidBody.WakeUp(true);
					}

					// zacni zivot
					newObject.Init();
					// Init and LevelInit start the object; the object list is refreshed and the
					// object is selected unless it was destroyed during init.
					newObject.LevelInit();
					RefreshObjectList();

					// vyber novy emitter + presun na druhu stranu
					if (newObject.IsDestroyed)
						SetCurrentObject(null);
					else
						SetCurrentObject(newObject);

					// Claiming the hover stops the same click from starting a selection box or
					// another action later this frame.
					SelectedDragAction = DragAction.MoveXY;
				}

				// The level's layer is cleared after creator work.
				CurrentLevel.CurrentLayer = null;
			}
			else
			{
				// Update object selection
				if (IsDragAvailable)
				{
					// Hit-tests the visible objects of CurrentLayer under the cursor.
					SelectedObject = GameLevel.GetGameObjectAtPoint(CurrentLayer.VisibleGameObjectList, CursorWorldPos, true, KeyDown(Keys.X), true);
					if (SelectedObject != null)
					{
						 // Claims the hover for object selection.
						 SelectedDragAction = DragAction.SelecObject;

						// Ctrl-click adds an object to the selection group.
						if (GameInput.ControlDown)
						{
							// The group's own selection object cannot be added to itself.
							if (CurrentSelectionGroup == null || SelectedObject != CurrentSelectionGroup.SelectionObject)
							{
								this.Cursor.Text = string.Format("Add to selection {0} [{1}, {2}]", SelectedObject.Id, SelectedObject.Position.X.ToString("0.#", Utils.FloatFI), SelectedObject.Position.Y.ToString("0.#", Utils.FloatFI));
								if (GameInput.MousePressed(GameInput.MouseButton.Left))
								{
									// A group is created if none exists.
									if (CurrentSelectionGroup == null)
									{
										CurrentSelectionGroup = new SelectionGroup(this);
									}

									// A single current object joins the new group first, so
									// Ctrl-click turns one selection into a group of two.
									if (CurrentObject != null && CurrentObject != SelectedObject && CurrentObject != CurrentSelectionGroup.SelectionObject)
									{
										// An empty group is placed at the first object's position.
										if (CurrentSelectionGroup.SelectionObject.ChildObjectListFront == null)
										{
											CurrentSelectionGroup.SelectionObject.Position = CurrentObject.Position;
										}

										CurrentSelectionGroup.ObjectList.Add(CurrentObject);
										CurrentSelectionGroup.UpdateCenter();
									}
									else if (CurrentSelectionGroup.SelectionObject.ChildObjectListFront == null)
									{
										CurrentSelectionGroup.SelectionObject.Position = SelectedObject.Position;
									}

									// Members are detached, the selection object's rotation and
									// scale reset, and the list rebuilt with the new object.
									CurrentSelectionGroup.DetachSelectedObjects();

									CurrentSelectionGroup.SelectionObject.Rotation = 0.0f;
									CurrentSelectionGroup.SelectionObject.SetScale(1.0f);

									CurrentSelectionGroup.ObjectList.Add(SelectedObject);
									CurrentSelectionGroup.AddObjectListToSelection();
									SetCurrentObject(CurrentSelectionGroup.SelectionObject);
								}
							}
						}
						else
						{
							// Plain click selects the object and starts a move.
							this.Cursor.Text = string.Format("Select {0} [{1}, {2}]", SelectedObject.Id, SelectedObject.Position.X.ToString("0.#", Utils.FloatFI), SelectedObject.Position.Y.ToString("0.#", Utils.FloatFI));
							if (GameInput.MousePressed(GameInput.MouseButton.Left))
							{
								SetCurrentObject(SelectedObject);
								SetDragMoveOffset();
								// In the polygon tool, a click selects but does not start a move
								// drag.
								if (CurrentTool != EditorToolEnum.Polygon)
								{
									DragAction = DragAction.MoveXY;
								}

								// Starts the 2 pixel threshold for the move drag.
								SetDragTreshold();
							}
						}						
					}
					else if (CurrentSelectionGroup != null && CurrentSelectionGroup.SelectionObject != null && GameInput.ControlDown)
					{
						// Runs only when the first hit test found nothing. Ctrl-click then looks
						// among the group's members for an object to remove.
						SelectedObject = GameLevel.GetGameObjectAtPoint(CurrentSelectionGroup.SelectionObject.ChildObjectListFront, CursorWorldPos, true, KeyDown(Keys.X), false);
						if (SelectedObject != null)
						{
							this.Cursor.Text = string.Format("Remove from selection {0} [{1}, {2}]", SelectedObject.Id, SelectedObject.Position.X.ToString("0.#", Utils.FloatFI), SelectedObject.Position.Y.ToString("0.#", Utils.FloatFI));
							
							if (GameInput.MousePressed(GameInput.MouseButton.Left))
							{
								// The group is rebuilt without that member and stays current.
								CurrentSelectionGroup.DetachSelectedObjects();
								CurrentSelectionGroup.SelectionObject.Rotation = 0.0f;
								CurrentSelectionGroup.SelectionObject.SetScale(1.0f);
								CurrentSelectionGroup.ObjectList.Remove(SelectedObject);
								CurrentSelectionGroup.UpdateCenter();
								CurrentSelectionGroup.AddObjectListToSelection();
								SetCurrentObject(CurrentSelectionGroup.SelectionObject);
							}
						}
					}
				}


				// Parsuj linky focusNodov
				ParseLinkInput();

				// Posun objektu
				if (CurrentObject != null)
				{
					// Once the cursor has moved more than 2 pixels, the move drags apply.
					if (_isDragTresholdReached)
					{
						// Target is the cursor plus the grab offset.
						Vector2 v = CursorWorldPos + DragOffset;

						// MoveXY moves the main part.
						if (DragAction == DragAction.MoveXY)
						{
							MoveObject(CurrentObject.GetMainPart(), v);
						}
						else if (DragAction == DragAction.MoveX)
						{
							// MoveX and MoveY move the current object along one axis, keeping the
							// main part's other coordinate.
							MoveObject(CurrentObject, new Vector2(v.X, CurrentObject.GetMainPart().Position.Y));
						}
						else if (DragAction == DragAction.MoveY)
						{
							MoveObject(CurrentObject, new Vector2(CurrentObject.GetMainPart().Position.X, v.Y));
						}
					}
					else if ((Cursor.Position - _dragTresholdCenter).Length() > 2)
					{
						// The threshold flag stays set until the next SetDragTreshold.
						_isDragTresholdReached = true;
					}

					// Object editor end-of-frame hook.
					CurrentObject.EditorUpdateEnd(this, elapsedTime);
				}
			}
			// Layer drag and the selection box run after object selection.
			UpdateMoveLayer();

			UpdateSelectionGroup();

			// Undo
			if (IsDragUndoable && GameInput.MouseReleased(GameInput.MouseButton.Left))
			{
				// Saves undo when an undoable drag ends with left release.
				Undo.SaveUndo("Drag");
			}

			// Posun
			if (!GameInput.ControlDown && GameInput.MouseDown(GameInput.MouseButton.Middle))
			{
				// Middle button moves the camera. These values are stored each frame, so the next
				// frame's move is incremental.
				DragAction = DragAction.MoveCamera;
				DragCenter = Cursor.Position / CurrentLevel.Camera.Zoom;
				DragOffset = CurrentLevel.Camera.Position;
			}
			// Zoom
			else if (GameInput.ControlDown && GameInput.MouseDown(GameInput.MouseButton.Middle))
			{
				// Ctrl+middle drives the zoom drag.
				DragAction = DragAction.ZoomCamera;
				DragCenter = Cursor.Position;
			}
			// Reset draggingu
		   else if (!GameInput.MouseDown(GameInput.MouseButton.Left) && !_keyboardDrag && (!GameInput.MouseDown(GameInput.MouseButton.Right) || DragButton != GameInput.MouseButton.Right))
			{
				// Drag state resets when the left button is up, no keyboard drag runs, and any
				// right-button box has ended.
				DragAction = DragAction.None;
				DragOffset = Vector2.Zero;
				DragCenter = Vector2.Zero;
				DragButton = GameInput.MouseButton.Left;
				SelectedComponent = null;
				DraggedPanel = null;
			}
			// Applies physics body changes made while editing.
			CurrentLevel.PhysWorld.ProcessChanges();

			// Update cursor
			UpdateCursorType();
			// Sets click-free flags back once buttons are released.
			for (int i = 0; i < 3;i++)
			{
				if (!IsMouseClickFree[i])
				{
					// Button index i maps to MouseButton.
					IsMouseClickFree[i] = !GameInput.MouseDown((GameInput.MouseButton)i);
				}
			}
		}

		#endregion

		#region [ Draw ]

		/// <summary>
		/// Draws the object's editor symbol at its screen position. The frame and color come from
		/// its part data, or frame 0 in light gray without part data.
		/// </summary>
		public void DrawObjectGizmo(GameObject go)
		{
			var objScreenPos = go.MyLevel.Camera.LayerPosToScreen(go.WorldTransformation.Position, go.MyLayer);

			if (go.PartData != null)
			{
				_objectSymbolRenderer.Frame = go.PartData.EditorGizmo;
				_objectSymbolRenderer.Color = go.PartData.EditorColor;
			}
			else
			{
				_objectSymbolRenderer.Frame = 0;
				_objectSymbolRenderer.Color = Color.LightGray;
			}

			_objectSymbolRenderer.Draw(Matrix.CreateTranslation(objScreenPos.X, objScreenPos.Y, 0), SpriteBatch, 0, BlendModeEnum.Additive);
		}

		/// <summary>
		/// Marks objects that are excluded at the current difficulty or game mode.
		/// </summary>
		private void DrawObjectDiffSymbol(GameObject go)
		{
			if (!go.DifficultyRange.IsInRange(GameJnG.Difficulty) || (go.GameModeList != null && !go.GameModeList.Contains((int)GameJnG.GameMode)))
			{
				var objScreenPos = go.MyLevel.Camera.LayerPosToScreen(go.WorldTransformation.Position, go.MyLayer);

				_diffSymbolRenderer.Frame = 0;

				// Red means the object's range starts above the current difficulty, green that it
				// ended below, and blue that the difficulty is in range but the game mode is
				// excluded. For example, range 2–4 at difficulty 1 gives red.
				if (go.DifficultyRange.From > GameJnG.Difficulty)
				{
					_diffSymbolRenderer.Color = new Color(255, 0, 0);
				}
				else if (go.DifficultyRange.To < GameJnG.Difficulty)
				{
					_diffSymbolRenderer.Color = new Color(0, 255, 0);
				}
				else
				{
					_diffSymbolRenderer.Color = new Color(0, 100, 255);
				}

				_diffSymbolRenderer.Draw(Matrix.CreateTranslation(objScreenPos.X, objScreenPos.Y, 0), SpriteBatch, 0, BlendModeEnum.Additive);
			}
		}

		/// <summary>
		/// Draws link lines from the object to each linked object, then an arrow head at each
		/// target.
		/// </summary>
		private void DrawObjectLinks(GameObject go)
		{
			if (go.LinkedObjectList != null && go.LinkedObjectList.Count > 0)
			{
				Vector2 pos = CurrentLevel.Camera.LayerPosToScreen(go.WorldTransformation.Position, go.MyLayer);
				foreach (var co in go.LinkedObjectList)
				{
					Vector2 cpos = CurrentLevel.Camera.LayerPosToScreen(co.WorldTransformation.Position, co.MyLayer);
					LineBatch.DrawLine(pos, cpos, Color.Green, Color.DarkRed);
				}
				// Lines are flushed before the arrow sprites.
				LineBatch.Flush();

				_objectTransformGizmoRenderer.Frame = 4;
				_objectTransformGizmoRenderer.Color = new Color(255, 0, 0, 255);
				foreach (var co in go.LinkedObjectList)
				{
					Vector2 cpos = CurrentLevel.Camera.LayerPosToScreen(co.WorldTransformation.Position, co.MyLayer);

					// The arrow points along the link toward the target.
					_objectTransformGizmoRenderer.Draw(Matrix.CreateRotationZ(Utils.GetRotationTo(pos, cpos, 0)) * Matrix.CreateTranslation(cpos.X, cpos.Y, 0)
					, SpriteBatch);
				}
			}
		}

		/// <summary>
		/// Draws links unless minimal gizmo mode is on, then the symbol under the rules below.
		/// </summary>
		private void DrawObjectDecorations(GameObject go)
		{
			if (!MinimalGizmoMode)
			{
				DrawObjectLinks(go);
			}
			// Symbols show when the object's editor set is enabled, when it has no part data, or
			// for negative sets with ShowAllSymbols.
			if (go.PartData == null || IsEditorSetEnabled(go.PartData.EditorSet) || ((go.PartData.EditorSet < 0) && ShowAllSymbols))
			{
				// The symbol draws while X is held, or when not in minimal mode for all objects
				// with ShowAllSymbols, objects without graphics, or light and shadow objects.
				if (KeyDown(Keys.X) || (!MinimalGizmoMode && ((ShowAllSymbols || ((!go.HasGraphics && (go.PartData == null || go.PartData.EditorGizmo >= 0)) || (go.PartData.LightOrShadow != 0))))))
				{
					DrawObjectGizmo(go);
				}
			}
		}

		/// <summary>
		/// Writes debug lines for the object and its front and back children, recursively.
		/// screenPos advances by 14 per line through ref, so the caller gets the next free line.
		/// </summary>
		public void DrawQuickInfo(GameObject go, ref Vector2 screenPos, int childLevel)
		{
			if (go.PartData != null && go.PartData.ShowDebugInfo)
			{
				Color color;
				// Color shows disabled, inactive, trigger-free or waiting.
				if (!go.IsEnabled)
				{
					color = new Color(150,120,120, 200);
				}
				else if (!go.IsActivated)
				{
					color = new Color(150, 150, 150, 200);
				}
				else if (go.IsTriggerFree)
				{
					color = new Color(0, 255, 0);
				}
				else
				{
					color = new Color(255, 0, 0);
				}

				string strText;
				string indent;
				// One space of indent per child level.
				if (childLevel > 0)
				{
					indent = new string(' ', childLevel);
				}
				else
				{
					indent = "";
				}

				// Movement info
				if (Options.DebugQuickInfoMode == 1)
				{
					strText = string.Format("{0}{1}: {2} (Ang: {3} / {4}, Spd: {5}), Pos: {6}", indent, go.Id, go.CurrentState.Id, Utils.FormatDecimal1(Utils.RadToDeg(go.Rotation)), Utils.FormatDecimal1(Utils.RadToDeg(go.WorldRotation)), Utils.FormatDecimal1(go.Velocity.Length()), go.VirtualScreenPosition);
					Editor.Font.Write(SpriteBatch, strText, screenPos.X, screenPos.Y, color);
					screenPos.Y += 14;
				}

				// HP info
				Color hpColor;

				// HP color shows killed, immortal, full, or damaged.
				if (go.IsKilled)
				{
					hpColor = new Color(100, 100, 100);
				}
				else if (go.IsImmortal)
				{
					hpColor = new Color(255, 150, 50);
				}
				else if (go.CurrentHP == go.MaxHP)
				{
					hpColor = new Color(50, 150, 255);
				}
				else
				{
					hpColor = new Color(255, 220, 80);
				}

				Editor.Font.Write(SpriteBatch, string.Format("{0}HP: {1} / {2}", indent, Utils.FormatDecimal1(go.CurrentHP), Utils.FormatDecimal1(go.MaxHP)),
					screenPos.X, screenPos.Y, hpColor);
				screenPos.Y += 14;
			}

			// Front children come before back children.
			if (go.ChildObjectListFront != null)
			{
				foreach (var child in go.ChildObjectListFront)
				{
					DrawQuickInfo(child, ref screenPos, childLevel + 1);
				}
			}

			if (go.ChildObjectListBack != null)
			{
				foreach (var child in go.ChildObjectListBack)
				{
					DrawQuickInfo(child, ref screenPos, childLevel + 1);
				}
			}
		}

		/// <summary>
		/// Draws the object's path, and its trigger point and timeline when paths are shown or the
		/// object is current.
		/// </summary>
		public void DrawPath(GameObject go)
		{
			if (go.MyPath != null)
			{
				this.ToolPath.DrawPath(go.MyPath, go);
			}

			if (IsShowPathEnabled || go == CurrentObject)
			{
				this.ToolPath.DrawTriggerPoint(go);

				if (go.CurrentTimeLine != null)
				{
					this.ToolTimeLine.Draw(CurrentLevel.Camera.CurrentLayerPosToScreen(go.WorldPosition), go.CurrentTimeLine,
						go.TimeLineTime, new Vector2(0, -25));
				}
			}
		}

		/// <summary>
		/// Draws decorations for the current layer's visible objects, then paths for all its
		/// objects.
		/// </summary>
		private void DrawAllObjectDecorations()
		{
			// LineBatch is begun here for the link lines.
			LineBatch.Begin(BlendState.Additive, Matrix.Identity);

			// Draw all object's lines
			foreach (GameObject obj in CurrentLayer.VisibleGameObjectList)
			{
				DrawObjectDecorations(obj);
			}

			LineBatch.End();
			// The sprite batch is restarted so sprites drawn so far are flushed before paths.
			SpriteDrawEnd();
			SpriteDrawBegin();

			// Paths are drawn unless minimal gizmo mode is on, except in the path tool.
			if (!MinimalGizmoMode || CurrentTool == EditorToolEnum.Path)
			{
				// Draw all object's path
				foreach (GameObject obj in CurrentLayer.GameObjectList)
				{
					DrawPath(obj);
				}

				if (CurrentSelectionGroup != null && CurrentSelectionGroup.SelectionObject.ChildObjectListFront != null)
				{
					foreach (var obj in CurrentSelectionGroup.SelectionObject.ChildObjectListFront)
					{
						this.ToolPath.DrawTriggerPoint(obj);
					}
				}
			}

			LineBatch.End();
		}

		/// <summary>
		/// Deferred alpha-blended sprite batch.
		/// </summary>
		public void SpriteDrawBegin()
		{
			SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
		}

		/// <summary>
		/// Ends the sprite batch.
		/// </summary>
		public void SpriteDrawEnd()
		{
			SpriteBatch.End();
		}

		/// <summary>
		/// Draws editor overlays in layers: the edge painter, difficulty symbols, decorations,
		/// polygons, gizmos, lines, and the safe and loop lines. Then the creator preview and
		/// panels are drawn with scissors off, and the cursor last.
		/// </summary>
		public void Draw()
		{
			// The level and camera use the editor's layer while drawing.
			CurrentLevel.CurrentLayer = CurrentLayer;
			CurrentLevel.Camera.SetLayer(CurrentLayer);

			// Draw light maps
			GameCore.EffectLight.LayerBeginDraw(CurrentLayer);

			// Edge Painter
			if (this.ToolEdge != null)
			{
				this.ToolEdge.Draw();
			}

			// The sprite batch opened here stays open through the gizmos below.
			SpriteDrawBegin();

			// Draw diff sign
			foreach (var layer in CurrentLevel.LayerList)
			{
				// Difficulty symbols are drawn for every layer shown in the editor.
				if (layer.IsEnabledByEditor)
				{
					foreach (var obj in layer.VisibleGameObjectList)
					{
						DrawObjectDiffSymbol(obj);
					}
				}
			}

			// Decorations only for the current layer when it is shown.
			if (CurrentLayer.IsEnabledByEditor)
			{
				DrawAllObjectDecorations();
			}

			// Polygon
			if (CurrentTool == EditorToolEnum.Polygon)
			{
				// Polygons are drawn the same way Update processes them.
				if (IsShowPolygonEnabled)
				{
					foreach (var gameObject in CurrentLayer.VisibleGameObjectList)
					{
						if (gameObject.PolygonRenderer != null)
						{
							this.ToolPolygon.Draw(gameObject);
						}
					}
				}
				else if (CurrentObject != null && CurrentObject.PolygonRenderer != null)
				{
					this.ToolPolygon.Draw(CurrentObject);
				}
			}

			// The screen transform is recomputed here in case the object moved after Update.
			if (CurrentObject != null)
			{
				// Spocitej pozicia
				var newPos = new Transformation(CurrentObject.WorldTransformation);
				Transformation.ConvertToScreen(ref newPos, CurrentObject.MyLayer);

				CurrObjectScreenTrans = newPos;

				// Draw rotation ring
				DrawRotationRing();

				// Draw scale rectangle & move gizmo 
				if (CurrentTool != EditorToolEnum.Polygon || CurrentObject.PolygonRenderer == null)
				{
					if (CurrentTool != EditorToolEnum.Path)
					{
						DrawScaleRectangle();
					}
				}
				DrawObjectMoveGizmo();

				// Minimalisticka alebo normalne gizmo
				if (!MinimalGizmoMode)
				{
					// Outside minimal mode, the frame rectangle is outlined in cyan for a group or
					// purple otherwise.
					Color color;
					if (CurrentSelectionGroup != null && CurrentObject == GameCore.Editor.CurrentSelectionGroup.SelectionObject)
					{
						color = ColorControlNormalGroup;
					}
					else
					{
						color = new Color(200, 50, 200, 200);
					}
					DebugDraw.ShowGameObjectRect(CurrentObject, CurrentObject.FrameRectangle, color);
				}

				// Holding V shows the visibility rectangle. Ctrl recalculates it, and Shift shows
				// the effects rectangle instead.
				if (KeyDown(Keys.V))
				{
					if (GameInput.ControlDown)
					{
						CurrentObject.UpdateVisibilityRect();
					}

					if (GameInput.ShiftDown)
					{
						DebugDraw.ShowGameObjectRect(CurrentObject, CurrentObject.FxRectangle, new Color(200, 255, 0, 200));
					}
					else
					{
						DebugDraw.ShowVisibilityRect(CurrentObject);
					}
				}
			}

			// Draw selected object edit gizmos
			if (SelectedDragAction == DragAction.SelecObject && SelectedObject != null)
			{
				// The hovered object gets the center gizmo and an outline.
				_objectTransformGizmoRenderer.Frame = 2;
				_objectTransformGizmoRenderer.Color = GetDragControlColor(SelectedDragAction, DragAction.MoveXY);
				var ovp = CurrentLevel.Camera.CurrentLayerPosToScreen(SelectedObject.WorldTransformation.Position);
				_objectTransformGizmoRenderer.Draw(Matrix.CreateTranslation(ovp.X, ovp.Y, 0), SpriteBatch);

				if (!MinimalGizmoMode)
				{
					DebugDraw.ShowGameObjectRect(SelectedObject, SelectedObject.FrameRectangle, new Color(255, 0, 255, 220));
				}
			}

			// Scissors are applied for the overlay lines.
			GameCore.SetScissorRectangle();

			// Draw lines
			LineBatch.Begin(BlendState.Additive, Matrix.Identity);

			// Draw selection rectangle
			DrawSelectionRectangle();

			// Draw drag layer lines
			DrawDragLayerLines();

			// Ends the selection box and drag guide lines.
			LineBatch.End();

			// Safe line
			if (IsShowSafeLineEnabled)
			{
				// The safe line is drawn when enabled.
				DrawSafeLine();
			}

			// The loop line uses its own line batch.
			DrawLoopLine();

			// Closes the sprite batch begun earlier.
			SpriteDrawEnd();

			// Scissors mode is saved and zeroed so the creator preview and panels draw unclipped;
			// it is restored at the end.
			int currentScissors = ScissorsMode;
			ScissorsMode = 0;
			GameCore.SetScissorRectangle();

			// Emitter on grid
			if (CreatorObject != null)
			{
				// The creator preview draws through the game's draw path with the render target
				// off, which is then restored from the distortion option.
				bool enableDistortionShader = Options.UseDistortionShader;
				GameCore.UseRenderTarget = false;
				GameCore.DrawBegin();
				CreatorObject.Draw(GameCore.SpriteBatch);
				GameCore.UseRenderTarget = enableDistortionShader;

				// Objects without graphics, and light or shadow objects, also get their symbol.
				if (!CreatorObject.HasGraphics || CreatorObject.PartData.LightOrShadow != 0)
				{
					SpriteDrawBegin();
					DrawObjectGizmo(CreatorObject);
					SpriteDrawEnd();
				}

				GameCore.DrawEnd();
				// Scissors mode is restored after the creator preview.
				ScissorsMode = currentScissors;
			}

			// Debug screen frames.
			DebugDraw.ShowScreenFrames();

			// Panele
			if (!IsNoPanelModeEnabled)
			{
				// Panels draw in list order, so the last is on top.
				foreach (var panel in _panelList)
				{
					panel.Draw();
				}
			}

			// The tool bar always draws; the layer bar only when panels are shown.
			_panelToolBar.Draw();
			if (!IsNoPanelModeEnabled)
			{
				this._panelLayerBar.Draw();
			}
			_levelScrollBar.Draw();

			// Emitter object mover preview
			if (GameCore.IsApplicationActive)
			{
				// The preview draws only while the application is active.
				_gameObjectPreview.Draw();
			}

			// The level's layer is cleared after drawing.
			CurrentLevel.CurrentLayer = null;

			// Draw cursor
			SpriteDrawBegin();
			// The cursor draws last, on top.
			Cursor.Draw();
			SpriteDrawEnd();
			// Scissors mode is restored.
			ScissorsMode = currentScissors;
		}

		/// <summary>
		/// Replaces the part preview. Null clears it.
		/// </summary>
		public void CreatePreviewObject(PartData partData)
		{
			// Existing previews are destroyed first.
			CurrentLevel.DestroyPreviewList();

			if (partData != null)
			{
				CurrentLevel.CurrentLayer = CurrentLayer;
				_gameObjectPreview.CreateObject(partData);
			}
			else
			{
				_gameObjectPreview.Clear();
			}
		}

		/// <summary>
		/// Makes an object current and clears state tied to the old one.
		/// </summary>
		public void SetCurrentObject(GameObject gameObject)
		{
			// Text focus is dropped so keyboard shortcuts work again.
			SetFocusComponent(null);

			// Selecting another object dissolves the group; selecting null keeps it.
			if (CurrentSelectionGroup != null && CurrentSelectionGroup.SelectionObject != gameObject && gameObject != null)
			{
				UnselectSelectionGroup();
			}
			// The previous object's path length is recomputed since editing may have changed it.
			if (CurrentObject != null && CurrentObject.MyPath != null)
			{
				CurrentObject.MyPath.CalculateLength();
			}

			CurrentObject = gameObject;
			// The path tool switches to the new object's path and drops the selected event node.
			if (CurrentObject != null && CurrentTool == EditorToolEnum.Path && this.ToolPath.CurrentPath != CurrentObject.MyPath)
			{
				this.ToolPath.CurrentPath = CurrentObject.MyPath;
				SetCurretEventNode(null);
			}

			// Choosing an object cancels part-data placement.
			UnselectCurrentPartData();

			if (this.ToolTimeLine != null)
				this.ToolTimeLine.SetCurrentEventNode(null);

			if (_panelObjectList != null)
				_panelObjectList.SelectObject();
		}

		/// <summary>
		/// The current event node is held by the event panel.
		/// </summary>
		public BehaviorEventNode CurrentEventNode
		{
			get { return _panelBehaviorEvent.CurrentEventNode; }
		}

		/// <summary>
		/// Sets the node for the current object.
		/// </summary>
		public void SetCurretEventNode(BehaviorEventNode node)
		{
			_panelBehaviorEvent.SetCurrentEventNode(CurrentObject, node);
		}

		/// <summary>
		/// A node's own object is used when given.
		/// </summary>
		public void SetSelectedEventNode(BehaviorEventNode node)
		{
			_panelBehaviorEvent.SetSelectedEventNode(node != null ? node.MyObject : CurrentObject, node);
		}

		/// <summary>
		/// Picks part data for placement and builds the creator object that follows the cursor.
		/// </summary>
		public void SetCurrentPartData(PartData partData)
		{
			// A new creator is built only when the part data changes.
			if (CurrentPartData != partData)
			{
				// The level uses the editor's layer while the object is created.
				CurrentLevel.CurrentLayer = CurrentLayer;

				CurrentPartData = partData;
				if (CurrentPartData != null)
				{
					// The creator is created from part data, placed at the cursor, initialised and
					// activated.
					var obj = GameObject.CreateByPartDataSimple(CurrentPartData, false, null, CurrentPartData.Id);
					obj.SetPosition(Cursor.GetCurrentLayerPosition());
					obj.Init();
					obj.LevelInit();
					obj.Activate();
					// Its physics body is disabled so it does not interact while following the
					// cursor.
					if (obj.RigidBody != null)
					{
						obj.RigidBody.IsEnabled = false;
					}

					// The old creator is destroyed before the new one is stored.
					DestroyCurrentPartData();
					CreatorObject = obj;
				}
				else
				{
					DestroyCurrentPartData();
				}
			}
			// CurrentObject is cleared directly, not via SetCurrentObject, so the selection group
			// is not dissolved.
			CurrentObject = null;

			if (_panelPartDataList != null)
				_panelPartDataList.SelectPartData();

			// Previews are destroyed and focus dropped.
			CurrentLevel.DestroyPreviewList();

			SetFocusComponent(null);
		}

		/// <summary>
		/// Destroys the creator object, if any.
		/// </summary>
		private void DestroyCurrentPartData()
		{
			if (CreatorObject != null)
			{
				CreatorObject.Destroy();
				CreatorObject = null;
			}
		}

		/// <summary>
		/// Cancels placement and refreshes the list highlight.
		/// </summary>
		private void UnselectCurrentPartData()
		{
			DestroyCurrentPartData();
			CurrentPartData = null;
			if (_panelPartDataList != null)
				_panelPartDataList.SelectPartData();
		}

		/// <summary>
		/// Detaches members and drops the group.
		/// </summary>
		private void UnselectSelectionGroup()
		{
			if (CurrentSelectionGroup != null)
			{
				CurrentSelectionGroup.DetachSelectedObjects();
				CurrentSelectionGroup = null;
			}
		}

		/// <summary>
		/// The previous component's focus is cancelled before focus moves.
		/// </summary>
		public void SetFocusComponent(PanelComponent component)
		{
			if (FocusComponent != null)
			{
				FocusComponent.CancelFocus();
			}
			FocusComponent = component;
		}

		/// <summary>
		/// Clears selection and tool state. With false it keeps the current object, part data and
		/// group, as SetTool needs.
		/// </summary>
		public void UnselectAll(bool unselectCurrentObject = true)
		{
			if (unselectCurrentObject)
			{
				SetCurrentObject(null);
				UnselectCurrentPartData();
				UnselectSelectionGroup();
			}

			// The preview, edge painter, path, polygon vertex and event nodes are cleared.
			_gameObjectPreview.Clear();
			this.ToolEdge = null;
			this.ToolPath.CurrentPath = null;
			this.ToolPolygon.CurrentVertexIndex = -1;
			if (this.ToolTimeLine != null)
				this.ToolTimeLine.SetCurrentEventNode(null);

			_panelBehaviorEvent.CurrentEventNode = null;
			SetFocusComponent(null);
		}
		#endregion

		#region [ Clone ]
		/// <summary>
		/// Clones an object, or a whole selection group, to a new position and recreates links
		/// among the clones.
		/// </summary>
		public GameObject CloneObject(GameObject gameObject, Vector2 newPosition)
		{
			if (gameObject == null)
			{
				return null;
			}

			// Maps each original to its clone for relinking.
			Dictionary<GameObject, GameObject> objectDictionary = new Dictionary<GameObject, GameObject>();
			CurrentLevel.CurrentLayer = CurrentLayer;

			// Group clone: a new group is placed at newPosition with the old group's rotation and
			// scale.
			if (CurrentSelectionGroup != null && gameObject == CurrentSelectionGroup.SelectionObject)
			{
				SelectionGroup newGroup = new SelectionGroup(this);

				Transformation newTransformation = new Transformation(CurrentSelectionGroup.SelectionObject.WorldTransformation);
				newTransformation.Position = newPosition;
				newGroup.SelectionObject.SetPhysicsTransformation(newTransformation);

				// Members are cloned in reverse order at their own Position.
				foreach (var obj in CurrentSelectionGroup.SelectionObject.ChildObjectListFront.Reverse<GameObject>())
				{
					var newGameObject = GameObject.CloneObject(obj, CurrentLayer, obj.Position, false);
					if (newGameObject != null)
					{
						// Non-zero trigger points are shifted by newPosition.
						if (newGameObject.TriggerPoint != Vector2.Zero)
							newGameObject.TriggerPoint += newPosition;

						newGameObject.Init();
						newGameObject.LevelInit();

						newGroup.ObjectList.Add(newGameObject);
						objectDictionary.Add(obj, newGameObject);
					}
				}

				// The group's frame rectangle and pivot are copied.
				newGroup.SelectionObject.SetFrameRectangle(CurrentSelectionGroup.SelectionObject.FrameRectangle.Width, CurrentSelectionGroup.SelectionObject.FrameRectangle.Height,
					CurrentSelectionGroup.SelectionObject.FramePivot.X,
					CurrentSelectionGroup.SelectionObject.FramePivot.Y);

				// Clones are attached to the new group and their paths moved by the change from
				// OldPosition.
				newGroup.ObjectList.ForEach(go =>
				{
					// Pridaj do noveho alebo neprenasaj?
					newGroup.AddObjectToSelection(go, false);

					// Fix path
					if (go.MyPath != null)
					{
						go.MyPath.Move(go.WorldPosition - go.OldPosition);
					}
				});

				// The old group is detached and the new one becomes current.
				CurrentSelectionGroup.DetachSelectedObjects();

				CurrentSelectionGroup = newGroup;
				CurrentObject = CurrentSelectionGroup.SelectionObject;
			}
			else
			{
				// Single clone at newPosition, made current.
				var newObject = GameObject.CloneObject(gameObject, CurrentLayer, newPosition, true);
				if (newObject != null)
				{
					newObject.Init();
					newObject.LevelInit();
					objectDictionary.Add(gameObject, newObject);
				}
				SetCurrentObject(newObject);
			}

			// Outgoing links are recreated among clones; incoming links are left on the originals.
			RecreateLinks(objectDictionary, false);
			// The level's layer is cleared after cloning.
			CurrentLevel.CurrentLayer = null;

			RefreshObjectList();

			return gameObject;
		}

		/// <summary>
		/// Copies links and joints from originals to clones. For example, with a → b and both
		/// cloned, a′ → b′; with a → c and c not cloned, a′ → c.
		/// </summary>
		public void RecreateLinks(Dictionary<GameObject, GameObject> objectDictionary, bool bRecreateIncomingLinks)
		{
			foreach (var original_obj in objectDictionary)
			{
				var orginal = original_obj.Key;
				var clone = original_obj.Value;

				// Recreate lines if needed
				if (orginal.LinkedObjectList != null)
				{
					// Each outgoing link goes to the target's clone if there is one, else to the
					// original target.
					foreach (var go in orginal.LinkedObjectList)
					{
						if (objectDictionary.TryGetValue(go, out var lnk))
						{
							clone.AddLinkedObject(lnk);
						}
						else
						{
							clone.AddLinkedObject(go);
						}
					}
				}

				// Propojeni objektu na stary objekt (pokud chceme)
				if (bRecreateIncomingLinks)
				{
					// With bRecreateIncomingLinks, every other object's link to the original is
					// redirected to the clone.
					foreach (Layer layer in orginal.MyLevel.LayerList)
					{
						foreach (GameObject gameObject in layer.GameObjectList)
						{
							if (gameObject != orginal && gameObject != clone && gameObject.LinkedObjectList != null)
							{
								for (int i = 0; i < gameObject.LinkedObjectList.Count; i++)
								{
									if (gameObject.LinkedObjectList[i] == orginal)
									{
										gameObject.LinkedObjectList[i] = clone;
									}
								}
							}
						}
					}
				}

				// Recreate joints
				if (orginal.RigidBody != null)
				{
					// Revolute joints are recreated on the clone with the same local anchors.
					// Other joint types are not recreated.
					orginal.RigidBody.GetJointList()?.ForEach(joint =>
					{
						var bodyB = (joint.BodyB.UserData as GameObject);

						// The other body is swapped for its clone if it has one.
						if (!objectDictionary.TryGetValue(bodyB, out var goNew))
						{
							goNew = bodyB;
						}
						if (joint.JointType == JointType.Revolute)
						{
							RevoluteJoint j = joint as RevoluteJoint;
							clone.RigidBody.AddJoint(joint.JointType, goNew.RigidBody, j.LocalAnchorA, j.LocalAnchorB);
						}
					});
				}
			}
		}
		#endregion

		#region [ Tools ]
		/// <summary>
		/// Sets outside 0–9, including negative ones, count as disabled.
		/// </summary>
		public bool IsEditorSetEnabled(int setNumber)
		{
			if (setNumber < 0 || setNumber >= EditorSetEnabledArray.Length)
			{
				return false;
			}

			return EditorSetEnabledArray[setNumber];
		}

		/// <summary>
		/// Destroys every object outside the level.
		/// </summary>
		public void DeleteOutOfLevelObjects()
		{
			foreach (Layer layer in CurrentLevel.LayerList)
			{
				foreach (GameObject gameObject in layer.GameObjectList)
				{
					if (gameObject.OutOfLevel != OutOfFrame.None)
					{
						// The current object is cleared directly if it is destroyed.
						if (gameObject == CurrentObject)
						{
							CurrentObject = null;
						}
						gameObject.Destroy();
					}
				}
			}
		}

		/// <summary>
		/// Writes the path as "$path = x,y, x,y", relative to the object's world position and
		/// truncated to integers. For example, an object at (100, 50) with points (110, 50) and
		/// (150, 80) gives "$path = 10,0, 50,30".
		/// </summary>
		private void WritePathToStream(GameObject go, StreamWriter file)
		{
			if (go.MyPath != null)
			{
				string s = "";
				bool first = true;

				foreach (Vector2 v in go.MyPath.ControlPointList)
				{
					if (first) first = false;
					else s += ", ";
					Vector2 vr = v - go.WorldPosition;
					s += string.Format("{0},{1}", (int)vr.X, (int)vr.Y);
				}
				file.WriteLine(string.Format("$path = {0}", s));
			}
		}

		/// <summary>
		/// Writes one object's path to a file.
		/// </summary>
		public void SavePathToFile(GameObject go, string fileName)
		{
			using (StreamWriter file = new StreamWriter(fileName))
			{
				if (file == null)
				{
					GameCore.LogErr(string.Format("Unable save editor options to file '{0}'", fileName));
					return;
				}
				WritePathToStream(go, file);
			}
		}

		/// <summary>
		/// Writes options one key per line, with 1/0 flags and panel x, y and minimized state. The
		/// atlas list adds width and height, and the object and part lists add enabled too. Keys
		/// and value counts must match LoadOptionsFromFile.
		/// </summary>
		public void SaveOptionsToFile()
		{
			string fileName = DataUtils.GetEditorIniPath();
			using (StreamWriter file = new StreamWriter(fileName))
			{
				if (file == null)
				{
					GameCore.LogErr(string.Format("Unable save editor options to file '{0}'", fileName));
					return;
				}

				file.WriteLine(string.Format("symbol_mode={0},{1}", ShowAllSymbols ? 1 : 0, MinimalGizmoMode ? 1 : 0));
				file.WriteLine(string.Format("show_safe_line={0}", IsShowSafeLineEnabled ? 1 : 0));
				file.WriteLine(string.Format("show_phys={0}", Options.ShowDebugPhysics ? 1 : 0));
				file.WriteLine(string.Format("lights_on={0}", Options.IsLightsOn ? 1 : 0));
				file.WriteLine(string.Format("debug_path={0},{1}", IsShowPathEnabled ? 1 : 0, Options.DebugPath ? 1 : 0));
				file.WriteLine(string.Format("store_cam={0}", IsStoreCameraPositionEnabled ? 1 : 0));
				file.WriteLine(string.Format("scissors_mode={0}", ScissorsMode));
				file.WriteLine(string.Format("layer_bar={0},{1},{2}", (int)_panelLayerBar.Position.X, (int)_panelLayerBar.Position.Y, _panelLayerBar.IsMinimized ? 1 : 0));
				file.WriteLine(string.Format("toolbar_panel={0},{1},{2}", (int)_panelToolBar.Position.X, (int)_panelToolBar.Position.Y, _panelToolBar.IsMinimized ? 1 : 0));
				file.WriteLine(string.Format("event_panel={0},{1},{2}", (int)_panelBehaviorEvent.Position.X, (int)_panelBehaviorEvent.Position.Y, _panelBehaviorEvent.IsMinimized ? 1 : 0));
				file.WriteLine(string.Format("object_panel={0},{1},{2}", (int)_panelGameObject.Position.X, (int)_panelGameObject.Position.Y, _panelGameObject.IsMinimized ? 1 : 0));
				file.WriteLine(string.Format("emitter_panel={0},{1},{2}", (int)_panelEmitter.Position.X, (int)_panelEmitter.Position.Y, _panelEmitter.IsMinimized ? 1 : 0));
				file.WriteLine(string.Format("emitter_time_panel={0},{1},{2}", (int)_panelEmitterTime.Position.X, (int)_panelEmitterTime.Position.Y, _panelEmitterTime.IsMinimized ? 1 : 0));
				file.WriteLine(string.Format("emitter_strip_panel={0},{1},{2}", (int)_panelEmitterStrip.Position.X, (int)_panelEmitterStrip.Position.Y, _panelEmitterStrip.IsMinimized ? 1 : 0));
				file.WriteLine(string.Format("object_tree_panel={0},{1},{2}", (int)_panelGameObjectTree.Position.X, (int)_panelGameObjectTree.Position.Y, _panelGameObjectTree.IsMinimized ? 1 : 0));
				file.WriteLine(string.Format("atlas_list_panel={0},{1},{2},{3},{4}", (int)_panelAtlasList.Position.X, (int)_panelAtlasList.Position.Y, _panelAtlasList.Width, _panelAtlasList.Height, _panelAtlasList.IsMinimized ? 1 : 0));
				file.WriteLine(string.Format("object_list_panel={0},{1},{2},{3},{4},{5}", (int)_panelObjectList.Position.X, (int)_panelObjectList.Position.Y, _panelObjectList.Width, _panelObjectList.Height, _panelObjectList.IsMinimized ? 1 : 0, _panelObjectList.IsEnabled ? 1 : 0));
				file.WriteLine(string.Format("part_list_panel={0},{1},{2},{3},{4},{5}", (int)_panelPartDataList.Position.X, (int)_panelPartDataList.Position.Y, _panelPartDataList.Width, _panelPartDataList.Height, _panelPartDataList.IsMinimized ? 1 : 0, _panelPartDataList.IsEnabled ? 1 : 0));
				file.WriteLine(string.Format("layer_panel={0},{1},{2}", (int)_panelLayer.Position.X, (int)_panelLayer.Position.Y, _panelLayer.IsMinimized ? 1 : 0));
			}
		}

		/// <summary>
		/// Reads the options file written by SaveOptionsToFile. A missing file keeps the defaults
		/// from Init.
		/// </summary>
		public void LoadOptionsFromFile()
		{
			int[] aValues;
			string fileName = DataUtils.GetEditorIniPath();
			// No file means defaults stay.
			if (!File.Exists(fileName))
			{
				return;
			}

			var iniFile = new IniFile();
			if (iniFile.OpenFromFile(fileName))
			{
				while (iniFile.NextLine())
				{
					// Each key needs its exact value count; lines with the wrong count, and
					// unknown keys, are skipped. For example, "toolbar_panel=220,0,1" places the
					// tool bar at (220, 0) minimized.
					if (iniFile.KeyEquals("symbol_mode") && iniFile.TryGetIntArray(2, out aValues))
					{
						this.ShowAllSymbols = aValues[0] != 0;
						this.MinimalGizmoMode = aValues[1] != 0;
					}
					else if (iniFile.KeyEquals("show_safe_line"))
					{
						this.IsShowSafeLineEnabled = iniFile.GetBoolValue();
					}
					else if (iniFile.KeyEquals("show_phys"))
					{
						Options.ShowDebugPhysics = iniFile.GetBoolValue();
					}
					else if (iniFile.KeyEquals("debug_path") && iniFile.TryGetIntArray(2, out aValues))
					{
						this.IsShowPathEnabled = aValues[0] != 0;
						Options.DebugPath = aValues[1] != 0;
					}
					else if (iniFile.KeyEquals("lights_on"))
					{
						Options.IsLightsOn = iniFile.GetBoolValue();
					}
					else if (iniFile.KeyEquals("store_cam"))
					{
						this.IsStoreCameraPositionEnabled = iniFile.GetBoolValue();
					}
					else if (iniFile.KeyEquals("scissors_mode"))
					{
						this.ScissorsMode = iniFile.GetIntValue();
						
					}
					else if (iniFile.KeyEquals("toolbar_panel") && iniFile.TryGetIntArray(3, out aValues))
					{
						this._panelToolBar.Position = Utils.GetVector2(aValues);
						this._panelToolBar.IsMinimized = aValues[2] != 0;
					}
					else if (iniFile.KeyEquals("layer_bar") && iniFile.TryGetIntArray(3, out aValues))
					{
						this._panelLayerBar.Position = Utils.GetVector2(aValues);
						this._panelLayerBar.IsMinimized = aValues[2] != 0;
					}
					else if (iniFile.KeyEquals("event_panel") && iniFile.TryGetIntArray(3, out aValues))
					{
						this._panelBehaviorEvent.Position = Utils.GetVector2(aValues);
						this._panelBehaviorEvent.IsMinimized = aValues[2] != 0;
					}
					else if (iniFile.KeyEquals("object_panel") && iniFile.TryGetIntArray(3, out aValues))
					{
						this._panelGameObject.Position = Utils.GetVector2(aValues);
						this._panelGameObject.IsMinimized = aValues[2] != 0;
					}
					else if (iniFile.KeyEquals("emitter_panel") && iniFile.TryGetIntArray(3, out aValues))
					{
						this._panelEmitter.Position = Utils.GetVector2(aValues);
						this._panelEmitter.IsMinimized = aValues[2] != 0;
					}
					else if (iniFile.KeyEquals("emitter_time_panel") && iniFile.TryGetIntArray(3, out aValues))
					{
						this._panelEmitterTime.Position = Utils.GetVector2(aValues);
						this._panelEmitterTime.IsMinimized = aValues[2] != 0;
					}
					else if (iniFile.KeyEquals("emitter_strip_panel") && iniFile.TryGetIntArray(3, out aValues))
					{
						this._panelEmitterStrip.Position = Utils.GetVector2(aValues);
						this._panelEmitterStrip.IsMinimized = aValues[2] != 0;
					}
					else if (iniFile.KeyEquals("layer_panel") && iniFile.TryGetIntArray(3, out aValues))
					{
						this._panelLayer.Position = Utils.GetVector2(aValues);
						this._panelLayer.IsMinimized = aValues[2] != 0;
					}
					else if (iniFile.KeyEquals("object_tree_panel") && iniFile.TryGetIntArray(3, out aValues))
					{
						this._panelGameObjectTree.Position = Utils.GetVector2(aValues);
						this._panelGameObjectTree.IsMinimized = aValues[2] != 0;
					}
					else if (iniFile.KeyEquals("atlas_list_panel") && iniFile.TryGetIntArray(5, out aValues))
					{
						// The atlas list also restores width and height.
						this._panelAtlasList.Position = Utils.GetVector2(aValues);
						this._panelAtlasList.Width = aValues[2];
						this._panelAtlasList.Height = aValues[3];
						this._panelAtlasList.IsMinimized = aValues[4] != 0;
					}
					else if (iniFile.KeyEquals("object_list_panel") && iniFile.TryGetIntArray(6, out aValues))
					{
						// The object and part lists also restore size and enabled state.
						this._panelObjectList.Position = new Vector2(aValues[0], aValues[1]);
						this._panelObjectList.Width = aValues[2];
						this._panelObjectList.Height = aValues[3];
						this._panelObjectList.IsMinimized = aValues[4] != 0;
						this._panelObjectList.IsEnabled = aValues[5] != 0;
					}
					else if (iniFile.KeyEquals("part_list_panel") && iniFile.TryGetIntArray(6, out aValues))
					{
						this._panelPartDataList.Position = new Vector2(aValues[0], aValues[1]);
						this._panelPartDataList.Width = aValues[2];
						this._panelPartDataList.Height = aValues[3];
						this._panelPartDataList.IsMinimized = aValues[4] != 0;
						this._panelPartDataList.IsEnabled = aValues[5] != 0;
					}
				}
			}

			iniFile.Close();
		}
		#endregion
	}
}
