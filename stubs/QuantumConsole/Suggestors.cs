// Stand-in for Quantum Console's suggestor types (QFSW.QC): the base types the game's suggestors build on; no console UI asks them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace QFSW.QC
{
    public interface IQcSuggestorTag
    {
    }

    public interface IQcSuggestion
    {
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public abstract class SuggestorTagAttribute : Attribute
    {
        public abstract IQcSuggestorTag[] GetSuggestorTags();
    }

    public class SuggestorOptions
    {
    }

    public class SuggestionContext
    {
        public IQcSuggestorTag[] Tags { get; set; } = Array.Empty<IQcSuggestorTag>();

        public bool HasTag<TTag>() where TTag : IQcSuggestorTag => Tags.OfType<TTag>().Any();
    }

    public class RawSuggestion : IQcSuggestion
    {
        public RawSuggestion(string value, bool singleLiteral = false)
        {
            Value = value;
            SingleLiteral = singleLiteral;
        }

        public string Value { get; }

        public bool SingleLiteral { get; }
    }

    /// <summary>
    /// Quantum Console's class implements IQcSuggestor and caches what GetItems and
    /// ItemToSuggestion produce. This stub declares only the abstract members, and nothing calls
    /// them.
    /// </summary>
    public abstract class BasicCachedQcSuggestor<TItem>
    {
        protected abstract bool CanProvideSuggestions(SuggestionContext context, SuggestorOptions options);

        protected abstract IQcSuggestion ItemToSuggestion(TItem item);

        protected abstract IEnumerable<TItem> GetItems(SuggestionContext context, SuggestorOptions options);
    }
}
