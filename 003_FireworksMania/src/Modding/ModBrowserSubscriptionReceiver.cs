using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ModIO.UI;
using FireworksMania.Common;
using FireworksMania.Persistance;

namespace FireworksMania.Modding {
	/// <summary>
	/// Whenever mods are subscribed to via the mod.io browser UI, this component adds them
	/// to the game's hosting configuration files.
	/// </summary>
	public class ModBrowserSubscriptionReceiver : MonoBehaviour, IModSubscriptionsUpdateReceiver {

		public async void OnModSubscriptionsUpdated(IList<int> addedSubscriptions, IList<int> removedSubscriptions) {
			//Nothing to add when no subscriptions were added.
			if (addedSubscriptions.Count == 0)
				return;

			//Load config for multiplayer hosting.
			GameHostConfig multiplyerGameConfig = await GameHostConfigPersistenceManager.Instance.LoadHostConfigAsync();
			//Load config for singleplayer hosting.
			GameHostConfig singleplayerGameConfig = await GameHostConfigPersistenceManager.Instance.LoadSinglePlayerHostConfigAsync();

			//Append multiplyerGameConfig with addedSubscriptions.
			AddModIdsToGameHostConfig(addedSubscriptions, multiplyerGameConfig);

			//Append singleplayerGameConfig with addedSubscriptions.
			AddModIdsToGameHostConfig(addedSubscriptions, singleplayerGameConfig);

			await GameHostConfigPersistenceManager.Instance.SaveHostConfigAsync(multiplyerGameConfig);
			await GameHostConfigPersistenceManager.Instance.SaveSinglePlayerHostConfigAsync(singleplayerGameConfig);
		}

		/// <summary>
		/// Method that adds mods retrieved from addedSubscriptions to gameConfig.Mods.
		/// </summary>
		/// <param name="addedSubscriptions"> Added <b>ModId's</b></param>
		/// <param name="gameHostConfig"> Host configuration in which to add the mods <b>ModId's</b>.</param>
		private void AddModIdsToGameHostConfig(IList<int> addedSubscriptions, GameHostConfig gameHostConfig) {
			HashSet<int> loadedGameMods = gameHostConfig.GameConfig.Mods.ToHashSet();

			foreach (int addedModId in addedSubscriptions) {
				if (!loadedGameMods.Contains(addedModId))
					loadedGameMods.Add(addedModId);
			}

			gameHostConfig.GameConfig.Mods = loadedGameMods;
		}
	}
}
