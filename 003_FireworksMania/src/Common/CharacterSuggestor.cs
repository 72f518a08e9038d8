/*
 * Feeds character definition ids to the command console's autocomplete. Parameters carrying
 * CharacterSuggestorAttribute get the CharacterTag, and CharacterSuggestor answers only for that
 * tag, listing every key of the mod manager's CharacterDefinitions as a raw suggestion.
 */
using FireworksMania.Modding;
using System.Collections.Generic;
using System.Linq;
using QFSW.QC;

namespace FireworksMania.Common
{
    public sealed class CharacterSuggestorAttribute : SuggestorTagAttribute
    {
        private readonly IQcSuggestorTag[] _tags = { new CharacterTag() };
        public override IQcSuggestorTag[] GetSuggestorTags() => _tags;
    }

    public class CharacterSuggestor : BasicCachedQcSuggestor<string>
    {
        protected override bool CanProvideSuggestions(SuggestionContext context, SuggestorOptions options) => context.HasTag<CharacterTag>();

        protected override IQcSuggestion ItemToSuggestion(string characterDefId) => new RawSuggestion(characterDefId, true);

        protected override IEnumerable<string> GetItems(SuggestionContext context, SuggestorOptions options) => ModManager.Instance.CharacterDefinitions.Keys.Select(x => x);
    }
}
