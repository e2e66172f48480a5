/*
 * Saved player: ID, food, industry and science stocks, and whether still connected.
 */
using UnityEngine;
using Cyrotor.Unity.Game;

public struct PlayerSaveData
{
    public ulong ID;
    public float FoodStock;
    public float IndustryStock;
    public float ScienceStock;
    public bool IsStillConnected;
}
