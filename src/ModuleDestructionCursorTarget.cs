/*
 * Base for hover targets that are active only in module destruction mode. Each subclass chooses
 * where the Health component comes from, and it is cached once in Awake.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public abstract class ModuleDestructionCursorTarget : CursorTarget
{
	protected Health healthCpt;

	protected override void Awake()
	{
		base.Awake();
		this.healthCpt = this.GetHealthCpnt();
	}

	protected abstract Health GetHealthCpnt();

	protected override bool IsActive()
	{
        IGameControlService gameControlService = Services.GetService<IGameControlService>();
        return gameControlService.ModuleDestructionMode;
	}

	protected override void OnCursorEnter()
	{
		// A null health counts as alive, so the hover cursor still appears; a module whose health
		// reports dead shows no hover cursor.
		if ((this.healthCpt == null) || this.healthCpt.IsAlive())
		{
			base.OnCursorEnter();
		}
	}
}
