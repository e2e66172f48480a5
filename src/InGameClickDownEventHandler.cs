/*
 * Delegate for OnInGameClickDown, carrying which mouse button went down.
 */
using Cyrotor.Unity.View;

public delegate void InGameClickDownEventHandler(MouseButton mouseButton);
