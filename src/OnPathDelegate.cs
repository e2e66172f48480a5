/// <summary>Callback for when a path is completed.</summary>
public delegate void OnPathDelegate (Pathfinding.Path p);
