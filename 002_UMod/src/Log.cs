using System;
using System.Text;

namespace UMod
{
    /// <summary>
    /// How much the library logs: nothing, errors, warnings too, or every message.
    /// </summary>
    public enum LogLevel
    {
        None,
        Error,
        Warning,
        Message
    }

    /// <summary>
    /// The library's own log. Each entry names its source (an object, a type or a leading text) and joins its parts.
    /// </summary>
    public static class Log
    {
        private static LogLevel logLevel = LogLevel.Error;

        public static void SetLogMode(LogLevel level)
        {
            logLevel = level;
        }

        public static void Message(object context, params object[] parts)
        {
            if (logLevel >= LogLevel.Message)
                UnityEngine.Debug.Log(Format(context, parts));
        }

        public static void Warning(object context, params object[] parts)
        {
            if (logLevel >= LogLevel.Warning)
                UnityEngine.Debug.LogWarning(Format(context, parts));
        }

        public static void Error(object context, params object[] parts)
        {
            if (logLevel >= LogLevel.Error)
                UnityEngine.Debug.LogError(Format(context, parts));
        }

        private static string Format(object context, object[] parts)
        {
            StringBuilder text = new StringBuilder("[uMod] ");

            if (context is string leading)
                text.Append(leading);
            else if (context != null)
                text.Append(context is Type type ? type.Name : context.GetType().Name).Append(": ");

            foreach (object part in parts)
                text.Append(part);

            return text.ToString();
        }
    }
}
