namespace UMod
{
  public enum ModLoadStatus
  {
    /// <summary>
    /// Mod has not been loaded yet
    /// </summary>
    NotLoaded,
    /// <summary>
    /// Mod is being downloaded
    /// </summary>
    DownloadingInProgress,
    /// <summary>
    /// Mod is being loaded
    /// </summary>
    LoadingInProgress,
    /// <summary>
    /// Mod has completed loading
    /// </summary>
    LoadingComplete
  }
}
