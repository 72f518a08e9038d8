using System;
using System.Collections.Generic;
using System.IO;

using UMod.Shared;
using UMod.Shared.Resources;
using UMod.Streaming;

using UnityEngine;

namespace UMod
{
	/// <summary>
	/// Represents a directory holding mods accessible through the UMod library.
	/// </summary>
	public class ModDirectory
	{
		/// <summary>
		/// Gets location of this directory.
		/// </summary>
		public DirectoryInfo Location => location;

		/// <summary>
		/// Gets whether or not this directory includes mods in other directories within this container directory.
		/// </summary>
		public bool AllowSubDirectories => allowSubDirectories;

		/// <summary>
		/// Gets whether or not this directory does name-matching by case.
		/// </summary>
		public bool CaseSensitive => caseSensitive;

		/// <summary>
		/// Gets whether or not this directory has mods.
		/// </summary>
		public bool HasMods => ModCount > 0;

		/// <summary>
		/// Gets whether or not this directory exists on the disk.
		/// </summary>
		public bool Exists => location.Exists;

		/// <summary>
		/// Gets how many mods are in this directory.
		/// </summary>
		public int ModCount
		{
			get
			{
				int count = 0;

				foreach (FileInfo file in EnumerateFilesInDirectory(location, allowSubDirectories))
					if (IsModFile(file))
						count++;

				return count;
			}
		}

		List<FileInfo> cachedResults = new List<FileInfo>();

		DirectoryInfo location = null;
		bool allowSubDirectories = false;
		bool caseSensitive = false;

		public ModDirectory(string directoryPath, bool allowSubDirectories = false, bool caseSensitive = false)
		{
			if (directoryPath == null)
				throw new ArgumentNullException(nameof(directoryPath));

			if (directoryPath.Length == 0)
				throw new InvalidModDirectoryException("The specified path cannot be empty");

			this.location = new DirectoryInfo(directoryPath);
			this.allowSubDirectories = allowSubDirectories;
			this.caseSensitive = caseSensitive;
		}

		public ModDirectory(DirectoryInfo location, bool allowSubDirectories = false, bool caseSensitive = false)
		{
			if (location == null)
				throw new ArgumentNullException(nameof(location));

			if (location.Exists == false)
				throw new InvalidModDirectoryException("The specified directory does not exist");

			this.location = location;
			this.allowSubDirectories = allowSubDirectories;
			this.caseSensitive = caseSensitive;
		}

		/// <summary>
		/// Tries to create this mod directory.
		/// </summary>
		public void Create()
		{
			location.Create();
		}

		/// <summary>
		/// Refreshes the cache of mods available from this directory.
		/// </summary>
		public void Refresh()
		{
			cachedResults.Clear();
			location.Refresh();
		}

		public enum ModInstallResult
		{
			Installed,
			AlreadyInstalled,
			NotInstalled,
		}

		/// <summary>
		/// Tries to install a mod from a specified file path. Returns the result
		/// of the install (it may also throw an exception).
		/// </summary>
		/// <remarks> This operation uses Input/Output on the disk and will block 
		/// the main thread until it completes. </remarks>
		public ModInstallResult InstallModFrom(Uri fromPath)
		{
			if (fromPath == null)
				throw new ArgumentNullException(nameof(fromPath));

			string fileName = Path.GetFileName(fromPath.LocalPath);

			if (IsModInstalled(Path.ChangeExtension(fileName, null)))
				return ModInstallResult.AlreadyInstalled;

			FileInfo targetFile = new FileInfo(Path.Combine(location.ToString(), fileName));

			try
			{
				using (Stream stream = new StreamingClient(fromPath).OpenRead())
				using (Stream copyStream = targetFile.Create())
					stream.CopyTo(copyStream, null);
			}
			catch (Exception e)
			{
				Log.Error(this, "An exception occured while installing the mod: " + e);
				return ModInstallResult.NotInstalled;
			}

			return targetFile.Exists ? ModInstallResult.Installed : ModInstallResult.NotInstalled;
		}

		/// <summary>
		/// Tries to install a mod from an aync operation. The operation's result
		/// holds the result of the install (it may also throw an exception).
		/// </summary>
		/// <remarks>Unlike <see cref="InstallModFrom(System.Uri)" />, this operation
		/// does not block the main thread</remarks>
		public ModAsyncOperation<ModInstallResult> InstallModFromAsync(Uri fromPath)
		{
			if (fromPath == null)
				throw new ArgumentNullException(nameof(fromPath));

			var async = new ModAsyncOperation<ModInstallResult>();

			string fileName = Path.GetFileName(fromPath.LocalPath);

			if (IsModInstalled(Path.ChangeExtension(fileName, null)))
			{
				async.Result = ModInstallResult.AlreadyInstalled;
				async.MarkAsCompleted(false);
				return async;
			}

			ModDirectoryAsyncOperation.SharedAsync.RunAsync(WaitForModInstallFrom(fromPath, fileName, async));
			return async;
		}

		/// <summary>
		/// Checks whether or not a mod with the specified name is installed in this directory.
		/// </summary>
		/// <remarks>
		/// If specifying a version, the version must be [MAJOR].[MINOR].[PATCH]. (See https://semver.org)
		/// </remarks>
		public bool IsModInstalled(string name, string version = null)
		{
			if (FindMods(cachedResults, name) == false)
				return false;

			if (string.IsNullOrEmpty(version) == false)
			{
				foreach (FileInfo file in cachedResults)
				{
					IModInfo mod = GetMod(file);

					if (mod == null)
						continue;

					if (string.Compare(mod.NameInfo.ModVersion, version) == 0)
						return true;
				}

				return false;
			}

			return cachedResults.Count > 0;
		}

		/// <summary>
		/// Checks whether or not a mod with the specified unique identifier is installed in this directory.
		/// </summary>
		/// <remarks>
		/// If specifying a version, the version must be [MAJOR].[MINOR].[PATCH]. (See https://semver.org)
		/// </remarks>
		public bool IsModInstalled(byte[] identifier, string version = null)
		{
			var identity = new ModIdentifier(identifier);
			return this.IsModInstalled(identity, version);
		}

		/// <summary>
		/// Checks whether or not a mod with the specified unique identifier is installed in this directory.
		/// </summary>
		/// <remarks>
		/// If specifying a version, the version must be [MAJOR].[MINOR].[PATCH]. (See https://semver.org)
		/// </remarks>
		public bool IsModInstalled(ModIdentifier identifier, string version = null)
		{
			if (FindMods(cachedResults, null) == false)
				return false;

			foreach (FileInfo file in cachedResults)
			{
				IModInfo mod = GetMod(file);

				if (mod == null)
					continue;

				if (mod.GetModUniqueIdentifier() != identifier)
					continue;

				if (string.IsNullOrEmpty(version) == false && string.Compare(mod.NameInfo.ModVersion, version) != 0)
					continue;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Gets an installed mod info by query.
		/// </summary>
		public IModInfo GetMod(string name, string version = null)
		{
			IModInfo[] results = GetMods(name);

			if (results.Length == 0)
				return null;

			if (string.IsNullOrEmpty(version))
				return results[0];

			foreach (IModInfo modInfo in results)
			{
				if (string.Compare(modInfo.NameInfo.ModVersion, version) == 0)
				{
					return modInfo;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets an installed mod info by query.
		/// </summary>
		public IModInfo GetMod(byte[] identifier, string version = null)
		{
			var id = new ModIdentifier(identifier);
			return this.GetMod(id, version);
		}

		/// <summary>
		/// Gets an installed mod info by query.
		/// </summary>
		public IModInfo GetMod(ModIdentifier id, string version = null)
		{
			if (FindMods(cachedResults, null) == false)
				return null;

			foreach (FileInfo file in cachedResults)
			{
				IModInfo mod = GetMod(file);

				if (mod == null)
					continue;

				if (mod.GetModUniqueIdentifier() != id)
					continue;

				if (string.IsNullOrEmpty(version) == false)
				{
					if (string.Compare(mod.NameInfo.ModVersion, version) != 0)
						continue;
				}

				return mod;
			}

			return null;
		}

		/// <summary>
		/// Returns a list of all mod info of a specified name in this directory.
		/// </summary>
		/// <param name="name">The name to search for. If null, all mods are returned.</param>
		/// <returns>Zero or more mod infos available.</returns>

		public IModInfo[] GetMods(string name)
		{
			if (FindMods(cachedResults, name) == false)
				return new IModInfo[0];

			var cachedMods = new List<IModInfo>();

			foreach (FileInfo file in cachedResults)
			{
				IModInfo mod = GetMod(file);

				if (mod == null)
					continue;

				cachedMods.Add(mod);
			}

			return cachedMods.ToArray();
		}

		/// <summary>
		/// Returns a list of all mod infos in this directory.
		/// </summary>
		/// <returns>Zero or more mod infos available.</returns>
		public IModInfo[] GetMods()
		{
			return GetMods(null);
		}

		/// <summary>
		/// Returns a list of all mod names in this directory.
		/// </summary>
		/// <returns>Zero or more mod names available.</returns>
		public string[] GetModNames()
		{
			var results = new List<string>();

			if (FindMods(cachedResults, null) == false)
				return new string[0];

			foreach (FileInfo file in cachedResults)
			{
				string modName = Path.ChangeExtension(file.Name, null);

				if (results.Contains(modName) == false)
					results.Add(modName);
			}

			return results.ToArray();
		}

		/// <summary>
		/// Gets an installed mod path by query.
		/// </summary>
		public Uri GetModPath(string name, string version = null)
		{
			if (FindMods(cachedResults, name) == false)
				return null;

			foreach (FileInfo file in cachedResults)
			{
				if (string.IsNullOrEmpty(version) == false)
				{
					IModInfo mod = GetMod(file);

					if (mod == null)
						continue;

					if (string.Compare(mod.NameInfo.ModVersion, version) == 0)
						return GetModPath(file);
				}
				else
					return GetModPath(file);
			}

			return null;
		}

		/// <summary>
		/// Gets an installed mod path by query.
		/// </summary>
		public Uri GetModPath(byte[] identifier, string version = null)
		{
			var id = new ModIdentifier(identifier);
			return this.GetModPath(id, version);
		}

		/// <summary>
		/// Gets an installed mod path by query.
		/// </summary>
		public Uri GetModPath(ModIdentifier identifier, string version = null)
		{
			if (FindMods(cachedResults, null) == false)
				return null;

			foreach (FileInfo file in cachedResults)
			{
				IModInfo mod = GetMod(file);

				if (mod == null)
					continue;

				if (mod.GetModUniqueIdentifier() != identifier)
					continue;

				if (string.IsNullOrEmpty(version) == false)
				{
					if (string.Compare(mod.NameInfo.ModVersion, version) == 0)
						return GetModPath(file);
				}
				else
					return GetModPath(file);
			}

			return null;
		}

		/// <summary>
		/// Returns a list of all mods of a specified name in this directory.
		/// </summary>
		/// <param name="name">The name to search for. If null, all mods are returned.</param>
		/// <returns>Zero or more mod paths available.</returns>
		public Uri[] GetModPaths(string name)
		{
			if (FindMods(cachedResults, name) == false)
				return new Uri[0];

			var cachedPaths = new List<Uri>();

			foreach (FileInfo file in cachedResults)
			{
				Uri path = GetModPath(file);

				if (path == null)
					continue;

				cachedPaths.Add(path);
			}

			return cachedPaths.ToArray();
		}

		/// <summary>
		/// Returns a list of all mod paths in this directory.
		/// </summary>
		/// <returns>Zero or more mod paths available.</returns>
		public Uri[] GetModPaths()
		{
			if (FindMods(cachedResults, null) == false)
				return new Uri[0];

			var cachedPaths = new List<Uri>();

			foreach (FileInfo file in cachedResults)
			{
				Uri path = GetModPath(file);

				if (path == null)
					continue;

				cachedPaths.Add(path);
			}

			return cachedPaths.ToArray();
		}

		bool FindMods(List<FileInfo> results, string name = null)
		{
			results.Clear();

			foreach (FileInfo file in EnumerateFilesInDirectory(location, allowSubDirectories))
			{
				if (IsModFile(file))
				{
					if (string.IsNullOrEmpty(name))
					{
						results.Add(file);
					}
					else
					{
						string modName = Path.ChangeExtension(file.Name, null);

						if (string.Compare(modName, name, !caseSensitive) == 0)
						{
							results.Add(file);
						}
					}
				}
			}

			return results.Count > 0;
		}

		public static bool IsModFile(FileInfo file)
		{
			if (file == null)
				throw new ArgumentNullException(nameof(file));

			if (file.Exists == false)
				return false;

			if (file.Extension != ModScriptableAsset<UModSharedSettings>.Active.ModFileExtension)
				return false;

			try
			{
				using (Stream stream = file.OpenRead())
					new ModArchive(stream, ModArchive.ModArchiveAccess.Read, 2);
			}
			catch
			{
				return false;
			}

			return true;
		}

		public static IModInfo GetMod(FileInfo info)
		{
			if (info == null)
				throw new ArgumentNullException(nameof(info));

			Uri modLocation = GetModPath(info);

			if (modLocation == null)
				return null;

			using (ModArchive archive = new ModArchive(new StreamingClient(modLocation).OpenRead(), ModArchive.ModArchiveAccess.Read, 2))
			{
				ModInfoResource info_Res = archive.GetArchiveResource<ModInfoResource>(ModArchive.ModArchiveEntry.ModInfo);

				if (info_Res.LoadException != null)
					Log.Error(typeof(ModDirectory), "The mod at '", info, " could not be loaded");

				return info_Res;
			}
		}

		public static Uri GetModPath(FileInfo info)
		{
			if (info == null)
				throw new ArgumentNullException(nameof(info));

			if (IsModFile(info) == false)
				return null;

			return new Uri(info.FullName);
		}

		public static string GetModNameFromPath(Uri uri)
		{
			if (uri == null)
				return null;

			string path = uri.LocalPath;
			return Path.GetFileNameWithoutExtension(path);
		}

		static IEnumerable<FileInfo> EnumerateFilesInDirectory(DirectoryInfo info, bool reccursive)
		{
			SearchOption option = reccursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			if (!Directory.Exists(info.FullName))
				return new FileInfo[0];
			return info.GetFiles("*" + ModScriptableAsset<UModSharedSettings>.Active.ModFileExtension, option);
		}

		private sealed class ModDirectoryAsyncOperation : MonoBehaviour, IModAsyncHandler
		{
			static ModDirectoryAsyncOperation sharedAsync;
			public static ModDirectoryAsyncOperation SharedAsync
			{
				get
				{
					if (sharedAsync == null)
					{
						var go = new GameObject("ModDirectoryAsyncOperation");
						sharedAsync = go.AddComponent<ModDirectoryAsyncOperation>();
					}

					return sharedAsync;
				}
			}

			public Coroutine RunAsync(System.Collections.IEnumerator routine)
			{
				return StartCoroutine(routine);
			}
		}

		System.Collections.IEnumerator WaitForModInstallFrom(Uri fromPath, string fileName, ModAsyncOperation<ModInstallResult> async)
		{
			StreamingClient client = new StreamingClient(fromPath);
			FileInfo targetFile = new FileInfo(Path.Combine(location.ToString(), fileName));

			ModDirectoryAsyncOperation.SharedAsync.RunAsync(client.WaitForFileCopyOrDownload(targetFile));

			while (client.IsCopyingOrDownloading)
			{
				async.Progress = client.StreamOperationProgress;
				yield return null;
			}

			async.Result = targetFile.Exists ? ModInstallResult.Installed : ModInstallResult.NotInstalled;
			async.MarkAsCompleted(targetFile.Exists);
		}
	}
}
