/*
 * Saves any serializable object graph to a file with BinaryFormatter and reads it back as T. On
 * load, the nested SaveTypesBinder limits which types may be created. Saving uses a plain
 * formatter with no binder. The async variants wrap the same synchronous methods in
 * UniTask.RunOnThreadPool and pass the caller's token to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace FireworksMania.Persistance
{
    public class BinaryPersistenceService : IPersistenceService
    {
        public T LoadFromFile<T>(string filePath)
        {
            // A missing file yields default(T), which is null for reference types, so callers get
            // no exception when nothing has been saved yet.
            if (!File.Exists(filePath))
            {
                return default;
            }
            
            // Every type named in the stream goes through the binder, and one it rejects makes
            // Deserialize throw SerializationException out of this method.
            BinaryFormatter formatter = new BinaryFormatter { Binder = new SaveTypesBinder() };
            T returnValue;
            using (FileStream stream = new FileStream(filePath, FileMode.Open))
            {
                // The cast throws InvalidCastException if the stored root object is not a T.
                returnValue = (T)formatter.Deserialize(stream);
                stream.Close();
            }
            return returnValue;
        }

        public async UniTask<T> LoadFromFileAsync<T>(string filePath, CancellationToken token)
        {
            return await UniTask.RunOnThreadPool(() => LoadFromFile<T>(filePath), cancellationToken: token);
        }

        public void SaveToFile(object state, string filePath)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            // FileMode.Create truncates an existing file first, so an exception during Serialize
            // leaves it partly written.
            using (FileStream stream = new FileStream(filePath, FileMode.Create))
            {
                formatter.Serialize(stream, state);
                stream.Close();
            }
        }
        
        public async UniTask SaveToFileAsync(object state, string filePath, CancellationToken token)
        {
            await UniTask.RunOnThreadPool(() => SaveToFile(state, filePath), cancellationToken: token);
        }

        /// <summary>
        /// Reads only the types saves hold: the game's own data classes, lists and arrays of them, and plain values.
        /// </summary>
        private class SaveTypesBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Builds an assembly-qualified name; Type.GetType returns null when it cannot
                // resolve it, and that is rejected below.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsSaveType(type))
                {
                    throw new SerializationException($"'{typeName}' is not a type saves hold");
                }
                return type;
            }

            private static bool IsSaveType(Type type)
            {
                // Arrays are judged by their element type, recursively: int[][] checks int[], then
                // int.
                if (type.IsArray)
                {
                    return IsSaveType(type.GetElementType());
                }
                if (type.IsGenericType)
                {
                    // List<T> is the only generic allowed, and only when its arguments pass too:
                    // List<List<string>> is accepted, Dictionary<string, int> is not.
                    return type.GetGenericTypeDefinition() == typeof(List<>) && type.GetGenericArguments().All(IsSaveType);
                }
                // Enums are not primitive, so an enum passes only if it is declared in the same
                // assembly as this class.
                return type.IsPrimitive || type == typeof(string) || type == typeof(DateTime) || type.Assembly == typeof(BinaryPersistenceService).Assembly;
            }
        }
    }
}
