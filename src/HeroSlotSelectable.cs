/*
 * A selectable holding an assigned competitor slot reference, with no behavior of its own.
 */
using UnityEngine;

public class HeroSlotSelectable : AGESelectable
{
	[SerializeField]
	private CompetitorSlot competitorSlot;
}
