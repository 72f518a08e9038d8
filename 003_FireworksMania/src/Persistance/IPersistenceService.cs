using System.Threading;
using Cysharp.Threading.Tasks;

namespace FireworksMania.Persistance
{
    /// <summary>
    /// Saves objects to files and loads them back (JSON or binary, after the implementation).
    /// </summary>
    public interface IPersistenceService
    {
        T LoadFromFile<T>(string filePath);

        UniTask<T> LoadFromFileAsync<T>(string filePath, CancellationToken token);

        void SaveToFile(object state, string filePath);

        /// <summary>
        /// The typed form of SaveToFile, for callers that name the saved type.
        /// </summary>
        void SaveToFile<T>(T state, string filePath) => SaveToFile((object)state, filePath);

        UniTask SaveToFileAsync(object state, string filePath, CancellationToken token);
    }
}
