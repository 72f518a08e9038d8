namespace FireworksMania.Replay
{
    /// <summary>
    /// Declares the namespace that HostNetworkManager imports; nothing of it is used yet.
    /// </summary>
    internal static class ReplayNamespace
    {
    }
}
