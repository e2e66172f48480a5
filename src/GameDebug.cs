/*
 * Inspector-set debug options (an on/off flag, key and pad shortcuts, and an FPS refresh
 * interval).
 */
using UnityEngine;

public class GameDebug : MonoBehaviour
{
	[SerializeField]
	private bool isActive;
	[SerializeField]
	private KeyCode shortcut;
	[SerializeField]
	private float fpsUpdateInterval;
	[SerializeField]
	private string padShortcut = "RightStickClick";
}
