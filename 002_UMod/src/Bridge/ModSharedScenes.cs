/*
 * Merges several scene collections into one array in source order, sized from each SceneCount and
 * filled from FindAll. The entries are the original scene objects, so Dispose here drops the
 * originals' bundle references.
 */
namespace UMod.Bridge
{
    using UMod.Shared;

    /// <inheritdoc cref="IModScenes"/>
    internal sealed class ModSharedScenes : ModScenesBridge
    {
        protected override IModScene[] SceneSources => sharedScenes;

        private IModScene[] sharedScenes = new IModScene[0];

        public ModSharedScenes(IModScenes[] sceneSources)
        {
            int numScenes = 0;
            foreach (IModScenes scenes in sceneSources)
                numScenes += scenes.SceneCount;

            sharedScenes = new IModScene[numScenes];

            int i = 0;
            foreach (IModScenes sceneContext in sceneSources)
            {
                foreach (IModScene scene in sceneContext.FindAll())
                {
                    sharedScenes[i] = scene;
                    i++;
                }
            }
        }
    }
}
