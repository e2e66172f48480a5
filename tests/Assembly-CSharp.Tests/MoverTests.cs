using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Networking;
using Pathfinding;
using UnityEngine;
using Xunit;

namespace AssemblyCSharp.Tests
{
	public class MoverTests
	{
		[Fact]
		public void MoverWalksFromRoomToRoomThroughTheDoorAroundTheWall()
		{
			GameObject scene = new GameObject("Scene");
			GameObject managers = MoverTests.Child(scene, Vector3.zero);
			managers.AddComponent<TimeSynchronizationManager>();
			managers.AddComponent<Bootstrapper>();
			for (int frame = 0; frame < 5; frame++)
			{
				PlayerLoop.Frame();
			}
			GameObject dungeonObject = MoverTests.Child(scene, Vector3.zero);
			dungeonObject.SetActive(false);
			Dungeon dungeon = dungeonObject.AddComponent<Dungeon>();
			SingletonManager.RegisterInstance(dungeon);
			foreach (string field in new[] { "containerScale", "tileSize" })
			{
				typeof(Dungeon).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(dungeon, Vector3.one);
			}
			MoverTests.Floor<Room>(scene, new Vector3(0f, 0f, 0f), new Vector3(8f, 1f, 8f));
			MoverTests.Floor<Room>(scene, new Vector3(16f, 0f, 0f), new Vector3(8f, 1f, 8f));
			MoverTests.Floor<DoorStep>(scene, new Vector3(8f, 0f, 3f), new Vector3(8f, 1f, 2f));
			AstarPath astar = MoverTests.Child(scene, Vector3.zero).AddComponent<AstarPath>();
			GridGraph grid = astar.astarData.gridGraph;
			grid.width = 24;
			grid.depth = 8;
			grid.center = new Vector3(8f, 0f, 0f);
			grid.UpdateSizeFromWidthDepth();
			astar.Scan();
			GameObject unit = MoverTests.Child(scene, new Vector3(-2f, 0f, -3f));
			unit.AddComponent<Seeker>();
			Mover mover = unit.AddComponent<Mover>();
			PlayerLoop.Frame();

			bool arrived = false;
			mover.MoveSpeed = 30f;
			mover.MoveToPosition(new Vector3(18f, 0f, -3f), () => arrived = true);
			for (int frame = 0; frame < 100 && !arrived; frame++)
			{
				PlayerLoop.Frame();
				Vector3 position = unit.transform.position;
				Assert.True(position.x <= 4f || position.x >= 12f || position.z >= 2f, "through the wall at " + position);
			}
			Assert.True(arrived);
			Assert.True(Vector3.Distance(unit.transform.position, new Vector3(18f, 0f, -3f)) < 0.5f);
			Assert.False(mover.IsMoving);

			// Sent while a door's graph update is queued: the mover waits for it, then still stops near the target and calls back.
			arrived = false;
			astar.UpdateGraphs(new Bounds(new Vector3(8f, 0f, 3f), new Vector3(8f, 1f, 2f)));
			mover.MoveToPosition(new Vector3(-2f, 0f, -3f), () => arrived = true, false, 3f);
			for (int frame = 0; frame < 100 && !arrived; frame++)
			{
				PlayerLoop.Frame();
			}
			Assert.True(arrived);
			Assert.InRange(Vector3.Distance(unit.transform.position, new Vector3(-2f, 0f, -3f)), 1.5f, 3f);

			Object.DestroyImmediate(scene);
			PlayerLoop.Frame();
			Services.AddService<ITimeSynchronizationService>(null);
		}

		private static GameObject Child(GameObject scene, Vector3 position)
		{
			GameObject child = new GameObject("Child");
			child.transform.parent = scene.transform;
			child.transform.position = position;
			return child;
		}

		private static void Floor<T>(GameObject scene, Vector3 center, Vector3 size) where T : Component
		{
			GameObject floor = MoverTests.Child(scene, center);
			floor.AddComponent<BoxCollider>().size = size;
			floor.AddComponent<T>();
		}
	}
}
