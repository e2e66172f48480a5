/*
 * Serializable pairing of a hero name with the community event it is tied to.
 */
using System;

[Serializable]
public struct CommunityEventHeroConfig
{
	public string HeroName;

	public CommunityEvent CommunityEvent;
}
