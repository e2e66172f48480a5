/*
 * Callback type taking no arguments and returning nothing, raised when zooming ends.
 */
using UnityEngine;

public delegate void ZoomEndHandler();
