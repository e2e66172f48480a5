/*
 * Picks random config elements while limiting how many times each one can be picked. The counts
 * sit in a static two-level dictionary keyed by the type's full name and then the element name. It
 * is created lazily, shared by every subclass, and persists until ResetAllPickedElementCounts is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;

public class MaxedProbabilityConfig : ProbabilityConfig
{
    /// <summary>
    /// Maps type full name to element name to pick count, and stays null until the first pick or
    /// set.
    /// </summary>
    public static Dictionary<StaticString, Dictionary<StaticString, int>> PickedElementCounts { get; private set; }

    public MaxedProbabilityConfig()
    {
        this.MaxCount = -1;
    }

    [XmlAttribute("MaxCount")]
    public int MaxCount { get; private set; }

    /// <summary>
    /// Builds the list of elements still under their MaxCount, does a weighted pick through
    /// ProbabilityConfig, and then counts that pick. When no array is given, the whole database for
    /// T is used.
    /// </summary>
    public static T PickLimitedRandomElement<T>(int roomOpeningNumber = 0, float roomSurface = 0, int dungeonLevel = 0, T[] dbElements = null) where T : MaxedProbabilityConfig
    {
        Type type = typeof(T);
        string typeName = type.FullName;

        AssetPickedElementCountIsDefined(typeName);

        IDatabase<T> database = Databases.GetDatabase<T>();

        if (dbElements == null)
            dbElements = database.GetValues();

        List<T> pickableDbElements = new List<T>();
        foreach (T element in dbElements)
        {
            // Unseen names are registered at 0, so the lookup on the next line always finds a key.
            if (!PickedElementCounts[typeName].ContainsKey(element.Name))
                PickedElementCounts[typeName].Add(element.Name, 0);

            // A negative MaxCount, the constructor default of -1, means no limit. For example,
            // MaxCount 2 with a count of 2 skips the element.
            if (element.MaxCount >= 0 && PickedElementCounts[typeName][element.Name] >= element.MaxCount)
                continue;

            pickableDbElements.Add(element);
        }

        if (pickableDbElements.Count < 1)
        {
            Diagnostics.LogWarning("No more pickable " + type.ToString());
            // Returns default(T), which is null here because T is a class.
            return default(T);
        }

        T pickedElement = ProbabilityConfig.PickRandomElement<T>(pickableDbElements.ToArray(), roomOpeningNumber, roomSurface, dungeonLevel);

        PickedElementCounts[typeName][pickedElement.Name] += 1;

        return pickedElement;
    }

    /// <summary>
    /// Clearing the dictionary resets every type, and the next access creates a new one.
    /// </summary>
    public static void ResetAllPickedElementCounts()
    {
        MaxedProbabilityConfig.PickedElementCounts = null;
    }

    /// <summary>
    /// Overwrites a count directly and creates the entries if they are missing.
    /// </summary>
    public static void SetPickedElementCount(string typeName, StaticString name, int count)
    {
        AssetPickedElementCountIsDefined(typeName, name);

        PickedElementCounts[typeName][name] = count;
    }

    private static void AssetPickedElementCountIsDefined(string typeName)
    {
        if (PickedElementCounts == null)
            PickedElementCounts = new Dictionary<StaticString, Dictionary<StaticString, int>>();

        if (!PickedElementCounts.ContainsKey(typeName))
            PickedElementCounts.Add(typeName, new Dictionary<StaticString, int>());
    }

    private static void AssetPickedElementCountIsDefined(string typeName, StaticString name)
    {
        AssetPickedElementCountIsDefined(typeName);

        if (!PickedElementCounts[typeName].ContainsKey(name))
            PickedElementCounts[typeName].Add(name, 0);
    }
}
