using System;
using System.Collections.Generic;

using UMod.Bridge;
using UMod.Debugging;
using UMod.Shared;
using UMod.Shared.Resources;

using UnityEngine;

namespace UMod
{
	/// <summary>
	/// Represents the auto-generated context around a ModHost in which it does all internal business.
	/// </summary>
	internal sealed class ModContext : IDisposable
	{
		/// <summary>
		/// Gets a ModHost representing what owns this context.
		/// </summary>
		public ModHost Owner => owner;

		/// <summary>
		/// Gets a address to the physical location containing the mod binary data.
		/// </summary>
		public Uri Path => path;

		/// <summary>
		/// Gets the identity of the current mod.
		/// </summary>
		/// <remarks>
		/// The setter is internal because to set a custom identity
		/// could break stability and security for the mod holding this context.
		/// </remarks>
		public ModIdentity Identity
		{
			get => identity;
			internal set => identity = value;
		}

		/// <summary>
		/// Gets an interface of the <see cref="ModHost"/> hosting this this context.
		/// </summary>
		public IModHost Host => owner;

		/// <summary>
		/// Gets an interface to the assets contained within this mod.
		/// </summary>
		/// <seealso cref="IModAssets"/> 
		public IModAssets Assets => assets;

		/// <summary>
		/// Gets an interface to the available shared assets.
		/// </summary>
		/// <seealso cref="IModAssets"/> 
		public IModAssets SharedAssets => sharedAssets;

		/// <summary>
		/// Gets an interface to the scenes contained within this mod.
		/// </summary>
		/// <seealso cref="IModScenes"/> 
		public IModScenes Scenes => scenes;

		/// <summary>
		///  Gets an interface to the available shared scenes.
		/// </summary>
		/// <seealso cref="IModScenes"/> 
		public IModScenes SharedScenes => sharedScenes;

		/// <summary>
		/// Gets an interface to this mod's security handler.
		/// </summary>
		/// <seealso cref="IModSecurity"/> 
		public IModSecurity Security => security;

		/// <summary>
		/// Gets an accessor to this mod's persistent data.
		/// </summary>
		/// <seealso cref="ModPersistentData"/>
		public ModPersistentData PersistentData => persistentData;

		/// <summary>
		/// Gets a handler when debugging this mod using the debugger.
		/// </summary>
		public ModDebugHandler Debug => debug;

		ModHost owner = null;
		Uri path = null;
		ModIdentity identity = null;
		Bridge.ModAssets assets = null;
		ModSharedAssets sharedAssets = null;
		ModScenes scenes = null;
		ModScenesBridge sharedScenes = null;
		ScriptSecurityHandler security = null;
		ModPersistentData persistentData = null;
		ModDebugHandler debug = null;

		public ModContext(ModHost host, Uri path)
		{
			owner = host;
			this.path = path;
			security = new ScriptSecurityHandler();
			persistentData = new ModPersistentData();
		}

		public void CreateDebugHandler(IModNameInfo name)
		{
			debug = new ModDebugHandler(name);
		}

		public void InitializeAssets(List<ModHost> hostDependencies, ModBundleResource resource)
		{
			AssetBundle bundle = null;
			string modFolderLocation = null;
			string[] metaPaths = null;

			if (resource != null)
			{
				bundle = resource.Bundle;

				if (resource.Meta != null)
				{
					modFolderLocation = resource.Meta.RelativeModFolderPath;
					metaPaths = new string[resource.Meta.BundleMetaPaths.Count];

					for (int i = 0; i < metaPaths.Length; i++)
						metaPaths[i] = resource.Meta.BundleMetaPaths[i];
				}
			}

			// Initialize regular local assets
			assets = new Bridge.ModAssets(owner, bundle, modFolderLocation, metaPaths);

			// Initialize shared local asset accessor
			var sharedAccessors = new List<IModAssets>();
			sharedAccessors.Add(assets);

			foreach (ModHost dependency in hostDependencies)
				sharedAccessors.Add(dependency.SharedAssets);

			sharedAssets = new ModSharedAssets(sharedAccessors.ToArray());
		}

		public void InitializeScenes(List<ModHost> hostDependencies, ModBundleResource resource)
		{
			AssetBundle bundle = null;
			string modFolderLocation = null;
			string[] metaPaths = null;

			if (resource != null)
			{
				bundle = resource.Bundle;

				if (resource?.Meta != null)
				{
					modFolderLocation = resource.Meta.RelativeModFolderPath;
					metaPaths = new string[resource.Meta.BundleMetaPaths.Count];

					for (int i = 0; i < metaPaths.Length; i++)
						metaPaths[i] = resource.Meta.BundleMetaPaths[i];
				}
			}

			// Initialize regular local scenes
			scenes = new ModScenes(owner, bundle, modFolderLocation, metaPaths);

			// Initialize shared local scene accessor
			var sharedAccessors = new List<IModScenes>();
			sharedAccessors.Add(scenes);

			foreach (ModHost dependency in hostDependencies)
				sharedAccessors.Add(dependency.SharedScenes);

			sharedScenes = new ModSharedScenes(sharedAccessors.ToArray());
		}

		public void Dispose()
		{
			assets?.Dispose();
			scenes?.Dispose();

			owner = null;
			path = null;
			identity = null;
			assets = null;
			sharedAssets = null;
			scenes = null;
			sharedScenes = null;
			security = null;
		}
	}
}
