// Stand-in for the Unity engine: Debug writes the game's log to standard output.
using System;

namespace UnityEngine
{
	public class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}

		public static void LogError(object message, Object context)
		{
			Console.WriteLine("Error: " + message + " (" + (context == null ? "null" : context.name) + ")");
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}
	}
}
