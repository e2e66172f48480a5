/*
 * Returns the sibling object named "Content" by searching the parent transform's children.
 */
using UnityEngine;

public class Template : TemplateCommon 
{	
	public GameObject GetContent()
	{
		return transform.parent.FindChild("Content").gameObject;
	}
}
