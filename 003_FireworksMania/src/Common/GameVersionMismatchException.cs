using System;

namespace FireworksMania.Common
{
    /// <summary>
    /// Thrown when the game version of a host differs from the local one.
    /// </summary>
    public class GameVersionMismatchException : Exception
    {
        public GameVersionMismatchException(string gameVersion)
            : base($"Game version mismatch, host game version '{gameVersion}'")
        {
            MismatchGameVersion = gameVersion;
        }

        public string MismatchGameVersion { get; }
    }
}
