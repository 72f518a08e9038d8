/*
 * Describes a playable map from one of three sources: a built-in map definition, a mod.io mod, or
 * a local mod. Each MapData constructor sets exactly one of the three properties, and the getters
 * check them in a fixed order to produce mod info and a string identifier, returning null when
 * none is set. Because ModIoModMapData extends LocalModMapData, a mod.io map carries the mod.io
 * profile as well as the mod info and path of a local mod.
 */
using FireworksMania.Core.Definitions;
using ModIO;
using System;
using UMod;

#nullable enable
namespace FireworksMania.Modding
{
    public class MapData
    {
        public MapData(BuildInMapData buildInMapData)
        {
            BuildIn = buildInMapData;
        }

        public MapData(ModIoModMapData modIOMod)
        {
            ModIoMod = modIOMod;
        }

        public MapData(LocalModMapData localMod)
        {
            LocalMod = localMod;
        }

        /// <summary>
        /// Built-in maps have no mod info, so this returns null for them.
        /// </summary>
        public IModInfo? GetModInfo()
        {
            if (ModIoMod != null)
            {
                return ModIoMod.ModInfo;
            }

            if (LocalMod != null)
            {
                return LocalMod.ModInfo;
            }

            return null;  
        }

        /// <summary>
        /// The identifier comes from a different source per kind of map: the scene name for
        /// built-in maps, the mod.io profile name, or the mod name for local mods.
        /// </summary>
        public string? GetMapIdentifier()
        {
            if (BuildIn != null)
            {
                return BuildIn.MapDefinition.SceneName;
            }

            if (ModIoMod != null)
            {
                return ModIoMod.ModProfile.name;
            }

            if (LocalMod != null)
            {
                return LocalMod.ModInfo.NameInfo.ModName;
            }

            return null;
        }

        public BuildInMapData? BuildIn { get; }
        public ModIoModMapData? ModIoMod { get; }
        public LocalModMapData? LocalMod { get; }
    }

    public class BuildInMapData
    {
        public BuildInMapData(MapDefinition mapDefinition)
        {
            MapDefinition = mapDefinition;
        }

        public MapDefinition MapDefinition { get; set; }
    }

    public class ModIoModMapData : LocalModMapData
    {
        public ModIoModMapData(ModProfile modProfile, IModInfo modInfo, Uri modPath) : base(modInfo, modPath)
        {
            ModProfile = modProfile;
        }

        public ModProfile ModProfile { get; set; }
    }

    public class LocalModMapData
    {
        public LocalModMapData(IModInfo modInfo, Uri modPath)
        {
            ModInfo = modInfo;
            ModPath = modPath;
        }

        public IModInfo ModInfo { get; set; }
        public Uri ModPath { get; set; }  
    }
}
