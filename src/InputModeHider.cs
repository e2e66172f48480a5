/*
 * Hides its AgeTransform when, after an input-mode selection, the input service reports the
 * configured mode. It subscribes in Start, and no shown code makes the element visible again.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class InputModeHider : MonoBehaviour
{
    [SerializeField]
    private InputMode inputMode;

    private IInputService inputManager;

    private void Start()
    {
        this.inputManager = Services.GetService<IInputService>();
        this.inputManager.OnInputModeSelected += new InputModeSelectedEventHandler(this.OnInputModeSelected);
    }

    private void OnInputModeSelected()
    {
        if (this.inputManager.GetInputMode() == this.inputMode)
        {
            this.GetComponent<AgeTransform>().Visible = false;
        }
    }
}
