namespace FireworksMania.Core.UI
{
    /// <summary>
    /// Declares the namespace that InventoryDiameterFilterUIController imports; nothing of it is used yet.
    /// </summary>
    internal static class UINamespace
    {
    }
}
