/// <summary>
/// The condition is constantly true, so the prefab is created whenever one is found.
/// </summary>
public class InstantiatorIfAlbum : InstantiatorByCondition
{
    protected override bool CheckCondition()
    {
        return true;
    }
}
