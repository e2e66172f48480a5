/*
 * Base selectable for UI controls navigated by gamepad. It caches a screen point taken from an
 * AgeTransform's global rect and gives that point to the AgeManager as a forced cursor while
 * selected. On confirm it replays mouse enter, down and up on its AgeControl, so the control
 * reacts as it would to a click. Update can watch visibility to unregister and re-register itself
 * and to switch the selection category. While the selectable is selected in its own category,
 * Update keeps the forced cursor following the control. An optional marker is shown only while the
 * selectable is both selected and displayed.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using UnityEngine;

public class AGESelectable : Selectable
{
	[SerializeField]
	private SelectionCategory nextCategory;

	[SerializeField]
	private bool monitorVisibilityChanges;

	[SerializeField]
	private bool monitorPositionChanges = true;

	/// <summary>
	/// Transform whose rect gives the position; Awake falls back to this object's own AgeTransform.
	/// </summary>
	[SerializeField]
	private AgeTransform positionAgeTfm;

	[SerializeField]
	private bool centerXPosition;

	[SerializeField]
	private Vector2 twoDPositionOffset;

	/// <summary>
	/// Added to the cached position for the forced cursor and for the simulated click, separately
	/// from the offset used for navigation.
	/// </summary>
	[SerializeField]
	private Vector2 cursorPositionOffset;

	[SerializeField]
	private AGESelectionMarker marker;

	[SerializeField]
	private bool visibilitySetsCategory;

	[SerializeField]
	private bool returnToPreviousCategoryOnInvisible;

	[SerializeField]
	private bool closePanelOnUndisplay;

	private AgeControl ageControl;

	private AgeAudio ageAudio;

	private AgeManager ageManager;

	private Vector2 position;

	/// <summary>
	/// Set only when Update unregisters this selectable because it became invisible, so a
	/// selectable unregistered any other way is not re-registered on reappearing.
	/// </summary>
	private bool registerOnVisible;

	private bool previouslyVisible;

	/// <summary>
	/// Category that was current when this selectable became visible; it is restored on hiding if
	/// returnToPreviousCategoryOnInvisible is set.
	/// </summary>
	private SelectionCategoryData previousCategory;

	public event Action<AGESelectable> OnSelectEvent;

	public event Action<AGESelectable> OnUnselectEvent;

	public SelectionCategory NextCategory
	{
		get
		{
			return this.nextCategory;
		}
	}

	public AgeTransform AgeTfm { get; protected set; }

	protected virtual void Awake()
	{
		this.AgeTfm = base.GetComponent<AgeTransform>();
		this.ageControl = base.GetComponent<AgeControl>();
		this.ageAudio = base.GetComponent<AgeAudio>();
		if (this.positionAgeTfm == null)
		{
			this.positionAgeTfm = this.AgeTfm;
		}
	}

	protected override IEnumerator Start()
	{
		yield return base.StartCoroutine(base.Start());
		IInputService inputManager = Services.GetService<IInputService>();
		// Under any other scheme the AgeManager is never fetched and the position is not computed,
		// so ForcedCursorPosition only updates the position.
		if (inputManager.CurrentControlScheme != ControlScheme.Gamepad)
		{
			if (this.marker != null)
			{
				this.marker.SetDisplay(false);
			}
			yield break;
		}
		this.ageManager = SingletonManager.Get<AgeManager>(true);
		this.ComputePosition();
		yield break;
	}

	private void ComputePosition()
	{
		Rect globalRect = default(Rect);
		this.positionAgeTfm.ComputeGlobalPosition(ref globalRect);
		// The point is the rect's left edge, or its horizontal centre when centerXPosition is set,
		// at its vertical middle. For example, a rect at x 100, y 40 with width 60 and height 20
		// gives (100, 50), or (130, 50) when centred.
		this.position = new Vector2(globalRect.xMin + ((!this.centerXPosition) ? 0f : (globalRect.width / 2f)), globalRect.yMin + globalRect.height / 2f);
	}

	public override void SetDisplay(bool display)
	{
		// Read before the base call so the panel closes only on a real change from displayed to
		// hidden.
		bool isDisplayed = base.IsDisplayed;
		base.SetDisplay(display);
		if (this.marker != null)
		{
			if (!display)
			{
				this.marker.SetDisplay(false);
			}
			else if (display && base.IsSelected)
			{
				this.marker.SetDisplay(true);
			}
		}
		if (this.closePanelOnUndisplay && isDisplayed && !display)
		{
			AutoCloseGuiPanel autoCloseGuiPanel = base.GetComponentInParent<AutoCloseGuiPanel>();
			if (autoCloseGuiPanel != null)
			{
				AutoCloseGuiPanel panel = autoCloseGuiPanel as AutoCloseGuiPanel;
				if (panel != null)
				{
					panel.ClosePanel();
				}
				else
				{
					autoCloseGuiPanel.Hide(false);
				}
			}
			else
			{
				Diagnostics.LogError("[Selectable] {0} > Unable to find parent panel!", new object[]
				{
					base.name
				});
			}
		}
	}

	public override void OnSelect(bool silent = false)
	{
		if (this.OnSelectEvent != null)
		{
			// Listeners run before the base selection logic.
			this.OnSelectEvent(this);
		}
		base.OnSelect(silent);
		if (this.categoryConfig.ForceAgeCursorPosition)
		{
			this.ForcedCursorPosition();
		}
		if (this.marker != null)
		{
			this.marker.SetDisplay(true);
		}
	}

	public override void OnUnselect()
	{
		if (this.OnUnselectEvent != null)
		{
			this.OnUnselectEvent(this);
		}
		base.OnUnselect();
		// Clears the flag that OnSelect set through ForcedCursorPosition, so the real cursor takes
		// over again.
		if (this.categoryConfig.ForceAgeCursorPosition)
		{
			this.ageManager.ForceCursorPosition = false;
		}
		if (this.marker != null)
		{
			this.marker.SetDisplay(false);
		}
	}

	public void ForcedCursorPosition()
	{
		if (this.monitorPositionChanges)
		{
			this.ComputePosition();
		}
		if (this.ageManager != null)
		{
			this.ageManager.ForceCursorPosition = true;
			this.ageManager.ForcedCursorPosition = this.GetCursorPosition();
		}
	}

	public override void Confirm(Control confirmedControl)
	{
		base.Confirm(confirmedControl);
		if (this.nextCategory != SelectionCategory.None)
		{
			// The category switch happens before the simulated click below.
			base.GetManager().SetCategory(this.nextCategory, -1, false);
		}
		if (this.ageControl != null && this.ageControl.AgeTransform.Enable)
		{
			if (this.monitorPositionChanges)
			{
				this.ComputePosition();
			}
			AgeMouseEventData mouseEventData = default(AgeMouseEventData);
			mouseEventData.Cursor = this.GetCursorPosition();
			// Enter, down and up are sent in this order at the offset cursor point, and audio
			// receives the same up event.
			this.ageControl.MouseEnter(this.GetCursorPosition());
			this.ageControl.MouseDown(mouseEventData);
			this.ageControl.MouseUp(mouseEventData);
			if (this.ageAudio != null)
			{
				this.ageAudio.MouseUp(mouseEventData);
			}
		}
	}

	public override Vector2 Get2DPosition()
	{
		if (this.monitorPositionChanges)
		{
			this.ComputePosition();
		}
		Vector2 offsetPosition = this.position + this.twoDPositionOffset;
		// The y value is negated. For example, position (100, 50) with offset (0, 10) returns
		// (100, -60).
		return new Vector2(offsetPosition.x, -offsetPosition.y);
	}

	private Vector2 GetCursorPosition()
	{
		return this.position + this.cursorPositionOffset;
	}

	private void Update()
	{
		if (this.monitorVisibilityChanges)
		{
			// Counts as visible only when globally visible and enabled.
			bool isVisible = this.AgeTfm.IsGloballyVisible() && this.AgeTfm.Enable;
			if (this.visibilitySetsCategory)
			{
				if (!this.previouslyVisible && isVisible)
				{
					if (this.debug)
					{
						Diagnostics.Log("[Selectable] {0} > AGESelectable: became visible", new object[]
						{
							base.name
						});
					}
					// Stores the current category before the switch, so hiding can restore it.
					this.previousCategory = base.GetManager().CurrentCategory;
					base.GetManager().SetCategory(this.category, this.subCategoryID, false);
				}
				else if (this.previouslyVisible && !isVisible)
				{
					if (this.debug)
					{
						Diagnostics.Log("[Selectable] {0} > AGESelectable: became invisible", new object[]
						{
							base.name
						});
					}
					// Acts only if the manager is still on this selectable's category and
					// sub-category, so a category that was set elsewhere in the meantime is left
					// alone.
					if (base.GetManager().CurrentCategory.Category == this.category && base.GetManager().CurrentCategory.SubCategoryID == this.subCategoryID)
					{
						if (this.returnToPreviousCategoryOnInvisible)
						{
							base.GetManager().SetCategory(this.previousCategory, true);
						}
						else
						{
							base.GetManager().SetCategory(SelectionCategory.RoomForMove, -1, false);
						}
					}
				}
			}
			// Unregistering while hidden takes this selectable out of navigation;
			// registerOnVisible records that it must come back.
			if (base.IsRegistered && !isVisible)
			{
				this.Unregister();
				this.registerOnVisible = true;
			}
			else if (!base.IsRegistered && this.registerOnVisible && isVisible)
			{
				this.Register();
				this.registerOnVisible = false;
			}
			// Stored last, so each visibility change triggers its handling once.
			this.previouslyVisible = isVisible;
		}
		// Re-forces the cursor every frame, so it follows a control that moves while selected.
		if (this.monitorPositionChanges && base.IsSelected && base.GetManager().CurrentCategory.Category == this.category && base.GetManager().CurrentCategory.SubCategoryID == this.subCategoryID)
		{
			this.ForcedCursorPosition();
		}
	}
}
