// Replacement for the framework's simulation: identifies one refresh pass, so that values read during it are up to date.
namespace Cyrotor.Unity.Simulation
{
	public class SimulationPropertyRefreshContext
	{
		private static int lastPass;

		internal int Pass { get; private set; }

		public static object GetContext(int pass)
		{
			return new SimulationPropertyRefreshContext { Pass = pass };
		}

		internal static SimulationPropertyRefreshContext Next()
		{
			return new SimulationPropertyRefreshContext { Pass = ++lastPass };
		}
	}
}
