// Replacement for the framework's time synchronization: the players' processes share this machine's clock, so they are always in sync.
using System;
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
				// The seconds of the current day (UTC): small enough that the float times of the RPCs keep their hundredths.
				return DateTime.UtcNow.TimeOfDay.TotalSeconds;
			}
		}

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			Services.AddService<ITimeSynchronizationService>(this);
		}
	}
}
