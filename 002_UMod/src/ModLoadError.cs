/*
 * Lists the outcomes a mod load can report, from NoError through streaming, path, resource,
 * version and security failures.
 */
namespace UMod
{
  public enum ModLoadError
  {
    NoError, UnknownError,
    LocalStreamingFailed, RemoteStreamingFailed,
    InvalidMod, InvalidPath, ModNotFound, MissingResources, MissingReferences,
    UModVersionIncompatibility, UModGameIncompatibility, UnityVersionIncompatibility,
    SecurityError
  }
}
