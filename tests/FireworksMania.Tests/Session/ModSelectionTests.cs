using System.IO;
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
            Assert.True(WaitFor(() => Count() == "(0/0)"));

            string folder = Directory.CreateDirectory(Path.Combine(ModIO.DataStorage.CACHE_DIRECTORY, "mods", "7")).FullName;
            File.WriteAllText(Path.Combine(folder, "profile.json"), "{\"id\":7,\"name\":\"Crates\",\"visibility\":1}");
            ModIO.LocalUser.SubscribedModIds.Add(7);
            view.Refresh();

            Assert.True(WaitFor(() => Count() == "(0/1)"));
        }
    }
}
