using UnityEngine;

/// <summary>General callback for AstarPath events</summary>
public delegate void OnScanDelegate (AstarPath script);
