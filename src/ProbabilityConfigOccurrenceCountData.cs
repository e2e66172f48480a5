/*
 * Occurrence count for a config, identified by its type name and its string name.
 */
using Cyrotor;

public struct ProbabilityConfigOccurrenceCountData
{
    public string TypeName;
    public string Name;
    public int Count;
}
