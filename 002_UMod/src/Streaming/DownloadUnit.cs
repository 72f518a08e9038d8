using System;

namespace UMod.Streaming
{
  /// <summary>
  /// Byte unit for download progress
  /// </summary>
  [Serializable]
  public enum DownloadUnit
  {
    Bytes,
    KiloBytes,
    MegaBytes
  }
}
