/*
 * Reads the host configuration when the component starts, then loads the game as a server with
 * that configuration once the read has finished.
 */
using FireworksMania.Common;
using FireworksMania.Persistance;
using UnityEngine;

namespace FireworksMania.Initialization
{
    /// <summary>Runs a dedicated server: the game of host.config.</summary>
    public class DedicatedServerManager : MonoBehaviour
    {
        private async void Start()
        {
            GameHostConfig config = await GameHostConfigPersistenceManager.Instance.LoadHostConfigAsync();

            await SceneLoadingManager.Instance.LoadGameAsServerAsync(config);
        }
    }
}
