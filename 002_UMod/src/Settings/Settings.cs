namespace UMod.Settings
{
	using Moddable;
	using System.Collections.Generic;
	using JSON = UnityEngine.JsonUtility;
	using UnityEngine;
	
	[System.Serializable]
	public sealed class AssetData
	{
		public Object value;

		public string lookupName = "";

		public AssetData() { }

		public AssetData(Object value)
		{
			this.value = value;
			this.lookupName = value.name;
		}
	}

	/// <summary>
	/// Asset settings used during game-time.
	/// </summary>
	[System.Serializable]
	public sealed class AssetSettings
	{
		[SerializeField, HideInInspector]
		internal bool editorPrefabsExpanded = false;
		[SerializeField, HideInInspector]
		internal bool editorMaterialsExpanded = false;
		
		/// <summary>
		/// Allow asset sharing with mods.
		/// </summary>
		public bool allowAssetSharing = true;
		public List<AssetData> materialAssets = new List<AssetData>();
		public List<AssetData> prefabAssets = new List<AssetData>();

	    /// <summary>
		/// Adds a prefab asset to be shared with mods.
		/// </summary>
		/// <returns>New asset.</returns>
		/// <param name="value">Asset Prefab.</param>
		internal AssetData AddPrefabAsset(Object value)
		{
			var data = new AssetData(value);

			prefabAssets.Add(data);

			return data;
		}
		
		/// <summary>
		/// Adds a material asset to be shared with mods.
		/// </summary>
		/// <returns>New asset.</returns>
		/// <param name="value">Material asset.</param>
		internal AssetData AddMaterialAsset(Object value)
		{
			var data = new AssetData(value);
			
			materialAssets.Add(data);

			return data;
		}
		
		/// <summary>
		/// Removes a prefab asset.
		/// </summary>
		/// <param name="data">AssetData object</param>
		internal void RemovePrefabAsset(AssetData data)
		{
			if (prefabAssets.Contains(data))
				prefabAssets.Remove(data);
		}

		/// <summary>
		/// Removes a material asset.
		/// </summary>
		/// <param name="data">AssetData object</param>
		internal void RemoveMaterialAsset(AssetData data)
		{
			if (materialAssets.Contains(data))
				materialAssets.Remove(data);
		}

		/// <summary>
		/// Finds a particular prefab asset by string name.
		/// </summary>
		/// <returns>The prefab asset.</returns>
		/// <param name="name">Name to lookup with.</param>
		internal GameObject FindPrefabAsset(string name)
		{
			foreach (var prefab in prefabAssets)
			{
				if (prefab.lookupName == name)
					return prefab.value as GameObject;
			}
			
			return null;
		}
		
		/// <summary>
		/// Finds a particular material asset by string name.
		/// </summary>
		/// <returns>The material asset.</returns>
		/// <param name="name">Name to lookup with.</param>
		internal Material FindMaterialAsset(string name)
		{
			foreach (var material in materialAssets)
			{
				if (material.lookupName == name)
					return material.value as Material;
			}

			return null;
		}
	}

	/// <summary>
	/// Moddable settings stored in memory.
	/// </summary>
	[System.Serializable]
	public class ModdableSettings
	{
		[SerializeField, HideInInspector]
		ModdableContent.ModdableConflictBehaviour conflictBehaviour = ModdableContent.ModdableConflictBehaviour.FirstLoaded;
		[SerializeField, HideInInspector]
		ModdableContent.ModdableUnloadBehaviour unloadBehaviour = ModdableContent.ModdableUnloadBehaviour.RevertDefault;
		[SerializeField, HideInInspector]
		bool allowAssetIndexing = true;
		[SerializeField, HideInInspector]
		bool revertContentOnDestroy = true;
	
		/// <summary>
		/// How should the target object behave on a conflict with
		/// other mods for content?
		/// </summary>
		public ModdableContent.ModdableConflictBehaviour ConflictBehaviour
		{
			get
			{
				return conflictBehaviour;
			}
			set
			{
				conflictBehaviour = value;
			}
		}
		
		/// <summary>
		/// How should the target object behave when mods are unloaded?
		/// </summary>
		/// <value>The unload behaviour.</value>
		public ModdableContent.ModdableUnloadBehaviour UnloadBehaviour
		{
			get
			{
				return unloadBehaviour;
			}
			set
			{
				unloadBehaviour = value;
			}
		}
		
		/// <summary>
		/// Allow content asset indexing?
		/// </summary>
		/// <value><c>true</c> if allow asset indexing; otherwise, <c>false</c>.</value>
		public bool AllowAssetIndexing
		{
			get
			{
				return allowAssetIndexing;
			}
			set
			{
				allowAssetIndexing = value;
			}
		}
		
		/// <summary>
		/// Revert to old content when destroyed? Ignores unloadBehaviour if enabled.
		/// </summary>
		/// <value><c>true</c> if revert content on destroy; otherwise, <c>false</c>.</value>
		public bool RevertContentOnDestroy
		{
			get
			{
				return revertContentOnDestroy;
			}
			set
			{
				revertContentOnDestroy = value;
			}
		}
	}
	
	[System.Serializable]
	class ModSettingsJson
	{
		[System.Serializable]
		internal class BaseSetting
		{
			public string name;
		}
		
		[System.Serializable]
		internal class BoolSetting : BaseSetting
		{
			public bool value;
		}
		
		[System.Serializable]
		internal class IntSetting : BaseSetting
		{
			public int value;
		}
		
		[SerializeField]
		internal List<BoolSetting> boolSettings = new List<BoolSetting>();
		
		[SerializeField]
		internal List<BaseSetting> settings = new List<BaseSetting>();
		
		
		public void SaveToJSon(string file)
		{
			System.IO.File.WriteAllText(file, JSON.ToJson(this, true));
		}
	}
	
	/// <summary>
	/// Naming settings for various game objects.
	/// </summary>
	[System.Serializable]
	public sealed class NamingSettings
	{
		public IList<ObjectNamingData> AssetNamingSchemes { get { return assetNamingSchemes; } }
		
		[SerializeField, HideInInspector]
		List<AssetNamingData> overrideAssetTypeNamingScheme = defaultAssetTypeNamingScheme.ConvertAll (d => new AssetNamingData () { moddableAssetType = d.moddableAssetType, moddableAssetName = d.moddableAssetName });

		[SerializeField, HideInInspector]
		List<ObjectNamingData> assetNamingSchemes = new List<ObjectNamingData> ();


		/// <summary>
		/// Gets the object naming scheme. Returns null if unable
		/// to find the naming scheme by moddable object.
		/// </summary>
		/// <returns>The object naming scheme.</returns>
		/// <param name="obj">Moddable Object.</param>
		public ObjectNamingData GetObjectNamingScheme(ModdableObjectReference obj)
		{
			foreach (var namingData in assetNamingSchemes)
			{
				if (namingData.moddableObject.Equals(obj))
				{
					return namingData;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Retrieves an override
		/// name to use on a specific moddable asset naming scheme
		/// when creating new moddable objects.
		/// </summary>
		/// <returns>The override asset type name.</returns>
		/// <param name="assetType">Asset type.</param>
		public string GetOverrideAssetTypeNamingScheme(ModdableContent.ModdableAssetType assetType)
		{
			foreach (var overrideNamingData in overrideAssetTypeNamingScheme)
			{
				if (overrideNamingData.moddableAssetType == assetType)
				{
					return overrideNamingData.moddableAssetName;
				}
			}
			
			return GetDefaultNamingSchemeForAssetType (assetType);
		}
		
		/// <summary>
		/// Sets the override asset type naming scheme.
		/// </summary>
		/// <param name="assetType">Asset type.</param>
		/// <param name="assetName">Asset name.</param>
		public void SetOverrideAssetTypeNamingScheme(ModdableContent.ModdableAssetType assetType, string assetName)
		{
			for (int i = 0; i < overrideAssetTypeNamingScheme.Count; ++i)
			{
				if (overrideAssetTypeNamingScheme[i].moddableAssetType == assetType)
				{
					overrideAssetTypeNamingScheme[i].moddableAssetName = assetName;
					
					return;
				}
			}
		}
		
		/// <summary>
		/// Applies the override asset naming scheme to all managed asset objects.
		/// </summary>
		/// <param name="assetType">Asset type.</param>
		public void ApplyOverrideAssetNamingSchemeToAll(ModdableContent.ModdableAssetType assetType)
		{
			string overrideName = GetOverrideAssetTypeNamingScheme (assetType);
			
			if (string.IsNullOrEmpty (overrideName))
				return;
			
			foreach (var namingData in assetNamingSchemes)
			{
				if (namingData.doNoModify)
					continue;
				
				var assetData = namingData.GetAssetNamingScheme (assetType);
				
				if (assetData != null)
				{
					assetData.moddableAssetName = overrideName;
				}
			}
		}
		
		/// <summary>
		/// Default naming scheme for asset types.
		/// </summary>
		static List<AssetNamingData> defaultAssetTypeNamingScheme;
		
		static NamingSettings ()
		{
			defaultAssetTypeNamingScheme = new List<AssetNamingData> ();
			
			defaultAssetTypeNamingScheme.Add (new AssetNamingData ()
			{
				moddableAssetType = ModdableContent.ModdableAssetType.Material,
				moddableAssetName = "material"
			});
			
			defaultAssetTypeNamingScheme.Add (new AssetNamingData ()
			{
				moddableAssetType = ModdableContent.ModdableAssetType.Texture,
				moddableAssetName = "texture"
			});
			
			defaultAssetTypeNamingScheme.Add (new AssetNamingData ()
			{
				moddableAssetType = ModdableContent.ModdableAssetType.Mesh,
				moddableAssetName = "mesh"
			});
			
			defaultAssetTypeNamingScheme.Add (new AssetNamingData ()
			{
				moddableAssetType = ModdableContent.ModdableAssetType.Model,
				moddableAssetName = "model"
			});
			
			defaultAssetTypeNamingScheme.Add (new AssetNamingData ()
			{
				moddableAssetType = ModdableContent.ModdableAssetType.AnimatorController,
				moddableAssetName = "animator"
			});
		}

		/// <summary>
		/// Object naming data.
		/// This includes moddable object instance id, folder, and naming schemes for various assets.
		/// </summary>
		[System.Serializable]
		public class ObjectNamingData
		{
			/// <summary>
			/// Folder for all managed and indexed assets.
			/// </summary>
			public string assetFolder;
			/// <summary>
			/// Moddable object name that is used by mods to identify the requested
			/// asset to load.
			/// </summary>
			public string objectString;
			/// <summary>
			/// The moddable object.
			/// </summary>
			public ModdableObjectReference moddableObject;
			
			/// <summary>
			/// Gets a particular asset's naming scheme.
			/// </summary>
			/// <returns>The asset naming scheme.</returns>
			/// <param name="moddableAssetType">Moddable asset type.</param>
			public AssetNamingData GetAssetNamingScheme(ModdableContent.ModdableAssetType moddableAssetType)
			{
				foreach (var asset in assetNames)
				{
					if (asset.moddableAssetType == moddableAssetType)
					{
						return asset;
					}
				}
				
				return null;
			}
			
			/// <summary>
			/// Adds an asset naming scheme for a particular asset type.
			/// </summary>
			/// <param name="assetType">Asset type.</param>
			/// <param name="assetName">Asset name.</param>
			public void AddAssetNamingSchemeForAssetType(ModdableContent.ModdableAssetType assetType, string assetName)
			{
				foreach (var asset in assetNames)
				{
					if (asset.moddableAssetType == assetType)
					{
						return;
					}
				}
				
				var namingData = new AssetNamingData ()
				{
					moddableAssetType = assetType,
					moddableAssetName = assetName
				};
				
				assetNames.Add (namingData);
			}
			
			/// <summary>
			/// Indicates whether NOT to apply any new naming schemes. Used when 
			/// applying a new naming scheme to all schemes.
			/// </summary>
			public bool doNoModify = false;
			/// <summary>
			/// List of all asset name schemes.
			/// </summary>
			public List<AssetNamingData> assetNames = new List<AssetNamingData> ();
		}
		
		/// <summary>
		/// Asset naming data.
		/// Defines the name of a particular asset type.
		/// </summary>
		[System.Serializable]
		public class AssetNamingData
		{
			/// <summary>
			/// Asset type.
			/// </summary>
			public ModdableContent.ModdableAssetType moddableAssetType = ModdableContent.ModdableAssetType.Material;
			/// <summary>
			/// Asset name.
			/// </summary>
			public string moddableAssetName;
		}
		
		/// <summary>
		/// Exports all naming schemes as csv.
		/// </summary>
		/// <param name="filepath">Filepath.</param>
		public void ExportAsCsv(string filepath)
		{
			using (var file = System.IO.File.Create(filepath))
			{
				ExportAsCsv (file);
			}
		}
		
		/// <summary>
		/// Exports all naming schemes as csv.
		/// </summary>
		/// <param name="stream">Stream.</param>
		public void ExportAsCsv(System.IO.Stream stream)
		{
			using (var writer = new System.IO.StreamWriter(stream))
			{
				writer.Write ("Moddable Object Reference,");
				writer.Write ("Asset Root Folder,");
				writer.Write ("Object Folder");
				
				foreach (ModdableContent.ModdableAssetType val in System.Enum.GetValues(typeof(ModdableContent.ModdableAssetType)))
				{
					writer.Write(",");
					writer.Write (val.ToString ());
					writer.Write ("(");
					writer.Write ((int)val);
					writer.Write (")");
				}
				
				foreach (var namingSchemes in assetNamingSchemes)
				{
					writer.WriteLine ();
					writer.Write ((long)namingSchemes.moddableObject);
					writer.Write (",");
					writer.Write (namingSchemes.assetFolder);
					writer.Write (",");
					writer.Write (namingSchemes.objectString);
					
					foreach (ModdableContent.ModdableAssetType val in System.Enum.GetValues(typeof(ModdableContent.ModdableAssetType)))
					{
						writer.Write (",");
						
						var assetNamingScheme = namingSchemes.GetAssetNamingScheme (val);
						
						if (assetNamingScheme == null)
						{
							writer.Write ("nil");
						}
						else
						{
							writer.Write (assetNamingScheme.moddableAssetName);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Creates an object naming scheme from a moddable object instance.
		/// </summary>
		/// <returns>The object naming scheme.</returns>
		/// <param name="obj">Moddable object instance.</param>
		/// <param name="assetFolder">Asset folder.</param>
		/// <param name="objectName">Object name.</param>
		public ObjectNamingData CreateObjectNamingScheme (ModdableObjectReference obj, string assetFolder, string objectName)
		{
			var data = new ObjectNamingData ()
			{
				moddableObject = obj,
				assetFolder = assetFolder,
				objectString = objectName
			};
			
			assetNamingSchemes.Add (data);
			
			return data;
		}
		
		/// <summary>
		/// Removes an object naming scheme.
		/// </summary>
		/// <param name="obj">Moddable object instance.</param>
		public void RemoveObjectNamingScheme(ModdableObjectReference obj)
		{
			ObjectNamingData namingScheme = null;
			
			foreach (var scheme in assetNamingSchemes)
			{
				if (scheme.moddableObject.Equals(obj))
				{
					namingScheme = scheme;
					
					break;
				}
			}
			
			if (namingScheme != null)
				assetNamingSchemes.Remove(namingScheme);
		}
		
		/// <summary>
		/// Gets or creates object naming scheme.
		/// </summary>
		/// <returns>The or create object naming scheme.</returns>
		/// <param name="obj">Moddable object instance.</param>
		/// <param name="assetFolder">Asset folder.</param>
		/// <param name="objectName">Object name.</param>
		public ObjectNamingData GetOrCreateObjectNamingScheme(ModdableObjectReference obj, string assetFolder, string objectName)
		{
			var data = GetObjectNamingScheme(obj);

			if (data != null)
				return data;

			return CreateObjectNamingScheme (obj, assetFolder, objectName);
		}
		
		/// <summary>
		/// Gets the full simulated path to a moddable object asset.
		/// </summary>
		/// <returns>The full path and asset name by type.</returns>
		/// <param name="obj">Moddable object instance.</param>
		/// <param name="moddableAssetType">Asset type.</param>
		public string GetObjectFinalNamingScheme(ModdableObjectReference obj, ModdableContent.ModdableAssetType moddableAssetType)
		{
			var objectNamingScheme = GetObjectNamingScheme (obj);
			
			if (objectNamingScheme != null)
			{
				var assetNamingScheme = objectNamingScheme.GetAssetNamingScheme(moddableAssetType);
				
				if (assetNamingScheme == null)
					return null;
				
				var assetName = assetNamingScheme.moddableAssetName;
				
				var folder = string.IsNullOrEmpty(objectNamingScheme.assetFolder) ? 
					string.Empty : 
						string.Format("{0}/", objectNamingScheme.assetFolder);
				
				return string.Format("{0}{1}/{2}", folder, objectNamingScheme.objectString, assetName);
			}
			
			return null;
		}
		
		/// <summary>
		/// Gets an asset naming scheme for a particular asset type.
		/// </summary>
		/// <returns>The default naming scheme for asset type.</returns>
		/// <param name="assetType">Asset type.</param>
		public string GetDefaultNamingSchemeForAssetType(ModdableContent.ModdableAssetType assetType)
		{
			foreach (var namingScheme in defaultAssetTypeNamingScheme)
			{
				if (namingScheme.moddableAssetType == assetType)
				{
					return namingScheme.moddableAssetName;
				}
			}
			
			return null;
		}
	}
}
