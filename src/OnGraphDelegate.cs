/// <summary>Generic function with a single NavGraph argument.</summary>
public delegate void OnGraphDelegate (Pathfinding.NavGraph graph);
