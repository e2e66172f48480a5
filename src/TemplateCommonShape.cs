/*
 * Exposes a shape's label text mesh and its hot spot transforms, which are set in the editor.
 */
using UnityEngine;

public class TemplateCommonShape : MonoBehaviour
{
    [SerializeField]
    protected TextMesh txtMesh;
    public TextMesh TxtMesh { get { return txtMesh; } }

    [SerializeField]
    protected Transform[] hotSpotTfms;
    public Transform[] HotSpotTfms { get { return hotSpotTfms; } }
}
