/*
 * Ordered set of depth ranges of one derived type, checked against dungeon levels. GetValue picks
 * the range covering a room opening number and delegates to it.
 */
using Cyrotor;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class DepthRangesConfig<T> where T : DepthRangeConfig
{
	public DepthRangesConfig()
	{
	}
    
    [XmlArrayItem(ElementName = "DepthRange")]
    [XmlArray("DepthRanges")]
    public T[] DepthRanges { get; private set; }

    /// <summary>
    /// Returns true as soon as any range matches the level.
    /// </summary>
    public virtual bool IsMatching(int dungeonLevel)
    {
        foreach(T depthRange in DepthRanges)
        {
            if (depthRange.IsMatching(dungeonLevel))
            {
                return true;
            }
        }
        return false;
    }
    
    public virtual bool IsMatching(int dungeonLevelFrom, int dungeonLevelTo)
    {
        foreach(T depthRange in DepthRanges)
        {
            if (depthRange.IsMatching(dungeonLevelFrom, dungeonLevelTo))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Among ranges matching the level span, keeps the last one whose Start is at or below
    /// roomOpeningNumber and stops at the first matching range that starts above it, so ranges must
    /// be listed in ascending Start. Example: Starts 0, 5 and 10 with opening number 7 select the
    /// range starting at 5. No match logs an error and returns -1.
    /// </summary>
    public virtual float GetValue(int roomOpeningNumber = 0, float roomSurface = 0, float currentTotalValue = 0,
                                    int dungeonLevelFrom = 0, int dungeonLevelTo = 0)
    {
        T lastMatchingRange = null;
        foreach(T depthRange in DepthRanges)
        {
            if (!depthRange.IsMatching(dungeonLevelFrom, dungeonLevelTo))
            {
                continue;
            }
            if (roomOpeningNumber < depthRange.Start)
            {
                break;
            }
            lastMatchingRange = depthRange;
        }
        if (lastMatchingRange == null)
        {
            Diagnostics.LogError("No matching range found");
            return -1;
        }
        return lastMatchingRange.GetValue(roomOpeningNumber, roomSurface, currentTotalValue);
    }
}
