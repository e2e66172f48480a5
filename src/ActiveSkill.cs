using Cyrotor;
using UnityEngine;

public class ActiveSkill : Skill
{
	private GameObject ownerVFX;

	public ActiveSkill(Hero owner, SkillConfig config) : base(owner, config)
	{
		this.LastActivityTurn = -config.CooldownTurnsCount;
	}

	public delegate void ActivatedEventHandler();

	public delegate void CooldownEndedEventHandler();

	public delegate void DeactivatedEventHandler();

	public event ActiveSkill.ActivatedEventHandler OnActivated;

	public event ActiveSkill.CooldownEndedEventHandler OnCooldownEnded;

	public event ActiveSkill.DeactivatedEventHandler OnDeactivated;

	public bool IsActivated { get; private set; }

	public int LastActivityTurn { get; set; }

	public float LastActivityStartTime { get; private set; }

	public int GetRemainingTurns()
	{
		return Mathf.Max(0, this.LastActivityTurn + this.Config.CooldownTurnsCount - SingletonManager.Get<Dungeon>(true).Turn);
	}

	public bool CanBeActivated()
	{
		return !this.IsActivated && this.GetRemainingTurns() == 0;
	}

	public void Activate()
	{
		if (!this.CanBeActivated())
		{
			return;
		}
		this.IsActivated = true;
		this.LastActivityTurn = SingletonManager.Get<Dungeon>(true).Turn;
		this.LastActivityStartTime = Time.time;
		if (this.OwnerSimDesc != null)
		{
			this.owner.AddSimDescriptor(this.OwnerSimDesc, true);
		}
		if (!string.IsNullOrEmpty(this.Config.OwnerVFXPath))
		{
			GameObject vfxPfb = Resources.Load<GameObject>(this.Config.OwnerVFXPath);
			if (vfxPfb != null)
			{
				this.ownerVFX = (GameObject)UnityEngine.Object.Instantiate(vfxPfb, this.owner.transform.position, Quaternion.identity);
				this.ownerVFX.transform.parent = this.owner.transform;
			}
		}
		if (!string.IsNullOrEmpty(this.Config.OwnerSFXPath) && this.owner.AudioEmitter != null)
		{
			this.owner.AudioEmitter.PlayEvent(this.Config.OwnerSFXPath);
		}
		Diagnostics.Log("{0} > skill {1} activated", this.owner.name, this.Config.Name);
		if (this.OnActivated != null)
		{
			this.OnActivated();
		}
		if (this.Config.Duration <= 0f && !this.Config.DeactivateOnNewTurn)
		{
			this.Deactivate();
		}
	}

	public void Deactivate()
	{
		if (!this.IsActivated)
		{
			return;
		}
		this.IsActivated = false;
		if (this.OwnerSimDesc != null)
		{
			this.owner.RemoveSimDescriptor(this.OwnerSimDesc, true);
		}
		if (this.ownerVFX != null)
		{
			UnityEngine.Object.Destroy(this.ownerVFX);
			this.ownerVFX = null;
		}
		if (this.OnDeactivated != null)
		{
			this.OnDeactivated();
		}
	}

	public void Update()
	{
		if (this.IsActivated && this.Config.Duration > 0f && Time.time >= this.LastActivityStartTime + this.Config.Duration)
		{
			this.Deactivate();
		}
	}

	public void OnNewTurn(int turn)
	{
		if (this.IsActivated && this.Config.DeactivateOnNewTurn)
		{
			this.Deactivate();
		}
		if (!this.IsActivated && this.Config.CooldownTurnsCount > 0 && turn == this.LastActivityTurn + this.Config.CooldownTurnsCount && this.OnCooldownEnded != null)
		{
			this.OnCooldownEnded();
		}
	}

	public void EndCooldown()
	{
		this.LastActivityTurn = SingletonManager.Get<Dungeon>(true).Turn - this.Config.CooldownTurnsCount;
		if (this.OnCooldownEnded != null)
		{
			this.OnCooldownEnded();
		}
	}
}
