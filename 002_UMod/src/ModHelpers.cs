using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace UMod
{
    /// <summary>
    /// Raises the library's events. A missing handler is skipped, and an exception thrown by a
    /// handler is logged so that it cannot stop a load or unload half way.
    /// </summary>
    internal static class ModEvent
    {
        public static void Invoke(Action action)
        {
            try { action?.Invoke(); }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
        }

        public static void Invoke<T>(Action<T> action, T arg)
        {
            try { action?.Invoke(arg); }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
        }

        public static TR Invoke<TR, TA>(Func<TA, TR> func, TA arg)
        {
            try { return func != null ? func(arg) : default(TR); }
            catch (Exception e) { UnityEngine.Debug.LogException(e); return default(TR); }
        }
    }

    /// <summary>
    /// Names of the files the library keeps beside mods.
    /// </summary>
    internal static class ModFiles
    {
        /// <summary>
        /// Stands for the mod path in the command line format, as in "+mod=$(PATH)".
        /// </summary>
        public const string modCommandLineMacro = "$(PATH)";

        public static string GetPersistentDataFileForMod(string modName)
        {
            return modName + ".dat";
        }
    }

    internal static class ModPlatform
    {
        /// <summary>
        /// Mods load on every platform this build runs on.
        /// </summary>
        public static bool CurrentPlatformSupported()
        {
            return true;
        }
    }

    /// <summary>
    /// Switches for working on the library itself.
    /// </summary>
    internal static class UModDev
    {
        public static bool skipGameLockingChecks = false;
    }

    /// <summary>
    /// A class whose virtual messages a mod may receive.
    /// </summary>
    public class ModInherit
    {
    }

    internal static class ArrayUtil
    {
        public static void RemoveAt<T>(ref T[] array, int index)
        {
            if (index < 0 || index >= array.Length)
                return;
            T[] result = new T[array.Length - 1];
            Array.Copy(array, 0, result, 0, index);
            Array.Copy(array, index + 1, result, index, array.Length - index - 1);
            array = result;
        }
    }

    internal static class StreamExtensions
    {
        /// <summary>
        /// Copies the stream, reporting the bytes copied so far after each chunk.
        /// </summary>
        public static void CopyTo(this Stream from, Stream to, Action<long> progress)
        {
            IEnumerator copy = CopyToAsync(from, to, progress, 16);
            while (copy.MoveNext())
            {
            }
        }

        /// <summary>
        /// Copies the stream in chunks of the given size in KiB, one chunk per step, reporting the
        /// bytes copied so far after each chunk.
        /// </summary>
        public static IEnumerator CopyToAsync(Stream from, Stream to, Action<long> progress, int chunkKiloBytes)
        {
            byte[] buffer = new byte[chunkKiloBytes * 1024];
            long total = 0;
            int read;
            while ((read = from.Read(buffer, 0, buffer.Length)) > 0)
            {
                to.Write(buffer, 0, read);
                total += read;
                progress?.Invoke(total);
                yield return null;
            }
        }
    }

    internal static class TimeSpanExtensions
    {
        /// <summary>
        /// "850ms", "12.40s" or "3m 05s".
        /// </summary>
        public static string TimeSpanToShortString(this TimeSpan span)
        {
            if (span.TotalSeconds < 1)
                return string.Format("{0}ms", (int)span.TotalMilliseconds);
            if (span.TotalMinutes < 1)
                return string.Format("{0:0.00}s", span.TotalSeconds);
            return string.Format("{0}m {1:00}s", (int)span.TotalMinutes, span.Seconds);
        }
    }

    /// <summary>
    /// Marks a game object as made by a mod, so that unloading the mod can destroy it.
    /// </summary>
    public sealed class ModObjectIdentity : MonoBehaviour
    {
        public ModIdentity ModIdentity { get; set; }
    }

    /// <summary>
    /// The asset the mod tools put in every bundle they build.
    /// </summary>
    public sealed class UModBundleAsset : ScriptableObject
    {
    }
}
