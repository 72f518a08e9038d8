using System;

namespace FireworksMania.Core.Persistence
{
    /// <summary>
    /// One saved entity in a blueprint: which instance, of which definition, and its pose
    /// (position x, y, z; rotation x, y, z, w).
    /// </summary>
    [Serializable]
    public class SaveableEntityData
    {
        public string EntityInstanceId { get; set; }
        public string EntityDefinitionId { get; set; }
        public float[] Position { get; set; }
        public float[] Rotation { get; set; }
        public bool IsKinematic { get; set; }
    }
}
