/*
 * Tests the workshop screen and subscription handling. The terms-of-use view is shown until the
 * terms are accepted. Bulk enable, disable and unsubscribe update LocalUser's saved lists and the
 * installed folders. A subscription update adds new mod ids to both saved host configs. Each test
 * gets fresh browser and terms UIViews, which Workshop() wires into a new view's private fields
 * before stepping one frame.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Doozy.Runtime.UIManager.Containers;
using FireworksMania.Common;
using FireworksMania.Modding;
using FireworksMania.Persistance;
using ModIO;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace FireworksMania.Tests.Mods
{
    public class WorkshopTests : ModTest
    {
        private readonly UIView _browser;
        private readonly UIView _terms;

        public WorkshopTests()
        {
            _browser = new GameObject("ModBrowser").AddComponent<UIView>();
            _terms = new GameObject("ModTermsOfUse").AddComponent<UIView>();
        }

        private ModWorkshopView Workshop()
        {
            var workshop = new GameObject("Workshop").AddComponent<ModWorkshopView>();
            SetField(workshop, "_modBrowserView", _browser);
            SetField(workshop, "_modTermsOfUseView", _terms);
            EngineLoop.Step();
            return workshop;
        }

        [Fact]
        public void WorkshopShowsTheTermsUntilTheyAreAccepted()
        {
            SettingsManager.Instance.ModTermsOfUseAccepted = false;
            ModWorkshopView workshop = Workshop();
            Assert.Equal((true, false), (_terms.isVisible, _browser.isVisible));

            workshop.AcceptTermsOfUse();

            Assert.Equal((false, true), (_terms.isVisible, _browser.isVisible));
            Assert.True(SettingsManager.Instance.ModTermsOfUseAccepted);
        }

        [Fact]
        public void WorkshopEnablesDisablesAndDropsAllSubscribedMods()
        {
            string crates = ModFile.InstallWorkshopMod(11, "Crates");
            string rockets = ModFile.InstallWorkshopMod(12, "Rockets");
            ModWorkshopView workshop = Workshop();

            workshop.ActivateAllMods();
            UserDataStorage.SetActiveUser<string>(null, null);
            Assert.Equal(new[] { 11, 12 }, LocalUser.EnabledModIds);

            workshop.DeactivateAllMods();
            UserDataStorage.SetActiveUser<string>(null, null);
            Assert.Empty(LocalUser.EnabledModIds);

            workshop.ActivateAllMods();
            // Unsubscribing right after enabling must clear both lists, queue both ids for
            // unsubscription and delete both mod folders.
            workshop.UnsubAllMods();
            UserDataStorage.SetActiveUser<string>(null, null);
            Assert.Empty(LocalUser.SubscribedModIds);
            Assert.Empty(LocalUser.EnabledModIds);
            Assert.Equal(new[] { 11, 12 }, LocalUser.QueuedUnsubscribes);
            Assert.False(Directory.Exists(crates) || Directory.Exists(rockets));
        }

        [Fact]
        public void NewlySubscribedModsAreAddedToBothSavedHostConfigs()
        {
            new GameObject("Persistence").AddComponent<GameHostConfigPersistenceManager>();
            var saved = new GameHostConfig();
            saved.GameConfig.Mods = new List<int> { 5 };
            // Only host.config is written, holding mod 5; singleplayer.config doesn't exist until
            // the receiver saves it.
            File.WriteAllText(Path.Combine(DataPath, "host.config"), JsonConvert.SerializeObject(saved));

            // Mods 7 and 5 are reported as subscribed and none as unsubscribed. Mod 5 is already
            // saved, so each config must end up with 5 and 7 once each.
            new GameObject("ModBrowserSubscriptions").AddComponent<ModBrowserSubscriptionReceiver>().OnModSubscriptionsUpdated(new[] { 7, 5 }, new int[0]);

            // Each frame sleeps 2 ms of real time so the save has time to finish; the poll ends
            // once singleplayer.config can be read and parsed.
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(2); return SavedMods("singleplayer.config") != null; }));
            Assert.Equal(new[] { 5, 7 }, SavedMods("host.config"));
            Assert.Equal(new[] { 5, 7 }, SavedMods("singleplayer.config"));
        }

        private int[] SavedMods(string file)
        {
            // Returns null while the file is missing, locked or not yet valid JSON, so the poll
            // above simply tries again; the ids are sorted, so the order they were saved in
            // doesn't matter.
            try { return JsonConvert.DeserializeObject<GameHostConfig>(File.ReadAllText(Path.Combine(DataPath, file)))?.GameConfig.Mods.OrderBy(id => id).ToArray(); }
            catch (IOException) { return null; }
            catch (JsonException) { return null; }
        }
    }
}
