/*
 * Creates the prefab if the control scheme read at startup is XboxOne.
 */
using Cyrotor.Unity.Framework;
public class InstantiatorIfXB1Controller : InstantiatorByControlScheme
{
    protected override bool CheckCondition()
    {
        return currentControlScheme == ControlScheme.XboxOne;
    }
}
