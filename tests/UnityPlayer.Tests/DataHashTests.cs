using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace UnityPlayer.Tests
{
	public class DataHashTests
	{
		[Fact]
		public void ChangedDataShowsTheModifiedDataWarningAndTheShippedDataNone()
		{
			Assert.DoesNotContain("is different from expected hash", Player.Log);

			// A copy of the built player beside a copy of the data with one file changed, started the way the player is.
			string game = Path.Combine(Path.GetTempPath(), "dungeons-hash-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(game, "bin"));
			foreach (string file in new string[] { "UnityPlayer.dll", "UnityPlayer.deps.json", "UnityPlayer.runtimeconfig.json", "Assembly-CSharp.dll", "Cyrotor.dll", "UnityEngine.dll", "Plugins.dll" })
			{
				File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(game, "bin", file));
			}
			string shipped = Path.Combine(Environment.CurrentDirectory, "Public");
			foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
			{
				string copy = Path.Combine(game, "Public", Path.GetRelativePath(shipped, file));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			File.AppendAllText(Path.Combine(game, "Public", "Configuration", "Mobs.xml"), "<!-- changed -->\n");

			ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(game, "bin", "UnityPlayer.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
			start.Environment["DUNGEONS_USER_DIR"] = Path.Combine(game, "user");
			using (Process player = Process.Start(start))
			{
				player.StandardInput.Write("frames 60\ndump WarningPanel\nquit\n");
				player.StandardInput.Close();
				string output = player.StandardOutput.ReadToEnd();
				player.WaitForExit();
				Assert.Contains("is different from expected hash", output);
				Assert.Contains("text: \"The game's data files have been changed: the game may not play as intended.\"", output);
			}
			Directory.Delete(game, true);
		}
	}
}
