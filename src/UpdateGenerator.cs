/*
 * Runs named periodic updates on its GameObject at per-entry intervals. Each frame UpdateManager
 * calls GenerateUpdate, and every config whose next time has passed either calls one of three
 * known component methods directly, caching the component on first use, or sends its name as a
 * message carrying the elapsed time. Awake seeds the schedule, optionally with a random first
 * delay up to RandomStart. Enabling and disabling register and unregister with UpdateManager.
 */
using System;
using Cyrotor.Unity.XboxOne;
using UnityEngine;

public class UpdateGenerator : MonoBehaviour
{
	private void Awake()
	{
		float time;
		for (int i = 0; i < this.configs.Length; i++)
		{
			// Entries that ignore time scale use unscaled real time, so they keep running while
			// the game is paused.
			time = (!this.configs[i].IgnoreTimeScale) ? Time.time : Time.realtimeSinceStartup;
			this.configs[i].PreviousUpdateTime = time;
			if (this.configs[i].RandomStart > 0f)
			{
				this.configs[i].NextUpdateTime = time + RandomGenerator.RangeFloat(0f, this.configs[i].RandomStart);
			}
			else
			{
				this.configs[i].NextUpdateTime = time;
			}
		}
	}

	private void OnEnable()
	{
		UpdateManager updateManager = SingletonManager.Get<UpdateManager>(true);
		updateManager.RegisterUpdateGenerator(this);
	}

	private void OnDisable()
	{
		UpdateManager updateManager = SingletonManager.Get<UpdateManager>(true);
		updateManager.UnregisterUpdateGenerator(this);
	}

	public void GenerateUpdate()
	{
		for (int i = 0; i < this.configs.Length; i++)
		{
			float currentTime = (!this.configs[i].IgnoreTimeScale) ? Time.time : Time.realtimeSinceStartup;
			if (currentTime >= this.configs[i].NextUpdateTime)
			{
				this._methodName = this.configs[i].Name;
				// This is the time elapsed since the entry's last run, not the period, so a late
				// frame passes a larger delta.
				float deltaTime = currentTime - this.configs[i].PreviousUpdateTime;
				if (this._methodName == "CheckControllerStatuses")
				{
					if (this.xboxOneManagerCpnt == null)
					{
						this.xboxOneManagerCpnt = base.GetComponent<XboxOneManager>();
					}
				}
				else if (this._methodName == "CheckOnlineState")
				{
					if (this.xboxOneNetworkingManagerCpnt == null)
					{
						this.xboxOneNetworkingManagerCpnt = base.GetComponent<XboxOneNetworkingManager>();
					}
				}
				else if (this._methodName == "BuildingUpdate")
				{
					if (this.moduleCpnt == null)
					{
						this.moduleCpnt = base.GetComponent<Module>();
					}
				}
				if (this._methodName == "CheckControllerStatuses")
				{
					this.xboxOneManagerCpnt.CheckControllerStatuses();
				}
				else if (this._methodName == "CheckOnlineState")
				{
					this.xboxOneNetworkingManagerCpnt.CheckOnlineState();
				}
				else if (this._methodName == "BuildingUpdate")
				{
					this.moduleCpnt.BuildingUpdate(deltaTime);
				}
				else
				{
					base.SendMessage(this._methodName, deltaTime, SendMessageOptions.DontRequireReceiver);
				}
				this.configs[i].PreviousUpdateTime = currentTime;
				// Advances from the scheduled time, not the current time, so the period does not
				// drift; after a stall, the entry runs once per frame until it catches up.
				// Example: with period 0.5 and next time 1.0, a run at 1.2 sets the next time to
				// 1.5.
				this.configs[i].NextUpdateTime += this.configs[i].Period;
			}
		}
	}

	private const string _method_HealthRegenUpdate = "HealthRegenUpdate";

	private const string _method_HealthSyncUpdate = "HealthSyncUpdate";

	private const string _method_HealthDOTUpdate = "HealthDOTUpdate";

	private const string _method_CheckControllerStatuses = "CheckControllerStatuses";

	private const string _method_CheckOnlineState = "CheckOnlineState";

	private const string _method_BuildingUpdate = "BuildingUpdate";

	private const string _method_SimEffectUpdate = "SimEffectUpdate";

	[SerializeField]
	private UpdateGenerator.UpdateConfig[] configs;

	private Module moduleCpnt;

	private XboxOneManager xboxOneManagerCpnt;

	private XboxOneNetworkingManager xboxOneNetworkingManagerCpnt;

	private string _methodName;

	[Serializable]
	private struct UpdateConfig
	{
		public string Name;

		public float Period;

		public float RandomStart;

		public bool IgnoreTimeScale;

		[HideInInspector]
		public float PreviousUpdateTime;

		[HideInInspector]
		public float NextUpdateTime;
	}
}
