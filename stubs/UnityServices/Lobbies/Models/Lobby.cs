// Stand-in for Unity.Services.Lobbies.Models.Lobby and Player: a lobby as the Lobby service returns it, with the data its caller may see.
using System;
using System.Collections.Generic;

namespace Unity.Services.Lobbies.Models
{
    public class Lobby
    {
        public string Id { get; set; }
        public string LobbyCode { get; set; }
        public string Name { get; set; }
        public int MaxPlayers { get; set; }
        public List<Player> Players { get; set; } = new List<Player>();
        public Dictionary<string, DataObject> Data { get; set; } = new Dictionary<string, DataObject>();
    }

    public class Player
    {
        public string Id { get; set; }
        public DateTime LastUpdated { get; set; }
        public Dictionary<string, PlayerDataObject> Data { get; set; } = new Dictionary<string, PlayerDataObject>();
    }
}
