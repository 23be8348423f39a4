// Stands in for UnityEngine.Debug: log lines go to a replaceable sink (standard output by default).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Receives every log line; tests may replace it to capture output.</summary>
        public static Action<string> Sink = Console.WriteLine;

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Sink(Text(message)); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Sink("Warning: " + Text(message)); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Sink("Error: " + Text(message)); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { Sink("Exception: " + exception); }

        /// <summary>Draws nothing: there is no scene view.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
    }
}
