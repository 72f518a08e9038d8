namespace FireworksMania.Core.Utilities.Services
{
    /// <summary>
    /// Declares the namespace that SharedNetworkManager imports; nothing of it is used yet.
    /// </summary>
    internal static class ServicesNamespace
    {
    }
}
