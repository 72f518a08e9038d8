/*
 * Loads a mod whose path was stored in PlayerPrefs through ModRemotePath. When a ModRemotingObject
 * starts, it reads that path, clears it and loads the mod. ActiveRemoteObject reuses an existing
 * instance or creates one on a hidden GameObject.
 */
using System;
using UnityEngine;

namespace UMod
{
	/// <summary>
	/// Represents the object responsible for remote launching.
	/// </summary>
	internal class ModRemotingObject : MonoBehaviour
	{
		const string modRemotingKey = "umod.remoting.remotepath";

		public static ModRemotingObject ActiveRemoteObject
		{
			get
			{
				ModRemotingObject remoteObject = UnityEngine.Object.FindObjectOfType<ModRemotingObject>();

				if (remoteObject == null)
				{
					var go = new GameObject("ModRemoteLauncher");
					remoteObject = go.AddComponent<ModRemotingObject>();
					go.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
				}

				return remoteObject;
			}
		}

		public string ModRemotePath
		{
			set => PlayerPrefs.SetString(modRemotingKey, value);
		}

		public void Start()
		{
			string remotePath = PlayerPrefs.GetString(modRemotingKey);

			if (string.IsNullOrEmpty(remotePath) == false)
			{
				var url = new Uri(remotePath);
				// The key is cleared before loading, so the stored path is used once even if the
				// load fails or throws.
				PlayerPrefs.SetString(modRemotingKey, "");

				ModHost remoteMod = Mod.Load(url, true);

				if (remoteMod.IsModLoaded == false)
				{
					Debug.LogError("Failed to load remote mod");
				}
			}
		}
	}
}
