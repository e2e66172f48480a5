using System;

public enum GamePhase
{
	Strategy,
	Action
}
