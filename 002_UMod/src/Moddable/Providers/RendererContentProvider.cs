/*
 * Reads and replaces Renderer materials for Material and Texture moddable content. The initial
 * content is one entry per material slot, tagged with its slot index. A replacement targets either
 * the unindexed material or a single indexed slot, and the content is tried as a Material before
 * it is tried as a Texture.
 */
using UnityEngine;

namespace UMod.Moddable.Providers
{
    [ModdableComponentAssetProvider(typeof(Renderer))]
    class RendererContentProvider : ModdableComponentContentProvider<Renderer>
    {
        public override ModdableComponentContent[] GetActiveContentForComponent(Renderer component)
        {
            Material[] materials = component.materials;
            ModdableComponentContent[] content = new ModdableComponentContent[materials.Length];
            for (int i = 0; i < content.Length; i++)
                content[i] = new ModdableComponentContent(materials[i], i);
            return content;
        }

        public override bool ReplaceActiveContentForComponent(Renderer component, ModdableComponentContent content)
        {
            Material targetMaterial = content.GetContentAs<Material>();
            if (targetMaterial != null)
            {
                if (!content.ContentHasIndex)
                {
                    // applies to all materials
                    component.material = targetMaterial;
                }
                else
                {
                    // applies to specified material only (by index)
                    Material[] currMaterials = component.materials;
                    // An index past the last slot fails with false; for example, index 2 on a
                    // renderer with two materials.
                    if (content.ContentIndex >= currMaterials.Length)
                        return false;
                    currMaterials[content.ContentIndex] = targetMaterial;
                    // Renderer.materials returns an array copy, so the edited array must be
                    // assigned back to reach the renderer.
                    component.materials = currMaterials;
                }
                return true;
            }
            else
            {
                Texture targetTexture = content.GetContentAs<Texture>();
                if (targetTexture != null)
                {
                    if (!content.ContentHasIndex)
                    {
                        // applies to all materials
                        component.material.mainTexture = targetTexture;
                    }
                    else
                    {
                        // applies to specified material only (by index)
                        Material[] currMaterials = component.materials;
                        if (content.ContentIndex >= currMaterials.Length)
                            return false;
                        // No write-back is needed here, because the texture is set on the material
                        // object that the renderer still references.
                        currMaterials[content.ContentIndex].mainTexture = targetTexture;
                    }
                    return true;
                }
                // Content that is neither a Material nor a Texture is rejected.
                return false;
            }
        }
    }
}
