using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace FireworksMania.Persistance
{
    public class BinaryPersistenceService : IPersistenceService
    {
        public T LoadFromFile<T>(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return default;
            }
            
            BinaryFormatter formatter = new BinaryFormatter();
            T returnValue;
            using (FileStream stream = new FileStream(filePath, FileMode.Open))
            {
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
    }
}
