/// <summary>Used for scan events</summary>
public delegate void OnScanStatus (Pathfinding.Progress progress);
