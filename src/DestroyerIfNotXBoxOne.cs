/// <summary>
/// The condition is constantly true, so its targets are destroyed at Awake or Start.
/// </summary>
public class DestroyerIfNotXBoxOne : DestroyerByCondition
{
    protected override bool CheckCondition()
    {
        return true;
    }
}
