/*
 * Destroys its targets if the control scheme read at startup is mouse and keyboard.
 */
using Cyrotor.Unity.Framework;
public class DestroyerIfMouseKeyboard : DestroyerByControlScheme
{
    protected override bool CheckCondition()
    {
        return currentControlScheme == ControlScheme.MouseAndKeyboard;
    }
}
