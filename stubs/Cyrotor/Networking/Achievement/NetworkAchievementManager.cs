// Replacement for the framework's network achievement managers; the Steam one keeps the stats and achievements of the Steam stand-in's user in the user folder, as Steam keeps them between sessions; the Xbox One one is off while no console user is signed in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Achievement
{
	public interface IAchievementService : IService
	{
	}

	public abstract class NetworkAchievementManager : Manager
	{
		protected readonly Dictionary<string, float> statistics = new Dictionary<string, float>();
		protected readonly HashSet<string> achievements = new HashSet<string>();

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
			this.Store();
		}

		protected virtual void Store()
		{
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
		private bool loaded;

		public event Action OnLoadingFinished;

		private static string StorePath
		{
			get
			{
				return Path.Combine(Application.UserDirectory, "SteamStats.txt");
			}
		}

		public override bool IsDisabled
		{
			get
			{
				return SteamAPI.SteamUtils == null;
			}
		}

		public void Load()
		{
			if (!this.loaded && File.Exists(SteamAchievementManager.StorePath))
			{
				foreach (string line in File.ReadAllLines(SteamAchievementManager.StorePath))
				{
					string[] parts = line.Split('=');
					if (parts.Length == 2)
					{
						this.statistics[parts[0]] = float.Parse(parts[1], CultureInfo.InvariantCulture);
					}
					else
					{
						this.achievements.Add(line);
					}
				}
			}
			this.loaded = true;
			if (this.OnLoadingFinished != null)
			{
				this.OnLoadingFinished();
			}
		}

		// As with Steam, nothing is stored before the user's stats are loaded.
		protected override void Store()
		{
			if (!this.loaded)
			{
				return;
			}
			List<string> lines = new List<string>(this.achievements);
			foreach (KeyValuePair<string, float> statistic in this.statistics)
			{
				lines.Add(statistic.Key + "=" + statistic.Value.ToString(CultureInfo.InvariantCulture));
			}
			File.WriteAllLines(SteamAchievementManager.StorePath, lines);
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
