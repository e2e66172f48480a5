using System.Reflection;
using UnityEngine;
using Xunit;

namespace AssemblyCSharp.Tests
{
	public class SimMonoBehaviourTests
	{
		[Fact]
		public void RoomDescriptorModifierRaisesItsPropertyUntilRemoved()
		{
			GameObject roomObject = new GameObject("Room");
			Room room = roomObject.AddComponent<Room>();
			UniqueID uniqueID = roomObject.GetComponent<UniqueID>();
			typeof(UniqueID).GetField("instance", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(uniqueID, room);
			uniqueID.RequestUniqueID();

			room.AddSimDescriptor(SimulationProperties.SimDescRoomToxicCloud);
			Assert.Equal(1f, room.GetSimPropertyValue(SimulationProperties.ToxicCloud));
			room.RemoveSimDescriptor(SimulationProperties.SimDescRoomToxicCloud);
			Assert.Equal(0f, room.GetSimPropertyValue(SimulationProperties.ToxicCloud));

			Object.DestroyImmediate(roomObject);
			SimMonoBehaviour.ClearSimMonoBhvsByName();
			PlayerLoop.Frame();
		}
	}
}
