namespace FireworksMania.Core.Definitions
{
    /// <summary>
    /// The mixer bus a game sound plays on.
    /// </summary>
    public enum SoundBusGroups
    {
        UISounds,
        Fireworks,
        Music,
        WorldSounds
    }
}
