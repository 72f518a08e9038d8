/*
 * Answers name, path, folder, extension, index and id queries over a fixed array of asset infos by
 * scanning it in order. Queries and stored names both pass through Normalize before comparing, and
 * the one StringComparison chosen at construction governs every string test. Find and FindIndexed
 * share Matches, which tries each item's full name and then its relative name. Find returns the
 * first matching item in array order.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace UMod
{
    /// <summary>
    /// Finds assets by name. A query may be the full path or the relative name, with or without the
    /// extension and with or without a leading "/"; "\" counts as "/". An indexed query "name"
    /// finds the assets "name[0]", "name[1]", ... in index order.
    /// </summary>
    internal sealed class ModAssetsLookup<T> : IModAssetsIndex<T> where T : IModAssetInfo
    {
        /// <summary>
        /// Never null and scanned in order, so among duplicate names or ids the earliest entry wins
        /// every single-result lookup.
        /// </summary>
        private readonly T[] items;
        private readonly StringComparison comparison;

        public ModAssetsLookup(T[] items, bool ignoreCase)
        {
            // A null array becomes empty, so every lookup then returns -1, false, null or an empty
            // array instead of throwing.
            this.items = items ?? new T[0];
            comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        }

        public int AssetNameToID(string assetNameOrPath)
        {
            T item = Find(assetNameOrPath);
            // -1 means no asset matched the query.
            return item != null ? item.AssetID : -1;
        }

        public bool Exists(string nameOrPath)
        {
            return Find(nameOrPath) != null;
        }

        public bool ExistsIndexed(string nameOrPath)
        {
            return FindIndexed(nameOrPath).Length > 0;
        }

        public bool Exists(int assetID)
        {
            return items.Any(item => item.AssetID == assetID);
        }

        public string[] FindAllNames()
        {
            return items.Select(item => item.Name + item.Extension).ToArray();
        }

        public string[] FindAllRelativeNames()
        {
            return items.Select(item => item.RelativeName).ToArray();
        }

        public T[] FindAll()
        {
            // A copy, so callers cannot reorder or replace the lookup's own entries.
            return (T[])items.Clone();
        }

        public T[] FindAllWithName(string name)
        {
            return items.Where(item => string.Equals(item.Name, name, comparison)).ToArray();
        }

        public T[] FindAllWithExtension(string extension)
        {
            // Stored extensions carry the dot, so "png" and ".png" both look for ".png".
            string dotted = extension.StartsWith(".") ? extension : "." + extension;
            return items.Where(item => string.Equals(item.Extension, dotted, comparison)).ToArray();
        }

        public T[] FindAllInFolder(string path)
        {
            // Trailing slashes are reduced to one, so "Models", "Models/" and "Models\" all give
            // "Models/". A null or empty path gives "/", which no normalized name starts with, so
            // it finds nothing.
            string folder = Normalize(path).TrimEnd('/') + "/";
            return items.Where(item => Normalize(item.FullName).StartsWith(folder, comparison) || Normalize(item.RelativeName).StartsWith(folder, comparison)).ToArray();
        }

        public T[] FindAllInFolderWithExtension(string path, string extension)
        {
            // Intersect keeps the order of the folder results and drops duplicates.
            return FindAllInFolder(path).Intersect(FindAllWithExtension(extension)).ToArray();
        }

        public T Find(string nameOrPath)
        {
            string query = Normalize(nameOrPath);
            return items.FirstOrDefault(item => Matches(item, query, false));
        }

        public T[] FindIndexed(string nameOrPath)
        {
            string query = Normalize(nameOrPath);
            // Items with index -1 are skipped. For example, RelativeName "Tree[2].prefab" with
            // Extension ".prefab" loses its extension, then its "[2]", and so matches the query
            // "Tree". Results are sorted by index.
            return items.Where(item => item.AssetIndexValue != -1 && Matches(item, query, true)).OrderBy(item => item.AssetIndexValue).ToArray();
        }

        public T Find(int assetID)
        {
            return items.FirstOrDefault(item => item.AssetID == assetID);
        }

        private bool Matches(T item, string query, bool dropIndex)
        {
            foreach (string name in new[] { item.FullName, item.RelativeName })
            {
                string candidate = Normalize(name);
                // The extension is stripped only when the name ends with it under the lookup's
                // comparison.
                string withoutExtension = candidate.EndsWith(item.Extension, comparison) ? candidate.Substring(0, candidate.Length - item.Extension.Length) : candidate;

                // Indexed lookups compare only the bare name, so the query must leave out both the
                // extension and the index.
                if (dropIndex)
                    withoutExtension = Regex.Replace(withoutExtension, @"\[\d+\]$", string.Empty);
                else if (string.Equals(candidate, query, comparison) || string.Equals(candidate + item.Extension, query, comparison))
                    return true;

                if (string.Equals(withoutExtension, query, comparison))
                    return true;
            }
            return false;
        }

        private static string Normalize(string nameOrPath)
        {
            // Backslashes become slashes and all leading slashes are removed, so "\Models\Tree"
            // and "Models/Tree" compare alike.
            return (nameOrPath ?? string.Empty).Replace('\\', '/').TrimStart('/');
        }
    }
}
