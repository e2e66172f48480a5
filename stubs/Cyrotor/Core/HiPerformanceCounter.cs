// Replacement for the framework's HiPerformanceCounter: a stopwatch that logs its mean time every N samples.
using System.Diagnostics;

namespace Cyrotor
{
	public class HiPerformanceCounter
	{
		private readonly Stopwatch stopwatch = new Stopwatch();

		private int samples;

		public bool Started
		{
			get
			{
				return this.stopwatch.IsRunning;
			}
		}

		public static void InitFreq()
		{
		}

		public void Start()
		{
			this.stopwatch.Start();
		}

		public void Stop()
		{
			this.stopwatch.Stop();
		}

		public void Stop(int sampleCount)
		{
			this.stopwatch.Stop();
			if (++this.samples >= sampleCount)
			{
				Diagnostics.Log("[HiPerformanceCounter] {0:0.000} ms", this.stopwatch.Elapsed.TotalMilliseconds / this.samples);
				this.Clear();
			}
		}

		public void Clear()
		{
			this.stopwatch.Reset();
			this.samples = 0;
		}
	}
}
