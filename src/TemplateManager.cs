/*
 * Holds the editor-configured template categories, template types and wall prop prefabs. It
 * answers lookups by type name or by category with a linear scan. TemplateCommon and TemplateSlot
 * reach it through SingletonManager to get a type's size and hot spots or a category's default
 * tags.
 */
using UnityEngine;
using System.Collections.Generic;
using Cyrotor;

public class TemplateManager : MonoBehaviour
{
    [SerializeField]
    private TemplateCategoryData[] templateCategories;

    [SerializeField]
    private TemplateTypeData[] templateTypes;

    [SerializeField]
    private GameObject[] wallProps;
    private List<WallPropData> wallPropsData;
    public List<WallPropData> WallPropsData
    {
        get
        {
            // The list is built once on first read and cached. Each length is the second token of
            // the prefab name split on '_' or ' ', so "WallProp_3" gives 3. A name with no
            // separator, or with a non-numeric token there, makes this throw.
            if (wallPropsData == null)
            {
                wallPropsData = new List<WallPropData>();
                char[] delimiters = new char[] { '_', ' ' };
                for (int i = 0; i < wallProps.Length; ++i)
                {
                    int length = int.Parse(wallProps[i].name.Split(delimiters)[1]);
                    wallPropsData.Add(new WallPropData() { Length = length, Prefab = wallProps[i] });
                }
            }
            return wallPropsData;
        }
    }
	
    public string[] GetTemplateTypeNames()
    {
		string[] typeNames = new string[templateTypes.Length];
        for (int i = 0; i < templateTypes.Length; ++i)
        {
			typeNames[i] = templateTypes[i].Name;
        }
        return typeNames;
    }

    public TemplateTypeData GetTemplateTypeData(string type)
    {
        for (int i = 0; i < templateTypes.Length; ++i)
        {
            if (templateTypes[i].Name == type)
            {
                return templateTypes[i];
            }
        }
        // A missing name logs an error and returns a default-constructed TemplateTypeData instead
        // of null, so callers carry on with that value.
        Diagnostics.LogError("Unable to find template type data for \"" + type + "\" type");
        return new TemplateTypeData();
    }

    public TemplateCategoryData GetTemplateCategoryData(TemplateCategory category)
    {
        for (int i = 0; i < templateCategories.Length; ++i)
        {
            if (templateCategories[i].Category == category)
            {
                return templateCategories[i];
            }
        }
        Diagnostics.LogError("Unable to find template category data for \"" + category + "\" category");
        return new TemplateCategoryData();
    }

    public TemplateCategoryData GetTemplateCategoryDataForType(string type)
    {
        return GetTemplateCategoryData(GetTemplateTypeData(type).Category);
    }
    

	[ContextMenu("SortTemplateTypes")]
    private void SortTemplateTypes()
    {
        // This is an editor context-menu action. Array.Sort is not stable, so entries with equal
        // names may swap places, which changes which one the first-match lookups return.
        System.Array.Sort(templateTypes, delegate(TemplateTypeData type1, TemplateTypeData type2)
        {
            return type1.Name.CompareTo(type2.Name);
        });
    }
}
