// Replacement for the framework's Diagnostics: the game's log, written through the engine's log.
namespace Cyrotor
{
	public class Diagnostics
	{
		public static void Log(string format, params object[] args)
		{
			UnityEngine.Debug.Log(args.Length == 0 ? format : string.Format(format, args));
		}

		public static void LogWarning(string format, params object[] args)
		{
			UnityEngine.Debug.LogWarning(args.Length == 0 ? format : string.Format(format, args));
		}

		public static void LogError(string format, params object[] args)
		{
			UnityEngine.Debug.LogError(args.Length == 0 ? format : string.Format(format, args));
		}
	}
}
