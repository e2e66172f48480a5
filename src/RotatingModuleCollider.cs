/*
 * Forwards left-click-up and right-click-down messages from this child collider to the MinorModule
 * on its parent, which is looked up once in Awake.
 */
using UnityEngine;


[RequireComponent(typeof(Collider))]
public class RotatingModuleCollider : MonoBehaviour
{
	private void Awake()
	{
		this.module = this.transform.parent.GetComponent<MinorModule>();
	}

	public void OnLeftClickUp(ClickUpInfo clickInfo)
	{
		module.OnLeftClickUp(clickInfo);
	}

	public void OnRightClickDown(ClickDownInfo clickInfo)
	{
		module.OnRightClickDown(clickInfo);
	}
	
	private MinorModule module;
}
