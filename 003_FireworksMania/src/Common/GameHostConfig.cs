/*
 * Groups host settings and game settings, each created with defaults so neither starts out null.
 */
using System;

namespace FireworksMania.Common
{
    [Serializable]
    public class GameHostConfig
    {
        public HostConfiguration HostConfig { get; set; } = new HostConfiguration();

        public GameConfiguration GameConfig { get; set; } = new GameConfiguration();
    }
}
