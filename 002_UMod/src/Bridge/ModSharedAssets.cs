/*
 * Merges the assets of several asset collections into one array, in source order, so a single
 * lookup serves them all. Sources of 2 and 3 assets give 5 entries, with the first source's assets
 * at indexes 0 and 1.
 */
namespace UMod.Bridge
{
    using UMod.Shared;

    /// <inheritdoc cref="IModAssets"/>
    internal sealed class ModSharedAssets : ModAssetsBridge
    {
        protected override IModAsset[] AssetSources => sharedAssets;

        private IModAsset[] sharedAssets = new IModAsset[0];

        public ModSharedAssets(IModAssets[] assetSources)
        {
            int numAssets = 0;
            foreach (IModAssets assetContext in assetSources)
                numAssets += assetContext.AssetCount;

            this.sharedAssets = new IModAsset[numAssets];

            int i = 0;
            foreach (IModAssets assetContext in assetSources)
            {
                foreach (IModAsset asset in assetContext.FindAll())
                {
                    this.sharedAssets[i] = asset;
                    i++;
                }
            }
        }
    }
}
