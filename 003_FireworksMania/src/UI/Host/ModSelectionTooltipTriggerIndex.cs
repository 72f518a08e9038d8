namespace FireworksMania.UI.Host
{
    /// <summary>
    /// Slots of the mod selection tooltip: the first four index its texts, Thumbnail its sprites.
    /// </summary>
    public enum ModSelectionTooltipTriggerIndex
    {
        ModName = 0,
        ModOwner = 1,
        DateCreated = 2,
        FileSize = 3,
        Thumbnail = 0
    }
}
