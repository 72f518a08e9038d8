/*
 * Hosts a Steam relay game for 60 * 60 = 3600 frames, then changes a game rule in memory. It then
 * waits until host.config in the data folder holds the new value, without any explicit save call.
 */
using System.IO;
using FireworksMania.Common;
using FireworksMania.Persistance;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace FireworksMania.Tests.Session
{
    public class LongHostingTests : SessionTest
    {
        private int? SavedPropLimit()
        {
            // A missing, unreadable or half-written file counts as no value, so WaitFor keeps
            // polling instead of failing on an exception.
            try { return JsonConvert.DeserializeObject<GameHostConfig>(File.ReadAllText(Path.Combine(DataPath, "host.config")))?.GameConfig.MaxAllowedPlayerSpawnedProps; }
            catch (IOException) { return null; }
            catch (JsonException) { return null; }
        }

        [Fact]
        public void AHostedGameKeepsRunningAndSavesRulesChangedAfterAMinute()
        {
            StartManagers();
            StartHost(Config(ConnectionTypes.SteamRelay));
            EngineLoop.RunFrames(60 * 60);

            HostNetworkManager.Instance.Config.GameConfig.MaxAllowedPlayerSpawnedProps = 7;

            Assert.True(WaitFor(() => SavedPropLimit() == 7));
        }
    }
}
