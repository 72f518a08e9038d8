namespace FireworksMania.Interactions
{
    /// <summary>
    /// Permanent unlocks are saved with the player's progress; temporary ones last for the session.
    /// </summary>
    public enum UnlockTypes
    {
        Permanent = 0,
        Temporarily = 1
    }
}
