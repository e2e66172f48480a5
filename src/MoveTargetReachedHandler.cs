/// <summary>
/// Parameterless callback raised when a move target has been reached.
/// </summary>
public delegate void MoveTargetReachedHandler();
