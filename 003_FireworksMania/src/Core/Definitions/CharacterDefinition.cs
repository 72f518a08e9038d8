using UnityEngine;

namespace FireworksMania.Core.Definitions
{
    /// <summary>
    /// A character a player can wear: its model prefab, the humanoid avatar that animates it and
    /// how it is shown in the character list.
    /// </summary>
    [CreateAssetMenu(fileName = "New Character Definition", menuName = "Fireworks Mania/Character Definition")]
    public class CharacterDefinition : ScriptableObject
    {
        [SerializeField] private string _id;
        [SerializeField] private string _name;
        [SerializeField] private Sprite _icon;
        [SerializeField] private GameObject _characterPrefab;
        [SerializeField] private Avatar _characterAvatar;

        public string Id => _id;
        public string Name => _name;
        public Sprite Icon => _icon;
        public GameObject CharacterPrefab => _characterPrefab;
        public Avatar CharacterAvatar => _characterAvatar;
    }
}
