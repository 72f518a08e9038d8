using System;

namespace UMod.Debugging
{
  /// <summary>
  /// Message type for ModDebug log entries
  /// </summary>
  [Serializable]
  public enum ModDebugLogType
  {
    /// <summary>
    /// Generic message
    /// </summary>
    Message,
    /// <summary>
    /// Warning message
    /// </summary>
    Warning,
    /// <summary>
    /// Error message
    /// </summary>
    Error,
    /// <summary>
    /// Exception message
    /// </summary>
    Exception,
  }
}
