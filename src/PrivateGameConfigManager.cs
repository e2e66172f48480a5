/*
 * Exposes inspector-set arrays of community events, hidden heroes, community-event heroes and ship
 * unlocks. The two query methods compare the current UTC time with each event's start and end
 * strings, parsed with that event's DateFormat. An event is active when now is at or after the
 * start and before the end.
 */
using System;
using System.Globalization;
using UnityEngine;
using Cyrotor.Unity.Framework;


/// <summary>
/// StartDateStr and EndDateStr must match DateFormat exactly, or the query methods throw
/// FormatException.
/// </summary>
[Serializable]
public class CommunityEventConfig
{
	public CommunityEvent Event;
	public string StartDateStr;
	public string EndDateStr;
	public string DateFormat;
	public string disclaimerAckRegistryKey;
	public string disclaimerTitle;
	public string disclaimerMessage;
	public string disclaimerMoreInfoURL;
}

/// <summary>
/// This class must not go in objects that can be loaded at game start, as it is compiled only with the
/// dedicated server and is required on the server side. Same applies for its members, like EventConfig.
/// </summary>
public class PrivateGameConfigManager : MonoBehaviour
{
	[SerializeField]
	CommunityEventConfig[] communityEvents;

	public CommunityEventConfig[] CommunityEvents { get { return communityEvents; } }

	[SerializeField]
	HiddenHeroConfig[] hiddenHeroes;

	public HiddenHeroConfig[] HiddenHeroes { get { return hiddenHeroes; } }

    [SerializeField]
    CommunityEventHeroConfig[] communityEventHeroes;

    public CommunityEventHeroConfig[] CommunityEventHeroes { get { return communityEventHeroes; } }

	[SerializeField]
	ShipUnlockData[] shipUnlocks;

	public ShipUnlockData[] ShipUnlocks { get { return shipUnlocks; } }

	public bool IsCommunityEventActive(CommunityEvent commEvt)
	{
		// ParseExact returns unspecified-kind values, and DateTime comparison ignores kind, so the
		// stored strings are effectively read as UTC.
		DateTime now = DateTime.UtcNow;

		// Every entry before a match is parsed, even entries of other event types, because parsing
		// happens before the Event comparison.
		for (int eventIdx = 0; eventIdx < communityEvents.Length; eventIdx++)
		{
			CommunityEventConfig currEvt = communityEvents[eventIdx];
			DateTime startDate = DateTime.ParseExact(currEvt.StartDateStr, communityEvents[eventIdx].DateFormat, CultureInfo.InvariantCulture);
			DateTime endDate = DateTime.ParseExact(currEvt.EndDateStr, communityEvents[eventIdx].DateFormat, CultureInfo.InvariantCulture);

			if (currEvt.Event == commEvt && now >= startDate && now < endDate)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns the first entry in array order whose window contains now, whatever its event type.
	/// With overlapping windows, the earlier entry wins, and null means none is active.
	/// </summary>
	public CommunityEventConfig GetActiveCommunityEventConfig()
	{
		DateTime now = DateTime.UtcNow;
		
		for (int eventIdx = 0; eventIdx < communityEvents.Length; eventIdx++)
		{
			CommunityEventConfig currEvt = communityEvents[eventIdx];
			DateTime startDate = DateTime.ParseExact(currEvt.StartDateStr, communityEvents[eventIdx].DateFormat, CultureInfo.InvariantCulture);
			DateTime endDate = DateTime.ParseExact(currEvt.EndDateStr, communityEvents[eventIdx].DateFormat, CultureInfo.InvariantCulture);
			
			if (now >= startDate && now < endDate)
			{
				return currEvt;
			}
		}
		
		return null;
	}
}
