using System;

namespace UMod.Debugging
{
  /// <summary>
  /// Interface for enabling a custom debug message drawer
  /// </summary>
  public interface IModDebugReceiver
  {
    /// <summary>
    /// Called whenever a debug log is received
    /// </summary>
    /// <param name="logTime">Local time the log was received</param>
    /// <param name="mod">The mod's info</param>
    /// <param name="type">The message entry type</param>
    /// <param name="msg">The log message</param>
    void OnModDebugLog(DateTime logTime, IModNameInfo mod, ModDebugLogType type, ModDebugLogMessage msg);
  }
}
