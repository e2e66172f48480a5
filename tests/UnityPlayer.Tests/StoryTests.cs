using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace UnityPlayer.Tests
{
	public class StoryTests
	{
		[Fact]
		public void TheStoryOfTheHeroesOnTheLiftIsToldAfterTheFloor()
		{
			Player.NewGame();
			string[] heroes = Hero.LocalPlayerActiveRecruitedHeroes.Select(hero => (string)hero.Config.Name).ToArray();
			StoryDialogConfig story = Databases.GetDatabase<StoryDialogConfig>().GetValues().First(candidate => candidate.Heroes.All(heroes.Contains));
			Room exit = Resources.FindObjectsOfTypeAll(typeof(Room)).Cast<Room>().First(room => room.StaticRoomEvent == RoomEvent.Exit);
			Player.Run("key BackQuote", "frames 2");
			// The doors on the way to the exit room, each to the closed room nearest to it.
			for (int door = 0; door < 8 && !exit.IsVisible; door++)
			{
				DoorEvents.Open(Door.OpenableDoors.Where(door => door.Room1.IsVisible != door.Room2.IsVisible).OrderBy(door => Vector3.Distance((door.Room1.IsVisible ? door.Room2 : door.Room1).transform.position, exit.transform.position)).First(), DoorEvents.Nothing);
			}
			// Every hero takes the crystal to the exit, then the lift.
			Player.Run("point SpecialModule_Crystal_MajorModule(Clone)[local]", "mouse 1", "frames 5", "click CrystalPanel OnUnplugButtonClicked", "frames 300");
			DoorEvents.Point(exit);
			Player.Run("mouse 1", "frames 400", "click CrystalLiftPanel OnExitToggleClick");
			StoryDialogPanel panel = SingletonManager.Get<StoryDialogPanel>();
			for (int frame = 0; frame < 900 && !panel.IsVisible; frame += 30)
			{
				Player.Run("frames 30");
			}
			Assert.Contains("text: \"" + AgeLocalizer.Instance.LocalizeString(story.Steps[0].Sentences[0].Text) + "\"", Player.Run("dump StoryDialogPanel"));
		}
	}
}
