/*
 * Serializable hidden hero entry that carries a weight for random selection.
 */
using System;

[Serializable]
public struct HiddenHeroConfig
{
	public string HeroName;

	public float RandomSelectionWeight;
}
