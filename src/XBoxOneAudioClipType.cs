/*
 * Situations that select a clip group; None is 0, the default value.
 */
using UnityEngine;

public enum XBoxOneAudioClipType
{
	None,
	MainMenuTheme,
	InGame,
	CrystalPhase,
	Defeat,
	LevelVictory,
	GameVictory
}
