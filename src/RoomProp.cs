using UnityEngine;

/// <summary>
/// Marker component with no members of its own.
/// </summary>
public class RoomProp : MonoBehaviour
{
}
