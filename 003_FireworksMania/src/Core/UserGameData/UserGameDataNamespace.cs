namespace FireworksMania.Core.UserGameData
{
    /// <summary>
    /// Declares the namespace that SharedNetworkManager imports; nothing of it is used yet.
    /// </summary>
    internal static class UserGameDataNamespace
    {
    }
}
