using System.Collections.Generic;
using DarkTonic.MasterAudio;
using QFSW.QC;

namespace FireworksMania
{
    /// <summary>
    /// Put this on a console command parameter to have the suggestor below offer the names of the
    /// game's sound groups.
    /// </summary>
    public sealed class GameSoundNameAttribute : SuggestorTagAttribute
    {
        private readonly IQcSuggestorTag[] _tags = { new GameSoundNameTag() };
        public override IQcSuggestorTag[] GetSuggestorTags() => _tags;
    }

    public struct GameSoundNameTag : IQcSuggestorTag { }

    public class GameSoundNameSuggestor : BasicCachedQcSuggestor<string>
    {
        protected override bool CanProvideSuggestions(SuggestionContext context, SuggestorOptions options) => context.HasTag<GameSoundNameTag>();

        protected override IQcSuggestion ItemToSuggestion(string groupName) => new RawSuggestion(groupName, true);

        protected override IEnumerable<string> GetItems(SuggestionContext context, SuggestorOptions options) => MasterAudio.Instance.GroupNames;
    }
}
