using UnityEngine;
using Xunit;

namespace UnityPlayer.Tests
{
	public class BuildTests
	{
		[Fact]
		public void ABlueprintPlacedOnARoomFloorBuildsAMinorModuleForItsIndustryCost()
		{
			Player.NewGame();
			Room room = SingletonManager.Get<Dungeon>().StartRoom;
			float industry = global::Player.LocalPlayer.IndustryStock;
			Player.Run("key F4", "point Room_Sewer[StartRoom]/Template_Content/Floor", "mouse 0", "frames 150");
			Assert.Single(room.MinorModules);
			Assert.True(global::Player.LocalPlayer.IndustryStock < industry);
		}

		[Fact]
		public void AModuleRestedOnInTheBuildMenuShowsItsBlueprintTooltipWithItsBuildCostUntilTheMouseLeavesIt()
		{
			Player.NewGame();
			string log = Player.Run("press ConstructionPanel/ConstructionCategoryItem0", "frames 5", "hover Module1", "dump GuiBluePrintTooltip", "hover ConstructionPanel");
			ConstructibleModuleItem module = System.Array.Find(Object.FindObjectsOfType<ConstructibleModuleItem>(), item => item.name == "Module1");
			float cost = ((BluePrintConfig)module.GetComponent<AgeTooltip>().ClientData).GetModuleConfig().GetIndustryCost();
			Assert.Contains("shown: GuiBluePrintTooltip", log);
			Assert.Contains("buildCostLabel [AgePrimitiveLabel] text: \"Build cost: " + cost + " industry\"", log);
			Assert.Contains("hidden: GuiBluePrintTooltip", log.Substring(log.IndexOf("> hover ConstructionPanel")));
		}

		[Fact]
		public void AModuleClickedInDestructionModeIsRemovedFromItsRoom()
		{
			Player.NewGame();
			Room room = SingletonManager.Get<Dungeon>().StartRoom;
			Player.Run("key F4", "point Room_Sewer[StartRoom]/Template_Content/Floor", "mouse 0", "frames 150", "key Delete");
			MinorModule module = room.MinorModules[0];
			Player.PointAt(module.GetComponent<Collider>());
			Player.Run("mouse 0", "frames 30", "key Delete");
			Assert.DoesNotContain(module, room.MinorModules);
		}

		[Fact]
		public void AnOpenedRoomClickedWithTheMiddleButtonIsPoweredThenUnpowered()
		{
			Player.NewGame();
			Door door = Door.OpenableDoors.Find(candidate => candidate.Room1.IsVisible != candidate.Room2.IsVisible);
			Room room = door.Room1.IsVisible ? door.Room2 : door.Room1;
			door.OpenForCrystalPhase(door.Room1.IsVisible ? door.Room1 : door.Room2);
			Player.PointAt(room.GetComponent<Collider>());
			Player.Run("frames 30", "mouse 2");
			Assert.True(room.IsPowered);
			Player.Run("mouse 2");
			Assert.False(room.IsPowered);
		}
	}
}
