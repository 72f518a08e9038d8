// Stand-in for Code Stage Anti-Cheat's code hash generator (CodeStage.AntiCheat.Genuine.CodeHash): hashes the game's loaded script assemblies with SHA-1 and reports through HashGenerated.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using CodeStage.AntiCheat.Utils;

namespace CodeStage.AntiCheat.Genuine.CodeHash
{
    public static class CodeHashGenerator
    {
        public static event Action<HashGeneratorResult> HashGenerated;

        /// <summary>
        /// Hashes each loaded script assembly file (those built against the engine) and a summary
        /// hash over all of them, then raises HashGenerated.
        /// </summary>
        public static void Generate()
        {
            HashGeneratorResult result;
            try
            {
                string engine = typeof(UnityEngine.Object).Assembly.GetName().Name;
                var sha1 = new SHA1Wrapper();
                string[] fileHashes = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic && a.Location.Length > 0 && a.GetReferencedAssemblies().Any(n => n.Name == engine))
                    .Select(a => StringUtils.HashBytesToHexString(sha1.ComputeHash(File.ReadAllBytes(a.Location))))
                    .OrderBy(h => h, StringComparer.Ordinal)
                    .ToArray();
                if (fileHashes.Length == 0)
                {
                    result = new HashGeneratorResult(null, fileHashes, "No script assembly file found to hash.");
                }
                else
                {
                    string summary = StringUtils.HashBytesToHexString(sha1.ComputeHash(StringUtils.StringToBytes(string.Concat(fileHashes))));
                    result = new HashGeneratorResult(summary, fileHashes, null);
                }
                sha1.Clear();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                result = new HashGeneratorResult(null, Array.Empty<string>(), ex.Message);
            }
            HashGenerated?.Invoke(result);
        }
    }

    public sealed class HashGeneratorResult
    {
        private readonly HashSet<string> _fileHashes;

        internal HashGeneratorResult(string summaryHash, IEnumerable<string> fileHashes, string errorMessage)
        {
            SummaryHash = summaryHash;
            _fileHashes = new HashSet<string>(fileHashes, StringComparer.OrdinalIgnoreCase);
            ErrorMessage = errorMessage;
        }

        public bool Success => ErrorMessage == null;

        public string ErrorMessage { get; }

        public string SummaryHash { get; }

        public bool HasFileHash(string hash) => _fileHashes.Contains(hash);
    }
}
