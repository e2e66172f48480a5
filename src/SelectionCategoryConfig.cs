using System;
using UnityEngine;

/// <summary>
/// It is Serializable, so Unity stores these fields in assets; renaming a field drops its saved
/// value unless it is marked as on DefaultSelectionHeuristic.
/// </summary>
[Serializable]
public struct SelectionCategoryConfig
{
    public SelectionCategory Category;

    /// <summary>
    /// This picks StepByStep, Radial or Scroll; several fields below apply only to some modes, as
    /// their summaries state, and are ignored otherwise.
    /// </summary>
    public SelectionMode Mode;

    /// <summary>
    /// This keeps values saved under the old name "Heuristic"; another rename needs another such
    /// attribute or those values are lost.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("Heuristic")]
    public DefaultSelectionHeuristic DefaultSelectionHeuristic;

    public bool AllowSelectionLoop;

    public bool AllowDiagonals;

    /// <summary>
    /// The selectable with the lowest relative delta position regarding current normalized input is selected.
    /// Setting a value between 0 and 1 for MaxPositionDelta parameter makes possible to prevent selections if
    /// relative delta position is above the  parameter value. Please set the MaxPositionDelta parameter to a
    /// high value if you are using selection mode based on screen position.
    /// </summary>
    public float MaxPositionDelta;

    /// <summary>
    /// Setting a value between 0 and 90 for MaxPosDeltaToInputDirAngle parameter makes possible to prevent
    /// selections if angle between delta position normalized vector and current input normalized vector is above
    /// the parameter value.
    /// Set the MaxPosDeltaToInputDirAngle parameter to a high value if you are using selection mode based
    /// on screen position.
    /// </summary>
	public float MaxPosDeltaToInputDirAngle;

    /// <summary>
    /// A weight > 1 avoids incorrect selections due to small variations of current normalized input
    /// when user wants a pure horizontal or vertical direction. It is relevant for step by step selection mode.
    /// </summary>
	public Vector2 InputDirectionModifier;

    /// <summary>
    /// This parameter is used only for screen position based selection mode.
    /// </summary>
	public bool ForceAgeCursorPosition;

    public bool EnableGameMenuOrCloseTopMenuControl;

    /// <summary>
    /// This parameter is used if you have skipped context definition when "Contextual" checkbox is not checked.
    /// If one axis is checked you can select axis values and parameters are thus used for radial or circular 2D selection modes.
    /// In circular mode, radius, area, customRadius, innerRadius paremeters are used for radial 2D selection mode with (x, y) = (cos angle, sin angle) where "angle" is provided by selection system.
    /// (2 Radial Axis) is slowest mode because it uses "Pointer Position" definition for axes combinations and converts 2D vector to a radial value (0, 360) to apply it to circular selection system.
    /// (2 Circular Axis) is fastest mode if your device is providing values concerning 2 axes in the range [-1, 1] for each axis.
    /// Each combination created provides a direct mapping to select elements.
    /// </summary>
    public bool EnableNonContextualControl;

    /// <summary>
    /// Axis used for radial selection mode, assigning identified technical input to semantic controls of axis.
    /// </summary>
    public InputAxis RadialModeXAxis;

    /// <summary>
    /// Axis used for radial selection mode, assigning identified technical input to semantic controls of axis.
    /// <see cref="RadialModeXAxis"/>
    /// </summary>
    public InputAxis RadialModeYAxis;

    public float AutoConfirmTimeout;

    public Control[] ConfirmControls;

    public bool ResetPreviousSelected;
}
