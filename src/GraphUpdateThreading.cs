/// <summary>
/// Where graph updates run: the Unity thread, a separate thread, or separate with Unity
/// initialisation.
/// </summary>
public enum GraphUpdateThreading
{
	UnityThread,
	SeparateThread,
	SeparateAndUnityInit
}
