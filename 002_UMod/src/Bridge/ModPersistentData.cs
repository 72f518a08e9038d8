/*
 * Keeps a mod's key-value data in memory, each value tagged with one of four types, and writes it
 * to or reads it from a binary file. Every Save call and ClearAll sets a dirty flag. SerializeFile
 * checks that flag, so a file is written only after a change, and a finished write clears the
 * flag. The file holds a fixed header int, an entry count, then each entry as key, type byte and
 * value. DeserializeFile reads that same layout back and replaces all current data.
 */
namespace UMod.Bridge
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using UMod.Shared;

    /// <inheritdoc cref="IModPersistentData"/>
    internal sealed class ModPersistentData : IModPersistentData
    {
        /// <summary>
        /// Written first by SerializeFile and compared on read; a file whose first four bytes
        /// differ is rejected with a warning.
        /// </summary>
        private const int UMODDATAHEADER = 1146047829;

        public bool IsDirty => this.isDirty;

        private Dictionary<string, ModPersistentValue> data = new Dictionary<string, ModPersistentValue>();

        private bool isDirty = false;

        /// <inheritdoc cref="IModPersistentData.HasData"/>
        public bool HasData => data.Count > 0;

        /// <inheritdoc cref="IModPersistentData.AllKeys"/>
        public IEnumerable<string> AllKeys => data.Keys;

        /// <inheritdoc cref="IModPersistentData.ClearAll()"/>
        public void ClearAll()
        {
            data.Clear();
            isDirty = true;
        }

        /// <inheritdoc cref="IModPersistentData.Exists(string)"/>
        public bool Exists(string key)
        {
            return data.ContainsKey(key);
        }

        /// <inheritdoc cref="IModPersistentData.SaveBool(string, bool)"/>
        public void SaveBool(string key, bool value)
        {
            if (data.ContainsKey(key))
            {
                // Overwriting a key also replaces its type, so calling SaveInt and then SaveString
                // on the same key leaves only the string.
                data[key] = new ModPersistentValue { type = ModPersistentType.Bool, value = value };
            }
            else
            {
                data.Add(key, new ModPersistentValue { type = ModPersistentType.Bool, value = value });
            }
            isDirty = true;
        }

        /// <inheritdoc cref="IModPersistentData.SaveFloat(string, float)"/>
        public void SaveFloat(string key, float value)
        {
            if (data.ContainsKey(key))
            {
                data[key] = new ModPersistentValue { type = ModPersistentType.Float, value = value };
            }
            else
            {
                data.Add(key, new ModPersistentValue { type = ModPersistentType.Float, value = value });
            }
            isDirty = true;
        }

        /// <inheritdoc cref="IModPersistentData.SaveInt(string, int)"/>
        public void SaveInt(string key, int value)
        {
            if (data.ContainsKey(key))
            {
                data[key] = new ModPersistentValue { type = ModPersistentType.Int, value = value };
            }
            else
            {
                data.Add(key, new ModPersistentValue { type = ModPersistentType.Int, value = value });
            }
            isDirty = true;
        }

        /// <inheritdoc cref="IModPersistentData.SaveString(string, string)"/>
        public void SaveString(string key, string value)
        {
            if (data.ContainsKey(key))
            {
                data[key] = new ModPersistentValue { type = ModPersistentType.String, value = value };
            }
            else
            {
                data.Add(key, new ModPersistentValue { type = ModPersistentType.String, value = value });
            }
            isDirty = true;
        }

        /// <inheritdoc cref="IModPersistentData.LoadBool(string, bool)"/>
        public bool LoadBool(string key, bool errorValue = false)
        {
            if (data.ContainsKey(key))
            {
                // A stored value of another type counts as missing. After SaveInt("lives", 3),
                // LoadBool("lives", true) returns true; LoadInt is needed to get 3.
                if (data[key].type == ModPersistentType.Bool)
                    return (bool)data[key].value;
            }
            return errorValue;
        }

        /// <inheritdoc cref="IModPersistentData.LoadFloat(string, float)"/>
        public float LoadFloat(string key, float errorValue = 0)
        {
            if (data.ContainsKey(key))
            {
                if (data[key].type == ModPersistentType.Float)
                    return (float)data[key].value;
            }
            return errorValue;
        }

        /// <inheritdoc cref="IModPersistentData.LoadInt(string, int)"/>
        public int LoadInt(string key, int errorValue = 0)
        {
            if (data.ContainsKey(key))
            {
                if (data[key].type == ModPersistentType.Int)
                    return (int)data[key].value;
            }
            return errorValue;
        }

        /// <inheritdoc cref="IModPersistentData.LoadString(string, string)"/>
        public string LoadString(string key, string errorValue)
        {
            if (data.ContainsKey(key))
            {
                if (data[key].type == ModPersistentType.String)
                    return (string)data[key].value;
            }
            return errorValue;
        }

        /// <inheritdoc cref="IModPersistentData.SerializeFile(string)"/>
        public void SerializeFile(string filePath)
        {
            // Nothing is written unless a Save call or ClearAll has happened since construction or
            // since the last completed write.
            if (!isDirty)
                return;

            FileInfo file = new FileInfo(filePath);

            // Do not save file if contains no data
            if (data.Count == 0)
            {
                // With no entries, any existing file is deleted instead of writing a header with a
                // zero count; a failed delete is ignored.
                if (file.Exists)
                {
                    // delete the file if it exists on disk
                    try { file.Delete(); }
                    catch { /* Catch file lock errors (Sandbox-IO might throw errors over time if player changes save destination) */ }
                }
                return;
            }

            // ensure that the save directories exist!
            file.Directory.Create();

            // File.Create truncates any earlier file, so the output holds only the current
            // entries.
            using (BinaryWriter writer = new BinaryWriter(File.Create(filePath)))
            {
                // save stuff
                writer.Write(UMODDATAHEADER);
                // The count tells the reader how many entries to loop over, because nothing marks
                // the end of the entries.
                writer.Write(data.Count);

                foreach (var entry in data)
                {
                    // store data names and types
                    writer.Write(entry.Key);
                    // The type byte comes before the value so the reader knows what to read next:
                    // one byte for a bool, four for an int or a float, or a length-prefixed
                    // string.
                    writer.Write((byte)entry.Value.type);

                    // store data
                    switch (entry.Value.type)
                    {
                        case ModPersistentType.Bool:
                            writer.Write((bool)entry.Value.value);
                            break;
                        case ModPersistentType.Int:
                            writer.Write((int)entry.Value.value);
                            break;
                        case ModPersistentType.Float:
                            writer.Write((float)entry.Value.value);
                            break;
                        case ModPersistentType.String:
                            // A null string is stored as empty; it reads back as "".
                            writer.Write((string)entry.Value.value ?? string.Empty);
                            break;
                    }
                }
            }
            // Cleared only after the using block has closed the file, so an exception during
            // writing leaves the data marked dirty.
            isDirty = false;
        }

        /// <inheritdoc cref="IModPersistentData.DeserializeFile(string)"/>
        public void DeserializeFile(string filePath)
        {
            // Existing entries are dropped before the file is opened or checked. An unrecognised
            // file leaves the store empty, and so does a missing file, which makes File.OpenRead
            // throw.
            data.Clear();
            using (BinaryReader reader = new BinaryReader(File.OpenRead(filePath)))
            {
                if (!(UMODDATAHEADER == reader.ReadInt32()))
                {
                    // File not recognized
                    Log.Warning(this, "Failed to read mod persistent data from '", filePath, "'. The file is not a recognised uMod format");
                    return;
                }

                int dataCount = reader.ReadInt32();
                for (int i = 0; i < dataCount; i++)
                {
                    // read data names and type
                    string dataName = reader.ReadString();
                    // The byte is cast straight to the enum. A value that matches none of the four
                    // cases leaves value null, and the check below skips that entry.
                    ModPersistentType type = (ModPersistentType)reader.ReadByte();

                    // read data
                    object value = null;
                    switch (type)
                    {
                        case ModPersistentType.Bool:
                            value = reader.ReadBoolean();
                            break;
                        case ModPersistentType.Int:
                            value = reader.ReadInt32();
                            break;
                        case ModPersistentType.Float:
                            value = reader.ReadSingle();
                            break;
                        case ModPersistentType.String:
                            value = reader.ReadString();
                            break;
                    }

                    // add value if succesfully deserialized
                    if (value != null)
                    {
                        // Loaded entries do not set the dirty flag, so SerializeFile does not
                        // rewrite a freshly loaded store until something changes.
                        data.Add(dataName, new ModPersistentValue { type = type, value = value });
                    }
                }
            }
        }
    }
}
