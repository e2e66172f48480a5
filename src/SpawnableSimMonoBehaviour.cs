/*
 * Picks a random element name of type T, weighted by SpawnProb, and skips elements that have
 * reached MaxCount. The first call for a given T builds a cumulative weight table, a total weight
 * and zeroed spawn counters from the database. These are kept in static dictionaries keyed by T,
 * which later calls reuse; nothing here clears them.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class SpawnableSimMonoBehaviour<T> : SimMonoBehaviour where T : SpawnableElement {
	protected SpawnableSimMonoBehaviour() { }

	private static Dictionary<Type, Dictionary<float, StaticString>> elementSpawnProbsByType = new Dictionary<Type, Dictionary<float, StaticString>>();
	private static Dictionary<Type, float> totalSpawnProbByType = new Dictionary<Type, float>();
	private static Dictionary<Type, Dictionary<StaticString, int>> spawnCountByType = new Dictionary<Type, Dictionary<StaticString, int>>();

	public static StaticString PickRandomElementName() {
		Type key = typeof(T);
		IDatabase<T> database = Databases.GetDatabase<T>(false);
		if (!elementSpawnProbsByType.ContainsKey(key) || elementSpawnProbsByType[key] == null) {
			elementSpawnProbsByType[key] = new Dictionary<float, StaticString>();
			totalSpawnProbByType[key] = 0f;
			spawnCountByType[key] = new Dictionary<StaticString, int>();
			foreach (T buffElement in database.GetValues()) {
				totalSpawnProbByType[key] += buffElement.SpawnProb;
				// Keys are running totals: SpawnProb values of 2 then 3 give keys 2 and 5 and a
				// total of 5, so a roll of 3.1 picks the second element. A repeated total, as from
				// a SpawnProb of 0, makes Add throw.
				elementSpawnProbsByType[key].Add(totalSpawnProbByType[key], buffElement.Name);
				spawnCountByType[key].Add(buffElement.Name, 0);
			}
		}
		float roll = RandomGenerator.RangeFloat(0, totalSpawnProbByType[key]);

		StaticString chosen = null;		
		foreach (var kvp in elementSpawnProbsByType[key]) {
			StaticString elementName = kvp.Value;
			T elementData = database.GetValue(elementName);
			int maxCount = elementData.MaxCount;
			// A negative MaxCount means no cap. A roll that lands in a capped element's band
			// passes to the next qualifying entry, and null is returned if none remains.
			if (maxCount >= 0 && spawnCountByType[key][elementName] >= maxCount) { continue; }
			if (roll <= kvp.Key) {
				chosen = elementName;
				break;
			}
		}
		if (chosen != null) { spawnCountByType[key][chosen]++; }
		return chosen;
	}
}
