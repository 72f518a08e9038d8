using System.Collections.Generic;

namespace FireworksMania.Core.Persistence
{
    /// <summary>
    /// A component that finishes its set-up once every entity of a blueprint has been restored,
    /// e.g. to link up with other loaded entities by their instance ids.
    /// </summary>
    public interface ISaveablePostActivatedComponent
    {
        void PostActivate(Dictionary<string, SaveableEntity> allLoadedEntities);
    }
}
