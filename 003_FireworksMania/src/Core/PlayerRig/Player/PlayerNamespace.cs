namespace FireworksMania.Core.PlayerRig.Player
{
    /// <summary>
    /// Declares the namespace that UseTool imports; nothing of it is used yet.
    /// </summary>
    internal static class PlayerNamespace
    {
    }
}
