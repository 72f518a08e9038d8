/*
 * Handles Model content on a Transform by instantiating a mod prefab as a child named
 * moddableModelName and disabling the object's original renderers. The captured initial content is
 * the Transform itself, with each renderer's enabled state kept in UserData. Passing that content
 * back destroys the added child and restores those states, which is how a revert works.
 */
using UnityEngine;

namespace UMod.Moddable.Providers
{
    [ModdableComponentAssetProvider(typeof(Transform))]
    class ModelContentProvider : ModdableComponentContentProvider<Transform>
    {
        /// <summary>
        /// Transform.Find looks up this name among direct children only, so a previous model is
        /// found only while it stays parented directly under the target.
        /// </summary>
        public const string moddableModelName = "-moddable-model";

        struct ModelRendererState
        {
            public Renderer renderer;
            public bool state;
        }

        public override ModdableComponentContent[] GetActiveContentForComponent(Transform component)
        {
            ModdableComponentContent content = new ModdableComponentContent(component);

            // GetComponentsInChildren includes the target's own object, and by default it skips
            // inactive children.
            Renderer[] renderers = component.GetComponentsInChildren<Renderer>();
            ModelRendererState[] rendererStates = new ModelRendererState[renderers.Length];
            for (int i = 0; i < rendererStates.Length; i++)
            {
                rendererStates[i] = new ModelRendererState()
                {
                    renderer = renderers[i],
                    state = renderers[i].enabled
                };
            }
            // UserData carries the states so that a later revert can restore exactly which
            // renderers were enabled.
            content.UserData = rendererStates;
            return new ModdableComponentContent[] { content };
        }

        public override bool ReplaceActiveContentForComponent(Transform component, ModdableComponentContent content)
        {
            GameObject sourceObject = content.GetContentAs<GameObject>();

            ModelRendererState[] modelRendererStates = null;
            if (sourceObject == null)
            {
                // Content that is neither a GameObject nor a Transform fails at this point.
                var targetTransform = content.Content as Transform;
                if (targetTransform != null)
                {
                    sourceObject = targetTransform.gameObject;
                    if (content.UserData is ModelRendererState[])
                        modelRendererStates = content.UserData as ModelRendererState[];
                }
                else return false;
            }

            // Content pointing back at the target's own transform means revert; the initial
            // content captured above takes this path.
            if (component == sourceObject.transform)
            {
                // mod is reverting to default model

                // clear any previously added model
                var prevModel = component.Find(moddableModelName);
                // If no added model is found, the revert returns false and the renderer states are
                // left as they are.
                if (prevModel != null)
                {
                    GameObject.Destroy(prevModel.gameObject);
                    if (modelRendererStates != null)
                    {
                        // restore previously disabled renderers
                        for (int i = 0; i < modelRendererStates.Length; i++)
                        {
                            modelRendererStates[i].renderer.enabled = modelRendererStates[i].state;
                        }
                    }
                    return true;
                }
            }
            else
            {
                // disable all original renderers on this game object first
                foreach (var rend in component.GetComponentsInChildren<Renderer>())
                    rend.enabled = false;

                // replace any previously added model
                var prevModel = component.Find(moddableModelName);
                if (prevModel != null)
                    GameObject.Destroy(prevModel.gameObject);

                // The original renderers stay disabled while the model is in place. Only a revert
                // with stored states turns them back on.
                GameObject instance = GameObject.Instantiate(sourceObject);
                instance.name = moddableModelName;
                // Passing false keeps the prefab's local position, rotation and scale relative to
                // the target.
                instance.transform.SetParent(component, false);
                return true;
            }
            return false;
        }
    }
}
