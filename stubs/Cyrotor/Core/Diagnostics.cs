// Replacement for the framework's Diagnostics: the game's log, assertions and progress, written through the engine's log.
namespace Cyrotor
{
	public class Diagnostics
	{
		public static void Log(string format, params object[] args)
		{
			UnityEngine.Debug.Log(Diagnostics.Format(format, args));
		}

		public static void LogWarning(string format, params object[] args)
		{
			UnityEngine.Debug.LogWarning(Diagnostics.Format(format, args));
		}

		public static void LogError(string format, params object[] args)
		{
			UnityEngine.Debug.LogError(Diagnostics.Format(format, args));
		}

		public static void Assert(bool condition)
		{
			if (!condition)
			{
				Diagnostics.LogError("Assertion failed.\n" + System.Environment.StackTrace);
			}
		}

		public static void Assert(bool condition, string format, params object[] args)
		{
			if (!condition)
			{
				Diagnostics.LogError("Assertion failed: " + Diagnostics.Format(format, args));
			}
		}

		private static string Format(string format, object[] args)
		{
			return (args == null || args.Length == 0) ? format : string.Format(format, args);
		}

		public class Progress
		{
			public static void SetProgress(float progress, string message, string category = null)
			{
				Diagnostics.Log("[Progress{0}] {1:0%} {2}", category == null ? string.Empty : " " + category, progress, message);
			}
		}
	}
}
