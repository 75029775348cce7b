// Stand-in for Unity's UnityEngine.Debug (engine not rebuilt): prefixed lines on stdout and Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public static partial class Debug
	{
		static readonly object s_Lock = new object();
		public static void Log(object message) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogException(Exception exception) { LogException(exception, null); }
		/// <summary>
		/// The context is ignored here; Unity uses it to link the Console entry to that object.
		/// </summary>
		public static void LogException(Exception exception, Object context)
		{
			Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString(), exception.StackTrace ?? "");
		}

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			Emit(type, text, text, type == LogType.Log || type == LogType.Warning ? "" : Environment.StackTrace);
		}

		static void Emit(LogType type, string condition, string printed, string stackTrace)
		{
			string prefix = type == LogType.Log ? "[Log] " : type == LogType.Warning ? "[Warning] " : type == LogType.Exception ? "[Exception] " : "[Error] ";
			lock (s_Lock) Console.Out.WriteLine(prefix + printed);
			Application.RaiseLog(condition, stackTrace, type);
		}
	}
}
