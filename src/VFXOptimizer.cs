/*
 * Limits how many on-screen effects are drawn. Each effect registers with the shared
 * VFXOptimizerManager, which calls CheckVisibility periodically. When an effect comes on screen
 * while the manager's count of visible, shown effects has reached MaxVisibleVFXCount, the effect
 * and its children are moved to the "MobRepulsiveCollider" layer, unless isMandatory is set.
 * SetFlags keeps that shared count in step with each effect's isVisible and isHidden flags, and
 * OnDestroy takes back this effect's share.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class VFXOptimizer : MonoBehaviour
{
	private const string HIDDEN_LAYER_NAME = "MobRepulsiveCollider";

	[SerializeField]
	private bool isMandatory;

	private GameObject go;

	private bool isVisible;

	private bool isHidden;

	private Transform tfm;

	private Camera gameCamera;

	private VFXOptimizerManager manager;

	private int hiddenLayer;

	/// <summary>
	/// Stays -1 until Awake stores the object's layer; Show refuses to restore a layer while it is
	/// still -1.
	/// </summary>
	private int originalLayer = -1;

	public VFXOptimizer()
	{
	}

	private void Awake()
	{
		this.go = base.gameObject;
		this.tfm = base.transform;
		this.originalLayer = this.go.layer;

		this.manager = SingletonManager.Get<VFXOptimizerManager>(true);
		this.hiddenLayer = LayerMask.NameToLayer(VFXOptimizer.HIDDEN_LAYER_NAME);
		IGameCameraService cameraService = Services.GetService<IGameCameraService>();
		this.gameCamera = cameraService.GameCamera;
		this.manager.RegisterVFX(this);
	}

	/// <summary>
	/// An effect counts as visible when it is active in the hierarchy and its pivot position falls
	/// within the camera's pixel rectangle. Handlers run only on changes, so an effect that stays
	/// on screen is not re-evaluated; a hidden one stays hidden until it leaves the screen and
	/// comes back.
	/// </summary>
	public void CheckVisibility()
	{
		bool visible = this.go.activeInHierarchy;
		if (visible)
		{
			Vector3 screenPosition = this.gameCamera.WorldToScreenPoint(this.tfm.position);
			visible = (screenPosition.x >= 0f && screenPosition.x <= (float)this.gameCamera.pixelWidth && screenPosition.y >= 0f && screenPosition.y <= (float)this.gameCamera.pixelHeight);
		}
		if (!this.isVisible && visible)
		{
			this.OnVisible();
		}
		else if (this.isVisible && !visible)
		{
			this.OnInvisible();
		}
	}

	/// <summary>
	/// The count is read after SetIsVisible(true), so it already includes this effect if it was
	/// shown. A hidden effect comes back when the count is below the maximum, and a mandatory
	/// effect is never hidden here.
	/// </summary>
	private void OnVisible()
	{
		this.SetIsVisible(true);
		int visibleShownVFXCount = this.manager.VisibleShownVFXCount;
		int maxVisibleVFXCount = this.manager.MaxVisibleVFXCount;
		if (!this.isHidden && visibleShownVFXCount >= maxVisibleVFXCount && !this.isMandatory)
		{
			this.Hide();
		}
		else if (this.isHidden && visibleShownVFXCount < maxVisibleVFXCount)
		{
			this.Show();
		}
	}

	private void OnInvisible()
	{
		this.SetIsVisible(false);
	}

	/// <summary>
	/// The saved layer is restored on the object and all of its children.
	/// </summary>
	private void Show()
	{
		if (!this.isHidden)
		{
			Diagnostics.LogWarning("{0} > VFXOptimizer.Show: not hidden!", new object[]
			{
				this.transform.GetScenePath()
			});
			return;
		}
		
		if (this.originalLayer < 0)
		{
			Diagnostics.LogError("{0} > VFXOptimizer.Show: original layer never saved!", new object[]
			{
				this.transform.GetScenePath()
			});
			return;
		}
		
		this.go.SetLayerRecursively(this.originalLayer);
		this.SetIsHidden(false);
	}

	private void Hide()
	{
		if (this.isHidden)
		{
			Diagnostics.LogWarning("{0} > VFXOptimizer.Hide: already hidden!", new object[]
			{
				this.transform.GetScenePath()
			});
			return;
		}
		this.go.SetLayerRecursively(this.hiddenLayer);
		this.SetIsHidden(true);
	}

	private void SetIsVisible(bool isVisible)
	{
		this.SetFlags(isVisible, this.isHidden);
	}

	private void SetIsHidden(bool isHidden)
	{
		this.SetFlags(this.isVisible, isHidden);
	}

	/// <summary>
	/// The shared count changes only when "visible and not hidden" flips. Going from visible and
	/// hidden to visible and shown adds one, while setting the same flags again changes nothing.
	/// </summary>
	private void SetFlags(bool isVisible, bool isHidden)
	{
		bool wasVisibleShown = this.isVisible && !this.isHidden;
		this.isVisible = isVisible;
		this.isHidden = isHidden;
		bool isVisibleShown = this.isVisible && !this.isHidden;
		if (isVisibleShown && !wasVisibleShown)
		{
			this.manager.VisibleShownVFXCount++;
		}
		else if (!isVisibleShown && wasVisibleShown)
		{
			this.manager.VisibleShownVFXCount--;
		}
	}

	/// <summary>
	/// This effect's share of the shared count is removed before it is unregistered, so the
	/// manager's count does not keep counting a destroyed effect.
	/// </summary>
	private void OnDestroy()
	{
		if (this.isVisible && !this.isHidden)
		{
			this.manager.VisibleShownVFXCount--;
		}
		this.manager.UnregisterVFX(this);
	}
}
