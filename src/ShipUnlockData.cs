/*
 * Serializable link from a ship name to the list of achievements that unlock it.
 */
using System;
using System.Collections.Generic;

[Serializable]
public struct ShipUnlockData
{
    public string ShipName;
    public List<AchievementName> UnlockingAchievement;
}
