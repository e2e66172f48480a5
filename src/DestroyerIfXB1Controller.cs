/*
 * Destroys its targets if the control scheme read at startup is XboxOne.
 */
using Cyrotor.Unity.Framework;
public class DestroyerIfXB1Controller : DestroyerByControlScheme
{
    protected override bool CheckCondition()
    {
        return currentControlScheme == ControlScheme.XboxOne;
    }
}
