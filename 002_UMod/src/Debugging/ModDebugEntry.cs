/*
 * Holds one mod's debug log message together with its time, fade flag and alpha.
 */
namespace UMod.Debugging
{
  internal struct ModDebugEntry
  {
    public bool isFading;
    public float alpha;
    public float time;
    public IModNameInfo mod;
    public ModDebugLogMessage msg;
  }
}
