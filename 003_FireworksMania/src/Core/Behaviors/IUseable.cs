namespace FireworksMania.Core.Behaviors
{
    /// <summary>
    /// An object used by holding the interact button, e.g. a switch.
    /// </summary>
    public interface IUseable
    {
        bool IsInUse { get; }
        bool ShowInteractionUI { get; }
        bool ShowHighlight { get; }
        string CustomText { get; }
        void BeginUse();
        void EndUse();
    }
}
