namespace FireworksMania.Core.Utilities.SingletonScripts
{
    /// <summary>
    /// Declares the namespace that SettingsManager imports; nothing of it is used yet.
    /// </summary>
    internal static class SingletonScriptsNamespace
    {
    }
}
