/*
 * Reads and replaces the mesh of a MeshFilter, accepting either a Mesh asset or a game object,
 * such as a model prefab, whose own MeshFilter holds the mesh to use.
 */
using UnityEngine;

namespace UMod.Moddable.Providers
{
    [ModdableComponentAssetProvider(typeof(MeshFilter))]
    class MeshFilterContentProvider : ModdableComponentContentProvider<MeshFilter>
    {
        public override ModdableComponentContent[] GetActiveContentForComponent(MeshFilter component)
        {
            return new ModdableComponentContent[] { new ModdableComponentContent(component.mesh) };
        }

        public override bool ReplaceActiveContentForComponent(MeshFilter component, ModdableComponentContent content)
        {
            var targetMesh = content.GetContentAs<Mesh>();
            if (targetMesh != null)
            {
                component.mesh = targetMesh;
                return component.mesh == content.Content;
            }
            else
            {
                // mesh not found, check for game object that contains the actual mesh
                var targetGameObject = content.GetContentAs<GameObject>();
                if (targetGameObject == null)
                    return false;

                // Only the root object's MeshFilter is checked. A prefab whose mesh sits on a
                // child object is not found, and the call returns false without changing the
                // target.
                MeshFilter targetMeshFilter = targetGameObject.GetComponent<MeshFilter>();
                if (targetMeshFilter == null || targetMeshFilter.mesh == null)
                    return false;

                component.mesh = targetMeshFilter.mesh;
                return component.mesh == targetMeshFilter.mesh;
            }
        }
    }
}
