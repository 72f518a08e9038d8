// Stand-in for mod.io's ModIO.PluginSettings: the plug-in's settings; no game API key is configured.
namespace ModIO
{
    public class PluginSettings
    {
        public static Data data => new Data { gameAPIKey = string.Empty };

        public struct Data
        {
            public string gameAPIKey;
        }
    }
}
