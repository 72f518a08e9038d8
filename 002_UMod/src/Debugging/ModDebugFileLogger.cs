/*
 * Writes each mod debug message as one line in a text file, opening the file lazily on the first
 * message. The writer stays open across calls until Dispose or a new LogLocation closes it, and
 * the next message then reopens the file. A failed open sets ioError, which drops every later
 * message until a different location is assigned.
 */
using System;
using System.IO;
using UnityEngine;
using UMod.Shared;

namespace UMod.Debugging
{
    /// <summary>
    /// A mod debug receiver that writes log messages to a file.
    /// </summary>
    internal sealed class ModDebugFileLogger : IModDebugReceiver, IDisposable
    {
        /// <summary>
        /// The default log filename.
        /// </summary>
        public const string defaultFilename = "mod.log";

        ////////////////////////////////////////////////////////////////
        // Internal Instance
        ////////////////////////////////////////////////////////////////

        /// <summary>
        /// The file access used for writing to the log file.
        /// </summary>
        private StreamWriter logger = null;

        private string logLocation = null;

        public string LogLocation
        {
            get
            {
                // Resolved once, on first read, to mod.log in the platform's persistent data
                // folder.
                if (logLocation == null)
                    logLocation = Path.Combine(Application.persistentDataPath, defaultFilename);
                return logLocation;
            }
            set
            {
                if (value != logLocation)
                {
                    logLocation = value;
                    // Clearing ioError gives the new path a fresh try, and Dispose closes the old
                    // writer so the next message opens the new file.
                    ioError = false;
                    Dispose();
                }
            }
        }

        bool ioError = false;

        public void OnModDebugLog(DateTime logTime, IModNameInfo mod, ModDebugLogType type, ModDebugLogMessage msg)
        {
            if (ioError)
                return;

            if (logger == null)
            {
                // A null writer here means the open hit an IOException, and ioError is already
                // set.
                logger = OpenLog();
                if (logger == null)
                    return;
            }

            // A line reads as time, '(name, version)', the upper-cased type such as ERROR, then
            // the text, joined by ': '.
            logger.Write(logTime);
            logger.Write(": (");
            logger.Write(mod.ModName);
            logger.Write(", ");
            logger.Write(mod.ModVersion);
            logger.Write("): ");
            logger.Write(type.ToString().ToUpper());
            logger.Write(": ");
            logger.Write(msg.Message);
            logger.WriteLine();
        }

        public StreamWriter OpenLog()
        {
            StreamWriter writer = null;
            try
            {
                // FileMode.Create empties an existing file, so each reopen after Dispose starts a
                // blank log; FileShare.ReadWrite lets others open it meanwhile.
                var stream = File.Open(LogLocation, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                writer = new StreamWriter(stream);
            }
            catch (IOException e)
            {
                ioError = true;
                Log.Error(this, "IO exception when opening umod log file: " + e);
            }

            return writer;
        }

        public void Dispose()
        {
            if (logger != null)
            {
                logger.Dispose();
                logger = null;
            }
        }
    }
}
