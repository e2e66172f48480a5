/*
 * Lists nine named strategies an AI can use to pick targets.
 */
using System;

public enum AIHeuristic
{
	Closest,
	ClosestUnpoisoned,
	MostPopularMob,
	MostPowerfulMob,
	MostPopulatedRoom,
	Random,
	ClosestFreeTarget,
	ClosestLowestMaxHealth,
	ClosestFollowable
}
