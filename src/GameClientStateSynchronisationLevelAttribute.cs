/// <summary>
/// Marks a class, at most once, with one integer level fixed at construction.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false)]

public class GameClientStateSynchronisationLevelAttribute : System.Attribute
{
    public GameClientStateSynchronisationLevelAttribute(int level)
    {
        this.Level = level;
    }

    public int Level { get; private set; }
}
