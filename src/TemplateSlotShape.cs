/*
 * Slot shape that also exposes a serialized renderer through SizeRnd.
 */
using UnityEngine;

public class TemplateSlotShape : TemplateCommonShape 
{
    [SerializeField]
    private Renderer sizeRnd;
    public Renderer SizeRnd { get { return sizeRnd; } }
}
