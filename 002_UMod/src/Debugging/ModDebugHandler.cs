using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace UMod.Debugging
{
    /// <summary>
    /// An implementation of IModDebug that passes debug information to ModDebugReceivers.
    /// </summary>
    public sealed class ModDebugHandler : IModDebug
    {
        /// <summary>
        /// The list of receivers to push logging to.
        /// </summary>
        private List<IModDebugReceiver> receivers = new List<IModDebugReceiver>();

        /// <summary>
        /// The mod we're handling debug logging for.
        /// </summary>
        private IModNameInfo handledMod = null;

        /// <summary>
        /// Flag used to set whether or not to print stack traces.
        /// </summary>
        private bool useStackTrace = true;

        /// <summary>
        /// StringBuilder used to capture stack traces.
        /// </summary>
        private StringBuilder traceBuilder = new StringBuilder();

        /// <summary>
        /// Gets the list of receivers currently attached to this debug handler.
        /// </summary>
        public IEnumerable<IModDebugReceiver> Receivers { get { return receivers; } }

        /// <summary>
        /// Gets the count of receivers currently attached to this debug handler.
        /// </summary>
        public int ReceiverCount { get { return receivers.Count; } }

        /// <summary>
        /// Whether or not to use stack traces in log message.
        /// </summary>
        public bool UseStackTrace
        {
            get { return useStackTrace; }
            set { useStackTrace = value; }
        }

        internal ModDebugHandler(IModNameInfo handledMod)
        {
            this.handledMod = handledMod;
        }

        /// <summary>
        /// Adds a receiver to the receiver list.
        /// </summary>
        public void AddReceiver(IModDebugReceiver receiver)
        {
            if (!receivers.Contains(receiver))
                receivers.Add(receiver);
        }

        /// <summary>
        /// Remove a receiver from the receiver list.
        /// </summary>
        public void RemoveReceiver(IModDebugReceiver receiver)
        {
            if (receivers.Contains(receiver))
                receivers.Remove(receiver);
        }

        /// <summary>
        /// Remove all receivers from the receiver list.
        /// </summary>
        public void RemoveAllReceivers()
        {
            receivers.Clear();
        }

        /// <summary>
        /// Prints a general purpose message, using the plain string.
        /// </summary>
        public void LogMessage(string message)
        {
            PushToReceivers(new ModDebugLogMessage(ModDebugLogType.Message, message, GetStackTrace()));
        }

        /// <summary>
        /// Prints a general purpose message, with the parameters being formatted
        /// using string.Format.
        /// </summary>
        public void LogMessage(string format, params object[] args)
        {
            PushToReceivers(new ModDebugLogMessage(ModDebugLogType.Message, string.Format(format, args), GetStackTrace()));
        }

        /// <summary>
        /// Prints a warning message, using the plain string.
        /// </summary>
        public void LogWarning(string message)
        {
            PushToReceivers(new ModDebugLogMessage(ModDebugLogType.Warning, message, GetStackTrace()));
        }

        /// <summary>
        /// Prints a warning message, with the parameters being formatted
        /// using string.Format.
        /// </summary>
        public void LogWarning(string format, params object[] args)
        {
            PushToReceivers(new ModDebugLogMessage(ModDebugLogType.Warning, string.Format(format, args), GetStackTrace()));
        }

        /// <summary>
        /// Prints a error message, using the plain string.
        /// </summary>
        public void LogError(string message)
        {
            PushToReceivers(new ModDebugLogMessage(ModDebugLogType.Error, message, GetStackTrace()));
        }

        /// <summary>
        /// Prints a error message, with the parameters being formatted
        /// using string.Format.
        /// </summary>
        public void LogError(string format, params object[] args)
        {
            PushToReceivers(new ModDebugLogMessage(ModDebugLogType.Error, string.Format(format, args), GetStackTrace()));
        }

        /// <summary>
        /// Logs an exception.
        /// </summary>
        public void LogException(Exception e)
        {
            PushToReceivers(new ModDebugLogMessage(e));
        }

        /// <summary>
        /// Method that performs debug logging.
        /// </summary>
        private void PushToReceivers(ModDebugLogMessage message)
        {
            var logTime = DateTime.Now;

            foreach (var receiver in receivers)
            {
                try
                {
                    // We try to always log.
                    receiver.OnModDebugLog(logTime, handledMod, message.Type, message);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Captures a stack trace from the calling method.
        /// </summary>
        private string GetStackTrace()
        {
            if (!useStackTrace)
                return null;

            var trace = new StackTrace(true);
            for (int i = 0; i < trace.FrameCount; i++)
            {
                var frame = trace.GetFrame(i);
                if (string.IsNullOrEmpty(frame.GetFileName()))
                {
                    traceBuilder.Append(frame.GetMethod());
                }
                else
                {
                    traceBuilder.Append(
                        string.Format("{0}, in file ({1}) at line ({2})",
                        frame.GetMethod(), frame.GetFileName(), frame.GetFileLineNumber()));
                }

                if (i < trace.FrameCount - 1)
                    traceBuilder.AppendLine();
            }

            var result = traceBuilder.ToString();
            traceBuilder.Length = 0;

            return result;
        }
    }
}
