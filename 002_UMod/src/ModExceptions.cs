using System;

namespace UMod
{
    /// <summary>
    /// Thrown when a mod is used before it is loaded, or after it was unloaded.
    /// </summary>
    public class ModNotLoadedException : Exception
    {
        public ModNotLoadedException() : base("The mod is not loaded") { }

        public ModNotLoadedException(string message) : base(message) { }
    }

    /// <summary>
    /// Thrown when a loaded mod is used before it is activated.
    /// </summary>
    public class ModNotActivatedException : Exception
    {
        public ModNotActivatedException() : base("The mod is loaded but has not been activated") { }
    }

    /// <summary>
    /// Thrown when a mod cannot be loaded here, for example on an unsupported platform.
    /// </summary>
    public class ModNotSupportedException : Exception
    {
        public ModNotSupportedException(string message) : base(message) { }
    }

    /// <summary>
    /// Thrown when a mod file is not in the mod format or a part of it is damaged.
    /// </summary>
    public class ModFormatException : Exception
    {
        public ModFormatException(string message) : base(message) { }
    }

    /// <summary>
    /// Thrown when a mod directory cannot be used.
    /// </summary>
    public class InvalidModDirectoryException : Exception
    {
        public InvalidModDirectoryException(string message) : base(message) { }
    }
}
