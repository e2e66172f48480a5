/*
 * Defers the destruction check until the input service exists, polling once per frame, then judges
 * the condition by the control scheme read at that moment.
 */
using System.Collections;

using Cyrotor.Unity.Framework;

public abstract class DestroyerByControlScheme : DestroyerByCondition
{
    private IInputService inputManager;

    protected ControlScheme currentControlScheme;

    protected override void Init()
    {
        StartCoroutine(RetrieveControlSchemeCoroutine());
    }

    private IEnumerator RetrieveControlSchemeCoroutine()
    {
        while (inputManager == null)
        {
            inputManager = Services.GetService<IInputService>();
            yield return null;
        }
        // The scheme is read once, so later scheme changes do not rerun the check.
        currentControlScheme = inputManager.CurrentControlScheme;
        CheckDestruction();
    }
}
