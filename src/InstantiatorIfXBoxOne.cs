/*
 * The condition is constantly false, so it never instantiates and only destroys its own
 * placeholder.
 */
using Cyrotor.Unity.Framework;

public class InstantiatorIfXBoxOne : InstantiatorByCondition
{
    protected override bool CheckCondition()
    {
        return false;
    }
}
