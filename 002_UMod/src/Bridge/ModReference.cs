/*
 * Pairs a dependency mod's name info with its loaded context. The assets and scenes it exposes are
 * read from that context on each access, not copied when the reference is built.
 */
namespace UMod.Bridge
{
    using UMod.Shared;

    /// <inheritdoc cref="IModReference"/>
    internal class ModReference : IModReference
    {
        /// <inheritdoc cref="IModReference.NameInfo"/>
        public IModNameInfo NameInfo => nameInfo;

        /// <inheritdoc cref="IModReference.ReferenceAssets"/>
        public IModAssets ReferenceAssets => referenceContext.Assets;

        /// <inheritdoc cref="IModReference.ReferenceScenes"/>
        public IModScenes ReferenceScenes => referenceContext.Scenes;

        private ModNameInfo nameInfo = null;

        private ModContext referenceContext = null;

        public ModReference(ModNameInfo nameInfo, ModContext referenceContext)
        {
            this.nameInfo = nameInfo;
            this.referenceContext = referenceContext;
        }
    }
}
