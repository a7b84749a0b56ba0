// Stand-in for UnityEngine.Debug: writes the game's log lines to the console.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>
		/// Unity's Debug has no such event; Unity reports logs through
		/// Application.logMessageReceived.
		/// </summary>
		public static event Action<string, LogType> OnLog;

		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { Write(message, LogType.Log); }
		/// <summary>
		/// The context argument is ignored.
		/// </summary>
		public static void Log(object message, Object context) { Write(message, LogType.Log); }
		public static void LogWarning(object message) { Write(message, LogType.Warning); }
		public static void LogWarning(object message, Object context) { Write(message, LogType.Warning); }
		public static void LogError(object message) { Write(message, LogType.Error); }
		public static void LogError(object message, Object context) { Write(message, LogType.Error); }
		public static void LogException(Exception exception) { Write(exception, LogType.Exception); }

		private static void Write(object message, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			if (type == LogType.Log)
			{
				Console.Out.WriteLine(text);
			}
			else
			{
				Console.Error.WriteLine(type + ": " + text);
			}
			if (OnLog != null)
			{
				OnLog(text, type);
			}
		}
	}

	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}
}
