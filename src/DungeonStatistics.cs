/*
 * Keeps named float counters for a dungeon run in a dictionary, where any missing name reads as
 * zero. Reset seeds a zeroed entry for each GUI element whose name carries the DungeonStatistics_
 * prefix. SetStat and IncrementStat create entries on first use. ImportStatistics replaces the
 * whole set from parallel arrays, and the class enumerates and prints the pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class DungeonStatistics : IEnumerable, IEnumerable<KeyValuePair<StaticString, float>>
{
	public static readonly StaticString Stat_LevelTime = "LevelTime";

	public static readonly StaticString Stat_GameTime = "GameTime";

	public static readonly StaticString Stat_OpenedDoors = "OpenedDoors";

	public static readonly StaticString Stat_GatheredFIS = "GatheredFIS";

	public static readonly StaticString Stat_KilledMobs = "KilledMobs";

	public static readonly StaticString Stat_LootedDust = "LootedDust";

	public static readonly StaticString Stat_LostHeroes = "LostHeroes";

	public static readonly StaticString Stat_LostHeroesCurrentFloor = "LostHeroesLostHeroesCurrentFloor";

	public static readonly StaticString Stat_ActionOpenedDoors = "ActionOpenedDoors";

	public DungeonStatistics()
	{
		this.Statistics = new Dictionary<StaticString, float>();
		// Reset clears first, so a new instance starts with only the zeroed entries derived from
		// the GUI database.
		this.Reset();
	}

	public Dictionary<StaticString, float> Statistics { get; private set; }

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	public int Count
	{
		get
		{
			return this.Statistics.Count;
		}
	}

	public void Reset()
	{
		this.Statistics.Clear();
		IDatabase<GuiElement> guiDatabase = Databases.GetDatabase<GuiElement>(false);
		foreach (GuiElement element in guiDatabase.GetValues())
		{
			if (element != null)
			{
				if (element.Name.ToString().StartsWith("DungeonStatistics_"))
				{
					this.SetStat(element.Name, 0f);
					Diagnostics.Log("[DungeonStatistics] Reset '{0}' to default its default value.", new object[]
					{
						element.Name
					});
				}
			}
		}
	}

	public void ImportStatistics(StaticString[] keys, float[] values)
	{
		// Replaces every entry. Values must be at least as long as keys, and a repeated key makes
		// Dictionary.Add throw partway through, leaving the earlier pairs loaded.
		this.Statistics.Clear();
		for (int i = 0; i < keys.Length; i++)
		{
			this.Statistics.Add(keys[i], values[i]);
		}
	}

	public void SetStat(StaticString statName, float value = 0f)
	{
		if (this.Statistics.ContainsKey(statName))
		{
			this.Statistics[statName] = value;
		}
		else
		{
			this.Statistics.Add(statName, value);
		}
	}

	/// <summary>
	/// An absent name starts at the increment itself, as if from zero: two default calls on a new
	/// name give 1, then 2.
	/// </summary>
	public void IncrementStat(StaticString statName, float value = 1f)
	{
		if (this.Statistics.ContainsKey(statName))
		{
			this.Statistics[statName] += value;
		}
		else
		{
			this.Statistics.Add(statName, value);
		}
	}

	/// <summary>
	/// Unknown names read as 0, so callers need not check that an entry exists first.
	/// </summary>
	public float GetStat(StaticString statName)
	{
		if (this.Statistics.ContainsKey(statName))
		{
			return this.Statistics[statName];
		}
		return 0f;
	}

	public IEnumerator<KeyValuePair<StaticString, float>> GetEnumerator()
	{
		return this.Statistics.GetEnumerator();
	}

	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		foreach (KeyValuePair<StaticString, float> item in this.Statistics)
		{
			// Each pair becomes one name=value line.
			sb.AppendFormat("{0}={1}\n", item.Key, item.Value);
		}
		return sb.ToString();
	}
}
