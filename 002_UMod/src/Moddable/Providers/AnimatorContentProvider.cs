/*
 * Reads and replaces the runtime animator controller of an Animator, which is what
 * AnimatorController moddable content targets.
 */
using UnityEngine;

namespace UMod.Moddable.Providers
{
    [ModdableComponentAssetProvider(typeof(Animator))]
    class AnimatorContentProvider : ModdableComponentContentProvider<Animator>
    {
        public override ModdableComponentContent[] GetActiveContentForComponent(Animator component)
        {
            return new ModdableComponentContent[] { new ModdableComponentContent(component.runtimeAnimatorController) };
        }

        public override bool ReplaceActiveContentForComponent(Animator component, ModdableComponentContent content)
        {
            var controller = content.GetContentAs<RuntimeAnimatorController>();
            if (controller != null)
            {
                component.runtimeAnimatorController = controller;
                // Success is reported only if the assignment took effect; content that is not a
                // RuntimeAnimatorController leaves the Animator unchanged and returns false.
                return component.runtimeAnimatorController == controller;
            }
            return false;
        }
    }
}
