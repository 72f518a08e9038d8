/*
 * Gives console command parameters marked with InventoryEntityIdAttribute auto-completion. The
 * attribute supplies an InventoryEntityIdTag, and the suggestor responds only to contexts carrying
 * that tag. It offers every key of InventoryManager.Instance.Items as a raw suggestion.
 */
using FireworksMania.Common;
using FireworksMania.Inventory;
using JetBrains.Annotations;
using QFSW.QC;
using QFSW.QC.Suggestors.Tags;

namespace QFSW.QC.Suggestors
{
    [MeansImplicitUse, BaseTypeRequired(typeof(InventoryEntityIdSuggestor))]
    public sealed class InventoryEntityIdAttribute : SuggestorTagAttribute
    {
        public override IQcSuggestorTag[] GetSuggestorTags() => _tags;

        /// <summary>
        /// A single default tag instance is shared by every use of the attribute, since the tag
        /// struct has no fields.
        /// </summary>
        private readonly IQcSuggestorTag[] _tags = { default(InventoryEntityIdTag) };
    }
}

namespace QFSW.QC.Suggestors.Tags
{
    public struct InventoryEntityIdTag : IQcSuggestorTag { }

    public class InventoryEntityIdSuggestor : BasicCachedQcSuggestor<string>
    {
        protected override bool CanProvideSuggestions(SuggestionContext context, SuggestorOptions options)
        {
            return context.HasTag<InventoryEntityIdTag>();
        }

        protected override IQcSuggestion ItemToSuggestion(string entityId)
        {
            return new RawSuggestion(entityId, true);
        }

        protected override System.Collections.Generic.IEnumerable<string> GetItems(
            SuggestionContext context, SuggestorOptions options)
        {
            return InventoryManager.Instance.Items.Keys;
        }
    }
}
