/// <summary>
/// The condition is constantly false, so its targets are never destroyed.
/// </summary>
public class DestroyerIfNoAlbum : DestroyerByCondition
{
    protected override bool CheckCondition()
    {
        return false;
    }
}
