/*
 * Finds mod paths in the process command line by locating each occurrence of a prefix defined in
 * settings and taking the path that follows it. Parsing runs once and caches the resulting URIs.
 * Each later Parse call, and every ParseString call with non-empty input, raises OnModCommandLine
 * once per path. The query properties trigger the first parse lazily.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UMod.Shared;
using UMod.Settings;

namespace UMod
{
    public sealed class ModCommandLine
    {
        public static event Action<Uri> OnModCommandLine;

        /// <summary>
        /// Only Parse sets this flag, so a direct ParseString call does not stop the environment
        /// from being read later.
        /// </summary>
        private bool preparsed = false;
        private Uri[] paths = new Uri[0];

        public bool HasMods
        {
            get
            {
                if (!preparsed)
                    Parse();
                return paths.Length != 0;
            }
        }
        public Uri SingleMod
        {
            get
            {
                if (!preparsed)
                    Parse();
                return paths.Length > 0 ? paths[0] : null;
            }
        }
        public IEnumerable<Uri> AllMods
        {
            get
            {
                if (!preparsed)
                    Parse();
                foreach (var path in paths)
                    yield return path;
            }
        }

        internal ModCommandLine()
        {

        }

        public void Parse()
        {
            if (preparsed)
            {
                InvokeAll();
                return;
            }

            string cmdString = GetEnvironmentString(true);
            ParseString(cmdString);

            preparsed = true;
        }

        /// <summary>
        /// Null or empty input keeps any earlier paths and raises no events. The prefix is the
        /// configured format with its macro removed. For example, were the prefix '-mod ', the
        /// input '-mod a -mod "b c" ' matches at 0 and 7 and yields 'a' and 'b c'.
        /// </summary>
        public void ParseString(string input)
        {
            if (string.IsNullOrEmpty(input))
                return;
            
            string rawCommandLine = ModScriptableAsset<UModSettings>.Active.CommandLineFormat;
            string formattedCommandLine = rawCommandLine.Replace(ModFiles.modCommandLineMacro, "");
            List<string> parsedCommands = new List<string>();
            foreach (int pos in FindAllIndexes(input, formattedCommandLine))
            {
                string commandString = input;
                commandString = commandString.Remove(0, pos + formattedCommandLine.Length); //Remove all previous commands
                commandString = commandString.TrimStart(); //Trim empty start spaces
                string command = ParseCommand(commandString);
                if (!string.IsNullOrEmpty(command))
                {
                    parsedCommands.Add(command);
                }
            }

            // paths is replaced as a whole, so a non-empty parse drops earlier results.
            paths = new Uri[parsedCommands.Count];
            for (int i = 0; i < parsedCommands.Count; ++i)
            {
                paths[i] = new Uri(parsedCommands[i]);
            }

            InvokeAll();
        }
        /// <summary>
        /// Appends a space after every argument, including the last; skipping index 0 drops the
        /// executable path.
        /// </summary>
        public static string GetEnvironmentString(bool skipExecutionPath = true)
        {
            string[] args = Environment.GetCommandLineArgs();
            if (skipExecutionPath)
            {
                ArrayUtil.RemoveAt(ref args, 0);
            }
            StringBuilder builder = new StringBuilder();
            foreach (string arg in args)
            {
                builder.Append(arg);
                builder.Append(" ");
            }
            return builder.ToString();
        }
        /// <summary>
        /// With a leading quote, returns everything up to the next quote, or to the end if there is
        /// none; otherwise returns the text before the first space.
        /// </summary>
        private static string ParseCommand(string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            if (input[0] == '\"') //Starts with quote
            {
                StringBuilder commandBuilder = new StringBuilder();
                for (int i = 1; i < input.Length; ++i)
                {
                    if (input[i] == '\"') //End quote
                    {
                        break;
                    }
                    commandBuilder.Append(input[i]);
                }
                return commandBuilder.ToString();
            }
            else
            {
                string[] tokens = input.Split(' ');
                if (tokens.Length == 0)
                {
                    throw new ModFormatException("Expected a mod path in command line but nothing was found");
                }

                return tokens[0].Trim();
            }
        }
        /// <summary>
        /// Yields the start indexes of non-overlapping matches, resuming the search just past each
        /// match.
        /// </summary>
        private static IEnumerable<int> FindAllIndexes(string input, string search)
        {
            int lastIndex = 0;
            while (true)
            {
                lastIndex = input.IndexOf(search, lastIndex);
                if (lastIndex == -1)
                    yield break;
                else
                    yield return lastIndex;
                lastIndex += search.Length;
            }
        }
        private void InvokeAll()
        {
            foreach (Uri path in paths)
                ModEvent.Invoke<Uri>(OnModCommandLine, path);
        }
    }
}
