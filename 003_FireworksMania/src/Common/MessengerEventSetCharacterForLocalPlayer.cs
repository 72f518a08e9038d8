/*
 * Immutable payload carrying one character definition id string, set once by the constructor and
 * read-only afterwards.
 */
namespace FireworksMania.Common
{
    internal class MessengerEventSetCharacterForLocalPlayer
    {
        public string CharacterDefinitionId { get; }

        public MessengerEventSetCharacterForLocalPlayer(string characterDefinitionId)
        {
            CharacterDefinitionId = characterDefinitionId;
        }
    }
}
