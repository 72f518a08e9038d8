using System;
using UMod.Shared.AssetSharing;

namespace UMod.Interface.Runtime
{
    /// <summary>
    /// What a mod script may reach of the host running it. The host puts it into the field named
    /// <see cref="bridgeFieldName"/> of each script it creates.
    /// </summary>
    public sealed class HostContext
    {
        public const string bridgeFieldName = "hostContext";

        public IModHost Host { get; }

        public IModAssets SharedAssets { get; }

        public IGameAssets GameAssets { get; }

        public IModScenes SharedScenes { get; }

        public IModSecurity Security { get; }

        public IModPersistentData PersistentData { get; }

        public IModDebug Debug { get; }

        public HostContext(IModHost host, IModAssets sharedAssets, IGameAssets gameAssets, IModScenes sharedScenes, IModSecurity security, IModPersistentData persistentData, IModDebug debug)
        {
            Host = host;
            SharedAssets = sharedAssets;
            GameAssets = gameAssets;
            SharedScenes = sharedScenes;
            Security = security;
            PersistentData = persistentData;
            Debug = debug;
        }
    }

    /// <summary>
    /// Finds the host context of the mod a script type belongs to.
    /// </summary>
    public static class ModContextProvider
    {
        public static event Func<Type, HostContext> OnRuntimeRequestHostContext;
    }
}
