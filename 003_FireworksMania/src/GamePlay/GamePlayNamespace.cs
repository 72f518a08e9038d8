namespace FireworksMania.GamePlay
{
    /// <summary>
    /// Declares the namespace that SharedNetworkManager imports; nothing of it is used yet.
    /// </summary>
    internal static class GamePlayNamespace
    {
    }
}
