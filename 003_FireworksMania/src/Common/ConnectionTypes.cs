namespace FireworksMania.Common
{
    /// <summary>
    /// How a hosted game is reached. Stored in the host config and the lobby data, and its name is
    /// sent as the game mode to analytics.
    /// </summary>
    public enum ConnectionTypes
    {
        Direct = 0,
        SteamRelay = 1,
        UnityRelay = 2,
        Singleplayer = 3
    }
}
