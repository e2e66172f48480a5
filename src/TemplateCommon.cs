/*
 * Base class for templates and slots that stores a template type name and tags and keeps a visual
 * shape child in step with that type's data from TemplateManager. UpdateDisplay derives the object
 * name, finds or instantiates the shape, then sizes it and lays out its hot spots. ChangeType only
 * stores the new type, so UpdateDisplay must run afterwards for the display to follow.
 */
using System;
using UnityEngine;

public class TemplateCommon : MonoBehaviour
{    
    [SerializeField]
    protected string type;
    public string Type { get { return type; } set { type = value; } }

    [SerializeField]
    protected TemplateTag[] tags;
    public TemplateTag[] Tags { get { return tags; } set { tags = value; } }

    [SerializeField]
    protected GameObject shapePfb;
    protected TemplateCommonShape shape;

    public virtual void UpdateDisplay()
    {
        // set gameObject Name
        string name = GetType().ToString() + "_" + type.ToString();
        // The object is renamed only when its name lacks the prefix, so a name such as
        // "Template_Door (2)" survives repeated refreshes.
        if (!this.name.StartsWith(name))
        {
            this.name = name;
        }

        // make sure we have a shape
        if (shape == null)
        {
            shape = GetComponentInChildren<TemplateCommonShape>();
        }
        if (shape == null)
        {            
            GameObject go = GameObject.Instantiate(shapePfb, transform.position, transform.rotation) as GameObject;
            go.name = this.name + "_shape";
            shape = go.GetComponent<TemplateCommonShape>();
            go.transform.parent = transform;
        }

        // update shape
        shape.TxtMesh.text = type.ToString();

        // update HS
        TemplateTypeData templateTypeData = SingletonManager.Get<TemplateManager>().GetTemplateTypeData(type);

        // update size if need be
        if (shape.transform.localScale != templateTypeData.Size)
        {
            shape.transform.localScale = templateTypeData.Size;
        }

        for (int i = 0; i < shape.HotSpotTfms.Length; ++i)
        {
            // Hot spot i is shown only when the type data has at least i + 1 entries, and any
            // extra hot spot transforms on the shape are hidden.
            if (templateTypeData.HotSpots.Length >= i + 1)
            {
                shape.HotSpotTfms[i].gameObject.SetActive(true);
                // Dividing by the shape's scale cancels it for these children. With size (2, 1, 4)
                // and RelPosition (1, 0, 2), the local position (0.5, 0, 0.5) ends at (1, 0, 2)
                // from the shape's pivot once the scale applies. The inverse localScale likewise
                // keeps the markers unscaled.
                shape.HotSpotTfms[i].localPosition = new Vector3(templateTypeData.HotSpots[i].RelPosition.x / shape.transform.localScale.x,
                    templateTypeData.HotSpots[i].RelPosition.y / shape.transform.localScale.y,
                    templateTypeData.HotSpots[i].RelPosition.z / shape.transform.localScale.z);
                shape.HotSpotTfms[i].localScale = new Vector3(1f / shape.transform.localScale.x, 1f / shape.transform.localScale.y, 1f / shape.transform.localScale.z);
            }            
            else
            {
                shape.HotSpotTfms[i].gameObject.SetActive(false);
            }
        }
    }

    public virtual void ChangeType(string type)
    {
        this.type = type;
    }
}
