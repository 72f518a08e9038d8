namespace UMod.AssetSharing
{
    using System;
    using UMod.Shared;
    using UnityEngine;
    using Object = UnityEngine.Object;

    /// <summary>
    /// Scriptable class provided for views to request loading Game asset from
    /// </summary>
    [Serializable]
    public sealed class ModGameAsset : ScriptableObject
    {
        /// <summary>
        /// Has the game asset reference been assigned to this instance?
        /// </summary>
        public bool IsAssigned => gameAsset != null;

        /// <summary>
        /// Gets the loaded game asset (if any)
        /// </summary>
        public Object GameAsset { get => gameAsset; internal set => gameAsset = value; }

        /// <summary>
        /// Serialized so an assigned reference is stored with the ScriptableObject. IsAssigned uses
        /// Unity's null comparison, so a destroyed object counts as unassigned.
        /// </summary>
        [SerializeField] private Object gameAsset = null;
    }
}
