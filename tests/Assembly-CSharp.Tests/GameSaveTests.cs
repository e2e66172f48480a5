using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Xunit;

namespace AssemblyCSharp.Tests
{
	public class GameSaveTests
	{
		[Fact]
		public void UserSaveFileComesBackWithItsHeroesAndAnOldOneIsFlaggedForConversion()
		{
			string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Environment.SetEnvironmentVariable("DUNGEONS_USER_DIR", directory);
			try
			{
				GameSaveData save = new GameSaveData { Level = 2, ShipName = new StaticString("Default"), DungeonGeneratorRandomSeed = 7 };
				save.Heroes = new[] { new HeroSaveData { SimDescName = new StaticString("Hero_H0001"), Level = 2, Items = new[] { new HeroItemData("Weapon;ItemHero_Sword;Common") } } };
				string path = GameSave.GetSaveFilePath(GameSave.GenerateSaveKey());
				Assert.StartsWith(directory, path);
				DataFileManager.WriteDataToFile(path, save, true);

				GameSaveData loaded;
				bool isOldSerial;
				Assert.True(DataFileManager.TryGetDataFromFile(path, GameSave.UserSaveMinSerial, GameSave.OLD_UserSaveMinSerial, out loaded, out isOldSerial));
				Assert.False(isOldSerial);
				Assert.True(DataFileManager.TryDeserializeData(DataFileManager.SerializeData(loaded), GameSave.UserSaveMinSerial, out loaded));
				Assert.Equal(new StaticString("Default"), loaded.ShipName);
				Assert.Equal(7, loaded.DungeonGeneratorRandomSeed);
				Assert.Equal("Hero_H0001", (string)loaded.Heroes[0].SimDescName);
				Assert.Equal("Weapon;ItemHero_Sword;Common", loaded.Heroes[0].Items[0].ToString());

				save.Version = new Cyrotor.Unity.Framework.Version { Serial = GameSave.OLD_UserSaveMinSerial };
				DataFileManager.WriteDataToFile(path, save, true);
				Assert.True(DataFileManager.TryGetDataFromFile(path, GameSave.UserSaveMinSerial, GameSave.OLD_UserSaveMinSerial, out loaded, out isOldSerial));
				Assert.True(isOldSerial);
				Assert.False(DataFileManager.TryDeserializeData(DataFileManager.SerializeData(loaded), GameSave.UserSaveMinSerial, out loaded));
			}
			finally
			{
				Environment.SetEnvironmentVariable("DUNGEONS_USER_DIR", null);
				Directory.Delete(directory, true);
			}
		}
	}
}
