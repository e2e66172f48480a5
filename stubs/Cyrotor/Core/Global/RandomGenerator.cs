// Replacement for the framework's RandomGenerator: one seeded, repeatable generator (the seed is its state), started from an unpredictable seed, with a stack of saved seeds.
using System.Collections.Generic;
using Cyrotor;

public class RandomGenerator
{
	private static readonly Stack<int> savedSeeds = new Stack<int>();

	public static int Seed { get; private set; } = System.Random.Shared.Next();

	public static bool WarnOnSeedAlteration { get; set; }

	public static void SetSeed(int seed)
	{
		if (RandomGenerator.WarnOnSeedAlteration)
		{
			Diagnostics.LogWarning("[RandomGenerator] Seed altered: {0} -> {1}.", RandomGenerator.Seed, seed);
		}
		RandomGenerator.Seed = seed;
	}

	public static void SaveSeed()
	{
		RandomGenerator.savedSeeds.Push(RandomGenerator.Seed);
	}

	public static void RestoreSeed()
	{
		RandomGenerator.Seed = RandomGenerator.savedSeeds.Pop();
	}

	public static float Value()
	{
		RandomGenerator.Seed = unchecked(RandomGenerator.Seed * 1103515245 + 12345);
		return (float)((RandomGenerator.Seed >> 8) & 0xFFFFFF) / 16777216f;
	}

	public static float RangeFloat(float min, float max)
	{
		return min + (max - min) * RandomGenerator.Value();
	}

	public static int RangeInt(int min, int max)
	{
		if (max <= min)
		{
			return min;
		}
		return System.Math.Min(max - 1, min + (int)(RandomGenerator.Value() * (max - min)));
	}
}
