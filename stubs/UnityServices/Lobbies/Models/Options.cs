// Stand-in for the Lobby service's request and response types (Unity.Services.Lobbies.Models): create, update-player and query options, query filters and the query response.
using System.Collections.Generic;

namespace Unity.Services.Lobbies.Models
{
    public class CreateLobbyOptions
    {
        public bool? IsPrivate { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
    }

    public class UpdatePlayerOptions
    {
        public Dictionary<string, PlayerDataObject> Data { get; set; }
    }

    public class QueryLobbiesOptions
    {
        public int Count { get; set; } = 10;
        public List<QueryFilter> Filters { get; set; }
    }

    public class QueryFilter
    {
        public enum FieldOptions
        {
            S1 = 1
        }

        public enum OpOptions
        {
            EQ
        }

        public QueryFilter(FieldOptions field, string value, OpOptions op)
        {
            Field = field;
            Value = value;
            Op = op;
        }

        public FieldOptions Field { get; }
        public string Value { get; }
        public OpOptions Op { get; }
    }

    public class QueryResponse
    {
        public List<Lobby> Results { get; set; } = new List<Lobby>();
    }
}
