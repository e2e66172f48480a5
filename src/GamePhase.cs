/*
 * Game phases; Idle, Obscurity and Spire all alias Strategy at 0, so only Action is distinct.
 */
using System;

public enum GamePhase
{
	Strategy,
	Idle = Strategy,
	Obscurity = Strategy,
	Spire = Strategy,
	Action
}
