namespace FireworksMania.GameServices.Multiplayer
{
    /// <summary>
    /// Declares the namespace that MessengerEventConnectedPlayerUpdated imports; nothing of it is used yet.
    /// </summary>
    internal static class GameServicesMultiplayerNamespace
    {
    }
}
