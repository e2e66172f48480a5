/*
 * Destruction hover target for a major module. Crystal modules stay active even outside module
 * destruction mode and show their own crystal hover texture.
 */
using UnityEngine;

public class MajorModuleDestructionCursorTarget : ModuleDestructionCursorTarget
{
	[SerializeField]
	protected Texture2D crystalHoverCursorTexture;

	private MajorModule majorModule;

	/// <summary>
	/// The module must be cached before base.Awake, because base.Awake calls GetHealthCpnt, which
	/// reads majorModule.
	/// </summary>
	protected override void Awake()
	{
		this.majorModule = base.GetComponent<MajorModule>();
		base.Awake();
	}

	protected override Health GetHealthCpnt()
	{
		return this.majorModule.HealthCpnt;
	}

	protected override bool IsActive()
	{
        return this.majorModule.IsCrystal || base.IsActive();
	}

    protected override Texture2D GetHoverCursorTexture()
	{
		return this.majorModule.IsCrystal ? this.crystalHoverCursorTexture : this.hoverCursorTexture;
	}
}
