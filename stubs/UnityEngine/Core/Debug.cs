// Stand-in for Unity's UnityEngine.Debug: writes log lines to the console and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void Log(object message, Object context) => Write(LogType.Log, message, context);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception, null);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception, context);
        /// <summary>
        /// Draws nothing, unlike Unity, which draws the ray in the Editor's Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

        private static readonly object s_Lock = new object();

        /// <summary>
        /// The context object is ignored here, unlike Unity, whose Editor uses it to highlight the
        /// object for the log entry.
        /// </summary>
        internal static void Write(LogType type, object message, Object context)
        {
            string text = message is Exception e ? $"{e.GetType().FullName}: {e.Message}" : message?.ToString() ?? "Null";
            string stack = message is Exception ex ? ex.StackTrace ?? "" : "";
            lock (s_Lock)
            {
                Console.Out.WriteLine($"[{type}] {text}" + (type == LogType.Exception && stack.Length > 0 ? Environment.NewLine + stack : ""));
            }
            Application.RaiseLog(text, stack, type);
        }
    }
}
