namespace UMod.Bridge
{
    using Trivial.CodeSecurity;
    using UMod.Settings;
    using UMod.Shared;

    /// <inheritdoc cref="IModSecurity"/>
    /// Connector used by the runtime assembly and the shared assembly
    /// this is done so that the scripts can access the available security callbacks of uMod.
    internal sealed class ScriptSecurityHandler : IModSecurity
    {
        /// <inheritdoc cref="IModSecurity.CanLoadAssets"/>
        public bool CanLoadAssets => UModSettings.Active.AllowLoadAssets;

        /// <inheritdoc cref="IModSecurity.CanLoadScenes"/>
        public bool CanLoadScenes => UModSettings.Active.AllowSceneChanges;
    }
}
