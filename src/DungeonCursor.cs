/*
 * Cursor used in the dungeon, limited by a layer mask covering the hero, camera-drag support,
 * major and minor module, door and artifact layers. It also sets TraverseAll on every instance.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;
using Cyrotor.Unity.View;

public class DungeonCursor : Cyrotor.Unity.View.Cursor
{
	public DungeonCursor()
	{
		base.LayerMask = GenericUtilities.GetLayerMask(new string[]
		{
			"Hero", 
			"CamDragSupport", 
			"MajorModule", 
			"MinorModule", 
			"Door", 
			"Artifact"
		});
		base.TraverseAll = true;
	}
}
