/*
 * Checks the mod list in the host settings. A mod subscribed after the first refresh must appear
 * in the count, a refresh cut short by hiding the list must not block later ones, and rows reused
 * from an earlier refresh must take the checked state of the host's current mod ids. Mods are
 * faked by writing a profile.json into the mod.io cache folder and adding the id to the local
 * user's subscriptions.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using FireworksMania.UI.Host;
using Xunit;

namespace FireworksMania.Tests.Session
{
    public class ModSelectionTests : SessionTest
    {
        [Fact]
        public void TheHostViewListsAModSubscribedAfterItsFirstRefresh()
        {
            StartManagers();
            var view = HostView(multiplayer: false);
            var mods = GetField<ModSelectionUIController>(GetField<HostGameSettingsUIController>(view, "_hostGameSettingsUiController"), "_modSelectionUiController");
            string Count() => GetField<TMPro.TextMeshProUGUI>(mods, "_modCountLabel").text;
            view.Refresh();
            // With no subscriptions the label reads (0/0); once one mod is subscribed only the
            // second number rises, to (0/1).
            Assert.True(WaitFor(() => Count() == "(0/0)"));

            string folder = Directory.CreateDirectory(Path.Combine(ModIO.DataStorage.CACHE_DIRECTORY, "mods", "7")).FullName;
            File.WriteAllText(Path.Combine(folder, "profile.json"), "{\"id\":7,\"name\":\"Crates\",\"visibility\":1}");
            ModIO.LocalUser.SubscribedModIds.Add(7);
            view.Refresh();

            Assert.True(WaitFor(() => Count() == "(0/1)"));
        }

        /// <summary>
        /// Each id gets its own cache folder holding a minimal profile, plus a subscription, the
        /// same fake the first test builds inline.
        /// </summary>
        private static void Subscribe(params int[] ids)
        {
            foreach (int id in ids)
            {
                string folder = Directory.CreateDirectory(Path.Combine(ModIO.DataStorage.CACHE_DIRECTORY, "mods", id.ToString())).FullName;
                File.WriteAllText(Path.Combine(folder, "profile.json"), $"{{\"id\":{id},\"name\":\"Mod {id}\",\"visibility\":1}}");
                ModIO.LocalUser.SubscribedModIds.Add(id);
            }
        }

        [Fact]
        public void TheModListRefreshesAgainAfterItWasHiddenDuringARefresh()
        {
            StartManagers();
            Subscribe(7);
            var settings = GameSettings();
            var mods = GetField<ModSelectionUIController>(settings, "_modSelectionUiController");
            settings.Refresh();
            mods.gameObject.SetActive(false); // the host view closes before the mod profiles come back
            EngineLoop.RunFrames(2);
            mods.gameObject.SetActive(true);

            settings.Refresh();
            // The second refresh must finish even though the first one's results came back while
            // the list was inactive.
            Assert.True(WaitFor(() => GetField<TMPro.TextMeshProUGUI>(mods, "_modCountLabel").text == "(0/1)"));
        }

        [Fact]
        public void TheHostsModsAreCheckedOnRowsAnEarlierRefreshMade()
        {
            StartManagers();
            Subscribe(7, 8);
            var settings = GameSettings();
            settings.ModIds = new[] { 7 };
            settings.Refresh();
            // ModIds reading back as exactly 7 shows that rows for both mods exist and that only 7
            // is checked.
            Assert.True(WaitFor(() => settings.ModIds.SequenceEqual(new[] { 7 })));

            settings.ModIds = new[] { 8 }; // the host view opens again with another saved config
            settings.Refresh();
            EngineLoop.RunFrames(3);
            // After three frames, the reused rows must have 8 checked and 7 cleared.
            Assert.Equal(new[] { 8 }, settings.ModIds);
        }
    }
}
