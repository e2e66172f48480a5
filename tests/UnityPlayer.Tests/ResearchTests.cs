using System;
using Cyrotor.Unity.Framework;
using Xunit;

namespace UnityPlayer.Tests
{
	public class ResearchTests
	{
		[Fact]
		public void ABlueprintResearchedAtTheArtifactForItsScienceIsUnlockedAfterItsTurnsThenBuilt()
		{
			Player.NewGame();
			Dungeon dungeon = SingletonManager.Get<Dungeon>();
			// A lab in a powered room brings the science in.
			Player.Run("key BackQuote");
			Room room = DoorEvents.Open(DoorEvents.Next(), DoorEvents.Nothing);
			DoorEvents.Point(room);
			Player.Run("mouse 2");
			ResearchTests.Build(room, "BP_Lab_LVL1", ModuleCategory.MajorModule);
			DoorEvents.Open(Door.OpenableDoors.Find(door => door.Room1.StaticRoomEvent == RoomEvent.Artifact || door.Room2.StaticRoomEvent == RoomEvent.Artifact), DoorEvents.Nothing);
			Artifact artifact = UnityEngine.Object.FindObjectsOfType<Artifact>()[0];
			BluePrintConfig[] researchable = dungeon.GetResearchableBPs();
			int item = 0;
			for (int index = 1; index < researchable.Length; index++)
			{
				item = researchable[index].ResearchScienceCost < researchable[item].ResearchScienceCost ? index : item;
			}
			BluePrintConfig blueprint = researchable[item];
			float science = global::Player.LocalPlayer.ScienceStock;
			Assert.True(science < blueprint.ResearchScienceCost);
			ResearchTests.Research(artifact, item);
			Assert.Null(artifact.ResearchedBP);
			Assert.Equal(science, global::Player.LocalPlayer.ScienceStock);
			Player.Run("click ResearchPanel OnCloseButtonClick", "frames 5");
			for (int door = 0; door < 4 && global::Player.LocalPlayer.ScienceStock < blueprint.ResearchScienceCost; door++)
			{
				ResearchTests.OpenNextDoor();
			}
			science = global::Player.LocalPlayer.ScienceStock;
			ResearchTests.Research(artifact, item);
			Assert.Same(blueprint, artifact.ResearchedBP);
			Assert.Equal(science - blueprint.ResearchScienceCost, global::Player.LocalPlayer.ScienceStock);
			for (int turn = dungeon.Turn + GameConfig.GetGameConfig().BluePrintResearchTurnCount, door = 0; door < 4 && dungeon.Turn < turn; door++)
			{
				Assert.DoesNotContain(blueprint, dungeon.GetCategoryUnlockedBluePrints(blueprint.ModuleCategory));
				ResearchTests.OpenNextDoor();
			}
			// Unlocked by its turns, not by the last door.
			Assert.NotEmpty(Door.OpenableDoors);
			Assert.Contains(blueprint, dungeon.GetCategoryUnlockedBluePrints(blueprint.ModuleCategory));
			ResearchTests.Build(room, blueprint.Name, blueprint.ModuleCategory);
			Assert.Contains(room.MinorModules, module => module.BPConfig == blueprint);
		}

		// The heroes are sent to the mobs until the fight is over (the events behind the later doors are not the seed's: mobs, waves).
		private static void AfterTheFight()
		{
			for (int frame = 0; frame < 1800 && SingletonManager.Get<Dungeon>().CurrentGamePhase != GamePhase.Strategy; frame += 10)
			{
				if (frame % 300 == 0 && Mob.ActiveMobs.Count > 0)
				{
					DoorEvents.Point(Mob.ActiveMobs[0].RoomElement.ParentRoom);
					Player.Run("key BackQuote", "mouse 1");
				}
				Player.Run("frames 10");
			}
		}

		// Every hero left goes to the next door.
		private static void OpenNextDoor()
		{
			ResearchTests.AfterTheFight();
			Player.Run("key BackQuote");
			DoorEvents.Open(Door.OpenableDoors[0], DoorEvents.Nothing);
		}

		// A hero walks to the artifact, whose research panel shows; the blueprint at the index is researched.
		private static void Research(Artifact artifact, int item)
		{
			ResearchTests.AfterTheFight();
			Player.Run("click HeroItem0 OnLeftClick");
			DoorEvents.Point(artifact);
			Player.Run("mouse 1", "frames 300");
			Assert.True(SingletonManager.Get<ResearchPanel>().IsVisible);
			Player.Run("click ResearchableBPItem" + item + " OnResearchButtonClick", "frames 5");
		}

		// The construction key of the category (F2 for major modules, then one a category) cycles to the blueprint, placed on the room's floor.
		private static void Build(Room room, string blueprint, ModuleCategory category)
		{
			string key = "key F" + (2 + Array.IndexOf(new[] { ModuleCategory.MajorModule, ModuleCategory.MinorModule_Support, ModuleCategory.MinorModule_Offense, ModuleCategory.MinorModule_Debuff }, category));
			for (int press = 0; press < 5 && Services.GetService<IGameControlService>().ConstructionBPName != blueprint; press++)
			{
				Player.Run(key, "frames 1");
			}
			DoorEvents.Point(room.transform.FindChild("Template_Content/Floor"));
			Player.Run("mouse 0", "frames 150");
		}
	}
}
