namespace UMod.Interface
{
    /// <summary>
    /// Implemented by a mod script class: the host creates one instance when the mod activates and
    /// calls it when the mod has loaded, every frame, and when it unloads.
    /// </summary>
    public interface IMod
    {
        void OnModLoaded();

        void OnModUpdate();

        void OnModUnload();
    }
}
