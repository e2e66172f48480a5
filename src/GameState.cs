/*
 * Game-specific finite state type that adds no members of its own.
 */
using Cyrotor.Unity.Framework;

public class GameState : FiniteState
{
}
