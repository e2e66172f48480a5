/*
 * Sets the screen's fullscreen mode from the serialized flag once, when the component wakes.
 */
using UnityEngine;

public class FullscreenSetter : MonoBehaviour
{
    public FullscreenSetter()
    {
    }

	void Awake()
	{
        Screen.fullScreen = fullscreen;
	}

    [SerializeField]
    private bool fullscreen;
}
