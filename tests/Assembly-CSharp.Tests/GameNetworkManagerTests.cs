using System.Reflection;
using UnityEngine;
using Xunit;

namespace AssemblyCSharp.Tests
{
	public class GameNetworkManagerTests
	{
		[Fact]
		public void APlayersAverageLagIsKnownOnlyOnceAllItsSamplesAreSet()
		{
			GameObject managerObject = new GameObject("GameNetworkManager");
			GameNetworkManager manager = managerObject.AddComponent<GameNetworkManager>();
			typeof(GameNetworkManager).GetField("lagSampleCount", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, 3);
			typeof(GameNetworkManager).GetField("maxAverageLagBeforeKick", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, 60f);
			MethodInfo addLag = typeof(GameNetworkManager).GetMethod("AddLagForPlayer", BindingFlags.Instance | BindingFlags.NonPublic);

			// Two messages of three: the unset sample neither counts nor lowers the average.
			addLag.Invoke(manager, new object[] { 7UL, 0.3f });
			addLag.Invoke(manager, new object[] { 7UL, 0.6f });
			Assert.Equal(-1f, manager.GetAverageLagForPlayer(7UL));
			addLag.Invoke(manager, new object[] { 7UL, 0.9f });
			Assert.Equal(0.6f, manager.GetAverageLagForPlayer(7UL), 3);

			Object.DestroyImmediate(managerObject);
			PlayerLoop.Frame();
		}
	}
}
