/*
 * Empty component with no behaviour; its only effect is being present on a GameObject.
 */
using UnityEngine;

public class RoomLight : MonoBehaviour
{
}
