/// <summary>
/// Defines mouse mover mode.
/// </summary>
public enum DragAction
{
    /// <summary>
    /// None.
    /// </summary>
    None,

    /// <summary>
    /// Move X.
    /// </summary>
    MoveX,

    /// <summary>
    /// Move Y.
    /// </summary>
    MoveY,

    /// <summary>
    /// Move XY.
    /// </summary>
    MoveXY,

    /// <summary>
    /// Scale NORTH.
    /// </summary>
    ScaleNorth,

    /// <summary>
    /// Scale EAST.
    /// </summary>
    ScaleEast,

    /// <summary>
    /// Scale SOUTH.
    /// </summary>
    ScaleSouth,

    /// <summary>
    /// Scale WEST.
    /// </summary>
    ScaleWest,

    /// <summary>
    /// Scale TOPLEFT.
    /// </summary>
    ScaleTopLeft,

    /// <summary>
    /// Scale TOPRIGHT.
    /// </summary>
    ScaleTopRight,

    /// <summary>
    /// Scale BOTTOMRIGHT.
    /// </summary>
    ScaleBottomRight,

    /// <summary>
    /// Scale BOTTOMLEFT.
    /// </summary>
    ScaleBottomLeft,

    /// <summary>
    /// Rotate.
    /// </summary>
    Rotate,

    /// <summary>
    /// Zoom camera.
    /// </summary>
    ZoomCamera,

    /// <summary>
    /// List slider.
    /// </summary>
    ListSlider,

    /// <summary>
    /// Select a new object.
    /// </summary>
    SelecObject,

    /// <summary>
    /// Select with a box.
    /// </summary>
    SelectionBox,

    /// <summary>
    /// Resize panel top.
    /// </summary>
    PanelResizeTop,

    /// <summary>
    /// Resize panel right.
    /// </summary>
    PanelResizeRight,

    /// <summary>
    /// Resize panel bottom.
    /// </summary>
    PanelResizeBottom,

    /// <summary>
    /// Resize panel left.
    /// </summary>
    PanelResizeLeft,

    /// <summary>
    /// Layer move X.
    /// </summary>
    LayerMoveX,

    /// <summary>
    /// Layer move Y.
    /// </summary>
    LayerMoveY,

    /// <summary>
    /// On panel.
    /// </summary>
    OnPanel,

    /// <summary>
    /// On panel's component.
    /// </summary>
    OnPanelComponent,

    /// <summary>
    /// Edge painting.
    /// </summary>
    PaintEdge,

    /// <summary>
    /// Move camera.
    /// </summary>
    MoveCamera,

    /// <summary>
    /// Move panel.
    /// </summary>
    MovePanel,

    /// <summary>
    /// Move panel's component.
    /// </summary>
    MovePanelComponent,

    /// <summary>
    /// Move path point.
    /// </summary>
    MovePathPoint,

    /// <summary>
    /// Move path node.
    /// </summary>
    MovePathNode,

    /// <summary>
    /// Move polygon's safe point.
    /// </summary>
    MoveSafePoint,

    /// <summary>
    /// Move time line node.
    /// </summary>
    MoveTimeNode,

    /// <summary>
    /// Move texture.
    /// </summary>
    MoveTexture,

    /// <summary>
    /// Move trigger point.
    /// </summary>
    MoveTriggerPoint,

    /// <summary>
    /// Move polygon's vertex.
    /// </summary>
    MoveVertex,

    /// <summary>
    /// Path manipulation.
    /// </summary>
    PathManipulation,

    /// <summary>
    /// Level scrolling.
    /// </summary>
    LevelScroll,

    /// <summary>
    /// Looping horizontally.
    /// </summary>
    LoopX,
}

/// <summary>
/// Defines active edior's tool.
/// </summary>
public enum EditorToolEnum
{
    /// <summary>
    /// Tool for object properties and placement.
    /// </summary>
    Object = 0,

    /// <summary>
    /// Tool for path manipulation of active object.
    /// </summary>
    Path = 1,

    /// <summary>
    /// Tool for polygon manipulation of active object.
    /// </summary>
    Polygon = 2,

    /// <summary>
    /// Tool for emitter manipulation.
    /// </summary>
    Emiter = 3,

    /// <summary>
    /// Tool for painting of level edges.
    /// </summary>
    Edge = 4,
}

/// <summary>
/// Defines object modes within list designed in editor.
/// </summary>
public enum ObjectListModeEnum
{
    /// <summary>
    /// Show all objects within level.
    /// </summary>
    All = 0,

    /// <summary>
    /// Show only objects which are visible on screen.
    /// </summary>
    Visible = 1,

    /// <summary>
    /// Show only object activated by player.
    /// </summary>
    Activated = 2,
}
