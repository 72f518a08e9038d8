using System;
using System.Collections.Generic;

namespace FireworksMania.Core.Persistence
{
    /// <summary>
    /// A saved show: its header and every entity in it.
    /// </summary>
    [Serializable]
    public class SaveableBlueprintData : SaveableBlueprintMetaData
    {
        public IEnumerable<SaveableEntityData> Entities { get; set; }
    }
}
