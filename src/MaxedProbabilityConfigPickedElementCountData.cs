/*
 * Records how many times an element, identified by type name and name, was picked.
 */
using Cyrotor;

public struct MaxedProbabilityConfigPickedElementCountData
{
    public string TypeName;
    public StaticString Name;
    public int Count;
}
