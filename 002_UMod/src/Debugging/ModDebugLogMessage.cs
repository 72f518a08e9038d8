/*
 * Holds one log entry: its type, text, optional stack trace and optional exception, set by one of
 * two internal constructors and only read afterwards.
 */
using System;

namespace UMod.Debugging
{
    /// <summary>
    /// A log message created by given log data. These are serializable should they
    /// need to ever sent over a network.
    /// </summary>
    [Serializable]
    public struct ModDebugLogMessage
    {
        ////////////////////////////////////////////////////////////////
        // Instance
        ////////////////////////////////////////////////////////////////

        private ModDebugLogType type;
        private string message;
        private string stackTrace;
        private Exception thrownException;

        public ModDebugLogType Type { get { return type; } }
        public string Message { get { return message; } }
        public string StackTrace { get { return stackTrace; } }
        public Exception ThrownException { get { return thrownException; } }
        /// <summary>
        /// Null means no trace was captured; ModDebugHandler passes null when stack traces are off.
        /// </summary>
        public bool HasStackTrace { get { return stackTrace != null; } }
        public bool HasException { get { return thrownException != null; } }

        internal ModDebugLogMessage(ModDebugLogType type, string message, string stackTrace)
        {
            this.type = type;
            this.message = message;
            this.stackTrace = stackTrace;
            this.thrownException = null;
        }

        internal ModDebugLogMessage(Exception e)
        {
            // Text and trace come from the exception, and HasException is true only for entries
            // built here.
            this.type = ModDebugLogType.Exception;
            this.message = e.Message;
            this.stackTrace = e.StackTrace;
            this.thrownException = e;
        }

        /// <summary>
        /// Converts this structure into a string.
        /// </summary>
        public override string ToString()
        {
            // A Warning with text 'low memory' prints as 'Warning: low memory'; trace and
            // exception are left out.
            return string.Format("{0}: {1}", type.ToString(), message);
        }
    }
}
