// Replacement for the framework's time synchronization: one process, one clock, always in sync.
using System.Collections;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Networking
{
	public interface ITimeSynchronizationService : IService
	{
		bool PartiallySynchronized { get; }

		double Time { get; }
	}

	public class TimeSynchronizationManager : Manager, ITimeSynchronizationService
	{
		public bool PartiallySynchronized
		{
			get
			{
				return true;
			}
		}

		public double Time
		{
			get
			{
				return UnityEngine.Time.realtimeSinceStartup;
			}
		}

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			Services.AddService<ITimeSynchronizationService>(this);
		}
	}
}
