/*
 * Empty component that adds no behavior beyond MonoBehaviour.
 */
using UnityEngine;

public class MainMenuCamera : MonoBehaviour
{
}
