/*
 * Holds the layout transform and screen-position sync for one module slot highlight.
 */
using UnityEngine;

public class ModuleSlotHighlightItem : MonoBehaviour
{
    public AgeTransform AgeTransform;

    public GameToScreenPositionSync GameToScreenPositionSync;
}
