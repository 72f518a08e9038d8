// Stand-in for Unity.Collections.Allocator: the native memory lifetimes a buffer is made with (managed memory here).
namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }
}
