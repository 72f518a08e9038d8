using System;
using FireworksMania.Common;
using FireworksMania.Persistance;
using UnityEngine;

namespace FireworksMania.Initialization
{
    /// <summary>
    /// Runs a dedicated server: the game of host.config, with IP and Port from the command line
    /// ("-ip", "-port") when given there.
    /// </summary>
    public class DedicatedServerManager : MonoBehaviour
    {
        private async void Start()
        {
            GameHostConfig config = await GameHostConfigPersistenceManager.Instance.LoadHostConfigAsync();

            string[] args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i].ToLower() == "-ip")
                {
                    config.HostConfig.IP = args[i + 1];
                }
                else if (args[i].ToLower() == "-port" && ushort.TryParse(args[i + 1], out ushort port))
                {
                    config.HostConfig.Port = port;
                }
            }

            await SceneLoadingManager.Instance.LoadGameAsServerAsync(config);
        }
    }
}
