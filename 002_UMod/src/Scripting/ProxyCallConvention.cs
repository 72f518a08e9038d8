/*
 * Names which calling form a proxied member takes: a standard method, a Unity coroutine, or Any.
 */
namespace UMod.Scripting
{
  public enum ProxyCallConvention
  {
    StandardMethod,
    UnityCoroutine,
    Any
  }
}
