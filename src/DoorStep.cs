using UnityEngine;

public class DoorStep : MonoBehaviour
{
}
