// Replacement for the framework's Age GUI library: AgeTransform, a GUI element's rectangle, visibility, modifiers and table of child items.
using System.Collections.Generic;
using UnityEngine;

public class AgeTransform : MonoBehaviour
{
	public float X;

	public float Y;

	public float Width;

	public float Height;

	public float Alpha = 1f;

	public bool Enable = true;

	public float PixelMarginLeft;

	public float PixelMarginRight;

	public float PixelMarginTop;

	public float PixelMarginBottom;

	public float PixelOffsetLeft;

	public float PixelOffsetTop;

	public float PixelOffsetBottom;

	public float PercentRight;

	public float VerticalMargin;

	public float VerticalSpacing;

	public float ChildHeight;

	public bool AutoResizeWidth;

	public bool AutoResizeHeight;

	public bool AttachTop;

	public bool NoOverroll;

	public bool OverrideClip;

	public bool DirtyPosition;

	[SerializeField]
	private bool visible = true;

	public delegate void RefreshTableItem<T>(AgeTransform tableItem, T reference, int index);

	public delegate void VisibilityChangedHandler();

	public event AgeTransform.VisibilityChangedHandler OnVisibilityChanged;

	public bool Visible
	{
		get
		{
			return this.visible;
		}
		set
		{
			if (this.visible != value)
			{
				this.visible = value;
				foreach (AgeTransform ageTransform in this.GetComponentsInChildren<AgeTransform>(true))
				{
					if (ageTransform.OnVisibilityChanged != null)
					{
						ageTransform.OnVisibilityChanged();
					}
				}
			}
		}
	}

	public AgeTooltip AgeTooltip
	{
		get
		{
			return AgeUtils.Require<AgeTooltip>(this);
		}
	}

	public bool ModifiersRunning
	{
		get
		{
			foreach (AgeModifier modifier in this.GetComponents<AgeModifier>())
			{
				if (modifier.IsStarted() && !modifier.IsComplete())
				{
					return true;
				}
			}
			return false;
		}
	}

	public void Init()
	{
		this.DirtyPosition = true;
	}

	public void UpdateHierarchy(Rect parentRect)
	{
		foreach (AgeTransform ageTransform in this.GetComponentsInChildren<AgeTransform>(true))
		{
			ageTransform.DirtyPosition = false;
		}
	}

	public AgeTransform GetParent()
	{
		return (this.transform.parent != null) ? this.transform.parent.GetComponent<AgeTransform>() : null;
	}

	public bool IsGloballyVisible()
	{
		AgeTransform parent = this.GetParent();
		return this.Visible && (parent == null || parent.IsGloballyVisible());
	}

	public void ComputeGlobalPosition(ref Rect current)
	{
		AgeTransform parent = this.GetParent();
		current = new Rect(0f, 0f, 0f, 0f);
		if (parent != null)
		{
			parent.ComputeGlobalPosition(ref current);
		}
		current = new Rect(current.x + this.X, current.y + this.Y, this.Width, this.Height);
	}

	public List<AgeTransform> GetChildren()
	{
		return this.GetChildren<AgeTransform>(false);
	}

	public List<T> GetChildren<T>(bool includeInvisible = false)
	{
		List<T> children = new List<T>();
		for (int index = 0; index < this.transform.childCount; index++)
		{
			AgeTransform child = this.transform.GetChild(index).GetComponent<AgeTransform>();
			if (child != null && (includeInvisible || child.Visible))
			{
				T component = child.GetComponent<T>();
				if (component != null)
				{
					children.Add(component);
				}
			}
		}
		return children;
	}

	public int ComputeVisibleChildren()
	{
		return this.GetChildren().Count;
	}

	public void ArrangeChildren()
	{
		float y = this.VerticalMargin;
		foreach (AgeTransform child in this.GetChildren())
		{
			child.Y = y;
			y += child.Height + this.VerticalSpacing;
		}
		if (this.AutoResizeHeight)
		{
			this.Height = Mathf.Max(y - this.VerticalSpacing, this.VerticalMargin) + this.VerticalMargin;
		}
	}

	public void DestroyAllChildren()
	{
		foreach (AgeTransform child in this.GetChildren<AgeTransform>(true))
		{
			child.transform.parent = null;
			Destroy(child.gameObject);
		}
	}

	public void ReserveChildren(int count, Transform prefab, string baseName = null)
	{
		for (int index = this.GetChildren<AgeTransform>(true).Count; index < count; index++)
		{
			this.CreateChild(prefab, baseName, index);
		}
	}

	public void RefreshChildrenArray<T>(T[] array, AgeTransform.RefreshTableItem<T> refreshDelegate, bool commitChildren = true, bool activeSelfAfterValidation = false)
	{
		this.RefreshChildrenIList<T>(array, refreshDelegate, commitChildren, activeSelfAfterValidation);
	}

	public void RefreshChildrenIList<T>(IList<T> list, AgeTransform.RefreshTableItem<T> refreshDelegate, bool forceRefresh = true, bool activeSelfAfterValidation = false)
	{
		int count = (list != null) ? list.Count : 0;
		List<AgeTransform> items = this.GetChildren<AgeTransform>(true);
		while (items.Count < count)
		{
			items.Add(this.CreateChild(null, null, items.Count));
		}
		for (int index = 0; index < items.Count; index++)
		{
			items[index].Visible = index < count;
			if (index < count)
			{
				refreshDelegate(items[index], list[index], index);
				if (activeSelfAfterValidation)
				{
					items[index].gameObject.SetActive(true);
				}
			}
		}
	}

	public void StartAllModifiers(bool inOrOut = true, bool excludeMouse = false)
	{
		foreach (AgeModifier modifier in this.GetComponents<AgeModifier>())
		{
			modifier.StartAnimation();
		}
	}

	public void ResetAllModifiers(bool inOrOut, bool excludeMouse)
	{
		foreach (AgeModifier modifier in this.GetComponents<AgeModifier>())
		{
			modifier.Reset();
		}
	}

	private AgeTransform CreateChild(Transform prefab, string baseName, int index)
	{
		string name = (baseName ?? ((prefab != null) ? prefab.name : "Item")) + index;
		GameObject item = (prefab != null) ? Instantiate(prefab).gameObject : new GameObject(name);
		item.name = name;
		item.transform.parent = this.transform;
		// A table's new item stands under the ones before it.
		AgeTransform child = AgeUtils.Require<AgeTransform>(item.transform);
		child.Y = this.VerticalMargin + index * (child.Height + this.VerticalSpacing);
		return child;
	}
}
