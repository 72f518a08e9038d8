/*
 * Exposes an object's members for reading and writing by name through a string indexer.
 */
using UMod.Shared;

namespace UMod.Scripting
{
  public interface IScriptMemberProxy
  {
    object this[string name] { get; set; }
  }
}
