/*
 * Serializable per-category settings: a specific prefab, a size material, default template tags
 * and mandatory slot tags.
 */
using System;
using Cyrotor;
using UnityEngine;

[Serializable]
public struct TemplateCategoryData
{
	public TemplateCategory Category;

	public GameObject SpecificPfb;

	public Material SizeMaterial;

	public TemplateTag[] TemplateDefaultTags;

	public TemplateTag[] SlotDefaultMandatoryTags;

}
