// Stand-in for Unity.Services.Lobbies.Models.DataObject and PlayerDataObject: a lobby or player data value with its visibility (and, for lobby data, its query index).
namespace Unity.Services.Lobbies.Models
{
    public class DataObject
    {
        public enum VisibilityOptions
        {
            Public,
            Member,
            Private
        }

        public enum IndexOptions
        {
            S1 = 1
        }

        public DataObject(VisibilityOptions visibility, string value = default, IndexOptions index = default)
        {
            Visibility = visibility;
            Value = value;
            Index = index;
        }

        public VisibilityOptions Visibility { get; }
        public string Value { get; }
        public IndexOptions Index { get; }
    }

    public class PlayerDataObject
    {
        public enum VisibilityOptions
        {
            Public,
            Member,
            Private
        }

        public PlayerDataObject(VisibilityOptions visibility, string value = default)
        {
            Visibility = visibility;
            Value = value;
        }

        public VisibilityOptions Visibility { get; }
        public string Value { get; }
    }
}
