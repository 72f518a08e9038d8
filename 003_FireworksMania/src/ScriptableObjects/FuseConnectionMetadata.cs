/*
 * Asset describing one fuse connection type: an id, a display name, a burn speed in meters per
 * second and a material, all read-only to other code.
 */
using UnityEngine;

namespace FireworksMania.ScriptableObjects
{
    [CreateAssetMenu(fileName = "New Fuse Connection Type", menuName = "Fireworks Mania/Fuse Connection Type")]
    public class FuseConnectionMetadata : ScriptableObject
    {
        [SerializeField]
        private string _typeId;

        [SerializeField]
        private string _typeName = "Unnamed fuse connection type";

        [SerializeField]
        private float _burnRateInMeterPerSecond = 1f;

        [SerializeField]
        private Material _material;

        public string TypeId => _typeId;

        public string TypeName => _typeName;

        public float BurnRateInMeterPerSecond => _burnRateInMeterPerSecond;

        public Material Material => _material;

        /// <summary>
        /// Runs in the editor when the asset loads or is changed, so an empty id is reported while
        /// editing.
        /// </summary>
        private void OnValidate()
        {
            if (string.IsNullOrEmpty(_typeId))
            {
                Debug.LogError("Missing TypeId", this);
            }
        }
    }
}
