/*
 * Creates the prefab if the control scheme read at startup is mouse and keyboard.
 */
using Cyrotor.Unity.Framework;
public class InstantiatorIfMouseKeyboard : InstantiatorByControlScheme
{
    protected override bool CheckCondition()
    {
        return currentControlScheme == ControlScheme.MouseAndKeyboard;
    }
}
