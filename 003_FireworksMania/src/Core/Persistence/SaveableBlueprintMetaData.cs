using System;

namespace FireworksMania.Core.Persistence
{
    /// <summary>
    /// The header of a blueprint file, readable without its entities.
    /// </summary>
    [Serializable]
    public class SaveableBlueprintMetaData
    {
        public string Author { get; set; }
        public string Description { get; set; }
        public string GameVersion { get; set; }
        public string Map { get; set; }
        public DateTime ModifiedUtc { get; set; }
    }
}
