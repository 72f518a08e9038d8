// Stand-in for Code Stage Anti-Cheat's obscured string (CodeStage.AntiCheat.ObscuredTypes): the game's hidden strings are not decoded here.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredString
    {
        /// <summary>No decoder is provided: the game's hidden strings stay hidden.</summary>
        public static string Decrypt(char[] value, char[] key)
        {
            throw new NotSupportedException("Obscured strings are not decoded by this stand-in.");
        }
    }
}
