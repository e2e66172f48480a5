/*
 * Identifies an item by its description name and its rarity description name.
 */
using Cyrotor;

public struct ItemPersistentData
{
    public StaticString ItemDescName;
    public StaticString RarityDescName;
}
