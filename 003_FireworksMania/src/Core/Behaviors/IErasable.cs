namespace FireworksMania.Core.Behaviors
{
    /// <summary>
    /// An object the eraser may remove; Erase lets it stop what it is doing before it is removed.
    /// </summary>
    public interface IErasable
    {
        void Erase();
    }
}
