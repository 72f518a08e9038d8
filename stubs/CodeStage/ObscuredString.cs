// Stand-in for Code Stage Anti-Cheat's obscured string (CodeStage.AntiCheat.ObscuredTypes): the game's hidden strings are not decoded here.
namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredString
    {
        /// <summary>No decoder is provided: the game's hidden strings stay hidden, and no text comes back.</summary>
        public static string Decrypt(char[] value, char[] key)
        {
            return string.Empty;
        }
    }
}
