/*
 * Picks weighted random configuration entries of one type and caps how often each named entry may
 * be picked. Candidates are filtered by their own cap and by level range, then weighted by the
 * inherited GetValue. The pick's count is added to a static table keyed first by the picked type's
 * full name and then by entry name. That table is shared by every call and instance, is built
 * lazily on first use, and is cleared by the reset methods.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class ProbabilityConfig : DepthRangesConfig<ProbabilityWeightDepthRangeConfig>, IDatatableElement
  {
    /// <summary>
    /// Outer key is typeof(T).FullName of the picked type, inner key an entry name, value the
    /// number of recorded picks. It stays null until first use and becomes null again after
    /// ResetAllOccurrenceCounts.
    /// </summary>
    public static Dictionary<StaticString, Dictionary<StaticString, int>> OccurrenceCounts { get; private set; }
    
    [XmlIgnore]
    public StaticString Name { get; private set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
      get { return (string)this.Name; }
      set { this.Name = (StaticString)value; }
    }

    /// <summary>
    /// Should be set to -1 for no limit.
    /// </summary>
    [XmlAttribute("MaxOccurrenceCount")]
    public int MaxOccurrenceCount { get; private set; }

    public ProbabilityConfig()
    {
        // No cap when the XML omits MaxOccurrenceCount. Any negative value also means no cap,
        // since only values of zero or more are checked.
        this.MaxOccurrenceCount = -1;
    }

    /// <summary>
    /// Draws from every entry in T's database and uses dungeonLevel as both ends of the level
    /// range. roomSurface is widened to float.
    /// </summary>
    public static T PickRandomElement<T>(int roomOpeningNumber = 0, int roomSurface = 0, int dungeonLevel = 0) where T : ProbabilityConfig
    {
      IDatabase<T> database = Databases.GetDatabase<T>(false);
      return ProbabilityConfig.PickRandomElement<T>(database.GetValues(), roomOpeningNumber, (float) roomSurface, dungeonLevel);
    }

    public static T PickRandomElementByLevelRange<T>(T[] elements, int roomOpeningNumber = 0, float roomSurface = 0, int dungeonLevelFrom = 0, int dungeonLevelTo = 0) where T : ProbabilityConfig
    {
      // Counts are keyed by T, not by each element's runtime type, and IncrementOccurrenceCount<T>
      // below uses the same key.
      string className = typeof (T).FullName;

      if (elements.Length < 1)
      {
        Diagnostics.LogError("PickRandomElementByLevelRange<" + className + ">: empty element list!");
        return default(T);
      }

      Dictionary<ProbabilityConfig, float> elementWeights = new Dictionary<ProbabilityConfig, float>();
      foreach (T element in elements)
      {
        // With MaxOccurrenceCount 2 and two earlier picks, 2 >= 2 excludes the entry until counts
        // are reset, and a cap of 0 always excludes it. Reading the count also inserts a zero
        // entry when none exists.
        if (element.MaxOccurrenceCount >= 0 && ProbabilityConfig.GetOccurrenceCount(className, element.Name) >= element.MaxOccurrenceCount)
          continue;
        if (!element.IsMatching(dungeonLevelFrom, dungeonLevelTo))
          continue;
        // The weight is the inherited GetValue for this opening count, surface and level range,
        // with 0 as the third argument.
        elementWeights.Add(element, element.GetValue(roomOpeningNumber, roomSurface, 0, dungeonLevelFrom, dungeonLevelTo));
      }
      
      T randomElement = elementWeights.GetWeightedRandom() as T;
      // Recording the pick here is what lets later calls enforce MaxOccurrenceCount.
      ProbabilityConfig.IncrementOccurrenceCount<T>(randomElement.Name, 1);
      return randomElement;
    }

    public static T PickRandomElement<T>(T[] elementArray, int roomOpeningNumber = 0, float roomSurface = 0, int dungeonLevel = 0) where T : ProbabilityConfig
    {
        return PickRandomElementByLevelRange<T>(elementArray, roomOpeningNumber, roomSurface, dungeonLevel, dungeonLevel);
    }

    public static void SetOccurrenceCount(string typeName, string name, int count)
    {
      // Creates the table level and entry first if needed, then overwrites the count.
      ProbabilityConfig.AssetOccurrenceCountIsDefined(typeName, name);
      ProbabilityConfig.OccurrenceCounts[typeName][name] = count;
    }

    public static void ResetAllOccurrenceCounts()
    {
      // Dropping the whole table is enough, because AssetOccurrenceCountIsDefined rebuilds it on
      // the next read or write.
      ProbabilityConfig.OccurrenceCounts = (Dictionary<StaticString, Dictionary<StaticString, int>>) null;
    }

    public static void ResetOccurrenceCountsByType<T>() where T : ProbabilityConfig
    {
      string key = typeof (T).FullName;
      // Does nothing when no counts exist yet, or none for T.
      if (ProbabilityConfig.OccurrenceCounts == null || !ProbabilityConfig.OccurrenceCounts.ContainsKey(key))
        return;
      ProbabilityConfig.OccurrenceCounts.Remove(key);
    }

    public static void IncrementOccurrenceCount<T>(string name, int incrementValue = 1) where T : ProbabilityConfig
    {
      string typeName = typeof (T).FullName;
      ProbabilityConfig.AssetOccurrenceCountIsDefined(typeName, name);
      ProbabilityConfig.OccurrenceCounts[typeName][name] += incrementValue;
    }

    /// <summary>
    /// Makes sure both dictionary levels exist and the name has an entry starting at 0, so callers
    /// can index without further checks.
    /// </summary>
    private static void AssetOccurrenceCountIsDefined(string typeName, string name)
    {
      if (ProbabilityConfig.OccurrenceCounts == null)
        ProbabilityConfig.OccurrenceCounts = new Dictionary<StaticString, Dictionary<StaticString, int>>();
      if (!ProbabilityConfig.OccurrenceCounts.ContainsKey(typeName))
        ProbabilityConfig.OccurrenceCounts.Add(typeName, new Dictionary<StaticString, int>());
      if (ProbabilityConfig.OccurrenceCounts[typeName].ContainsKey(name))
        return;
      ProbabilityConfig.OccurrenceCounts[typeName].Add(name, 0);
    }

    private static int GetOccurrenceCount(string typeName, string name)
    {
      ProbabilityConfig.AssetOccurrenceCountIsDefined(typeName, name);
      return ProbabilityConfig.OccurrenceCounts[typeName][name];
    }

    public override string ToString()
    {
      return (string) this.Name;
    }
  }
