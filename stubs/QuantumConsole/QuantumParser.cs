// Stand-in for Quantum Console's argument parser (QFSW.QC.QuantumParser): turns a command's text arguments into its parameter types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace QFSW.QC
{
    public static class QuantumParser
    {
        /// <summary>Strings as they are, enums by name or number (any case), bools, and numbers in the invariant culture.</summary>
        internal static object Parse(string value, Type type)
        {
            try
            {
                if (type == typeof(string))
                {
                    return value;
                }
                if (type.IsEnum)
                {
                    return Enum.Parse(type, value, true);
                }
                if (type == typeof(bool))
                {
                    return bool.Parse(value);
                }
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is ArgumentException || ex is OverflowException)
            {
                throw new ArgumentException($"Cannot parse '{value}' as {type.Name}.", ex);
            }
        }
    }
}

namespace QFSW.QC.Utilities
{
    internal static class TextProcessing
    {
        /// <summary>Splits a command line at white space; text in double quotes stays one token, without its quotes.</summary>
        internal static List<string> SplitTokens(string text)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            bool started = false;
            foreach (char c in text ?? string.Empty)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    started = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (started)
                    {
                        tokens.Add(current.ToString());
                        current.Clear();
                        started = false;
                    }
                }
                else
                {
                    current.Append(c);
                    started = true;
                }
            }
            if (started)
            {
                tokens.Add(current.ToString());
            }
            return tokens;
        }
    }
}
