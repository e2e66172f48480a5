// Replacement for the framework's network achievement managers; the Steam one keeps the stats of the Steam stand-in in memory, the Xbox One one is off while no console user is signed in.
using System;
using System.Collections.Generic;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Achievement
{
	public interface IAchievementService : IService
	{
	}

	public abstract class NetworkAchievementManager : Manager
	{
		private readonly Dictionary<string, float> statistics = new Dictionary<string, float>();
		private readonly HashSet<string> achievements = new HashSet<string>();

		public event EventHandler<EventArgs> OnStatisticSet;

		public abstract bool IsDisabled { get; }

		public void SetStatisticValue(string name, float value, bool commit)
		{
			this.statistics[name] = value;
			if (this.OnStatisticSet != null)
			{
				this.OnStatisticSet(this, EventArgs.Empty);
			}
			if (commit)
			{
				this.Commit();
			}
		}

		public void AddToStatistic(string name, float value, bool commit)
		{
			this.SetStatisticValue(name, this.GetStatisticValue(name) + value, commit);
		}

		public void IncrementStatistic(string name, bool commit)
		{
			this.AddToStatistic(name, 1f, commit);
		}

		public float GetStatisticValue(string name)
		{
			float value;
			this.statistics.TryGetValue(name, out value);
			return value;
		}

		public void SetAchievement(StaticString name)
		{
			if (this.achievements.Add(name))
			{
				Diagnostics.Log("[Achievement] Unlocked '{0}'.", name);
			}
		}

		public bool GetAchievement(string name)
		{
			return this.achievements.Contains(name);
		}

		public void Commit()
		{
			Diagnostics.Log("[Achievement] Stored {0} statistics and {1} achievements.", this.statistics.Count, this.achievements.Count);
		}

		public void ResetAllStatistics()
		{
			this.statistics.Clear();
		}

		public void PrintAllStatistics()
		{
			foreach (KeyValuePair<string, float> statistic in this.statistics)
			{
				Diagnostics.Log("{0}={1}", statistic.Key, statistic.Value);
			}
		}

		public void PrintAllAchievements()
		{
			foreach (string achievement in this.achievements)
			{
				Diagnostics.Log("{0}=True", achievement);
			}
		}
	}

	public class SteamAchievementManager : NetworkAchievementManager
	{
		public event Action OnLoadingFinished;

		public override bool IsDisabled
		{
			get
			{
				return SteamAPI.SteamUtils == null;
			}
		}

		public void Load()
		{
			if (this.OnLoadingFinished != null)
			{
				this.OnLoadingFinished();
			}
		}

		public long GetNetworkGlobalStatisticInteger(string name)
		{
			return (long)this.GetStatisticValue(name);
		}
	}

	public abstract class XboxOneAchievementManager : NetworkAchievementManager
	{
		// Off until a user of the console is signed in.
		public override bool IsDisabled
		{
			get
			{
				Cyrotor.Unity.XboxOne.IXboxUserService userService = Services.GetService<Cyrotor.Unity.XboxOne.IXboxUserService>();
				return userService == null || userService.CurrentUser == null;
			}
		}

		protected abstract object GetEventWrapper();

		protected abstract StaticString[] GetStatisticNames();
	}
}
