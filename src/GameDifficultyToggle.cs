/*
 * Serializable pairing of a game difficulty with its AgeControlToggle.
 */
using System;

[Serializable]
public struct GameDifficultyToggle
{
	public GameDifficulty Difficulty;

	public AgeControlToggle Toggle;
}
