using System;
using System.Collections;
using System.IO;
using System.IO.Compression;

namespace UMod.Shared.Resources
{
    /// <summary>
    /// Reads a .mod file: a zip archive whose entries are named after <see cref="ModArchiveEntry"/>.
    /// ModInfo (JSON) is required. SharedAssets and SceneAssets hold asset bundles, their *Meta
    /// entries the bundle's folder and asset paths (JSON), AssemblyInfo lists the script
    /// assemblies (JSON) stored as further entries, and GameAssetReferences lists one game asset
    /// GUID per line.
    /// </summary>
    public sealed class ModArchive : IDisposable
    {
        public enum ModArchiveEntry
        {
            ModInfo,
            SharedAssets,
            SharedAssetsMeta,
            SceneAssets,
            SceneAssetsMeta,
            AssemblyInfo,
            GameAssetReferences
        }

        public enum ModArchiveAccess
        {
            Read,
            Write
        }

        private readonly ZipArchive archive;

        public ModArchive(Stream stream) : this(stream, ModArchiveAccess.Read, 0)
        {
        }

        /// <summary>
        /// Throws when the stream is not a mod: not a zip archive, or one without a ModInfo entry.
        /// The archive is only read; the access and format version are accepted as given.
        /// </summary>
        public ModArchive(Stream stream, ModArchiveAccess access, int formatVersion)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            archive = new ZipArchive(stream, ZipArchiveMode.Read, false);

            if (archive.GetEntry(ModArchiveEntry.ModInfo.ToString()) == null)
            {
                archive.Dispose();
                throw new ModFormatException("The archive has no mod info entry");
            }
        }

        /// <summary>
        /// Reads an entry, or returns null when the mod has no such entry. A damaged entry gives a
        /// resource whose LoadException tells what went wrong.
        /// </summary>
        public T GetArchiveResource<T>(ModArchiveEntry entry) where T : ModArchiveResource, new()
        {
            if (archive.GetEntry(entry.ToString()) == null)
                return null;

            T resource = new T();
            resource.Read(this, entry.ToString());
            return resource;
        }

        /// <summary>
        /// Reads an entry into the given resource (a new one if null) and reports progress; sets
        /// the resource to null at once when the mod has no such entry.
        /// </summary>
        public IEnumerator GetArchiveResourceAsync<T>(ModArchiveEntry entry, ref T resource, IModAsyncHandler asyncHandler, Action<float> progress) where T : ModArchiveResource, new()
        {
            if (archive.GetEntry(entry.ToString()) == null)
            {
                resource = null;
            }
            else
            {
                if (resource == null)
                    resource = new T();

                resource.Read(this, entry.ToString());
            }

            progress?.Invoke(1f);
            return new object[0].GetEnumerator();
        }

        /// <summary>
        /// True for exceptions that mean the mod file is damaged rather than that loading failed.
        /// </summary>
        public static bool IsArchiveException(Exception e)
        {
            return e is InvalidDataException || e is EndOfStreamException || e is ModFormatException || e is Newtonsoft.Json.JsonException;
        }

        public void Dispose()
        {
            archive.Dispose();
        }

        /// <summary>
        /// The bytes of an entry, or null when there is none.
        /// </summary>
        internal byte[] ReadEntry(string name)
        {
            ZipArchiveEntry entry = archive.GetEntry(name);

            if (entry == null)
                return null;

            using (Stream input = entry.Open())
            using (MemoryStream output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
