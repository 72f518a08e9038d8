/*
 * Pairs a value boxed as object with a tag naming its type: int, float, bool or string.
 */
using System;

namespace UMod.Bridge
{
  enum ModPersistentType : byte
  {
    Int,
    Float,
    Bool,
    String
  }

  struct ModPersistentValue
  {
    public ModPersistentType type;
    public object value;
  }
}
