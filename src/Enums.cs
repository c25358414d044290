/// <summary>
/// The tool that a tap on the toy applies.
/// </summary>
public enum Tool {PlaceBlock, RotateBlock, DeleteBlock, PaintBlock}

/// <summary>
/// The kinds of block: cubes and demi-cubes merge into aggregates, wheels and reactors are jointed bodies.
/// </summary>
public enum BlockType {Base, DemiCube, Wheel, Reactor}

/// <summary>
/// Track orbits the camera around its target; Quake moves it freely.
/// </summary>
public enum CameraMode {Track, Quake}

public enum GUIState {Title, Gallery, Help, InGame}

/// <summary>
/// The panel of the editing strip that is opened.
/// </summary>
public enum Deploy {Nothing, Components, Colors, Menu}

/// <summary>
/// The toys of the gallery, each a file of that name in Resources.
/// </summary>
public enum ToyPrefab {Truck, Shuttle, Mill, Devil}
