// Stand-in for Steamworks.Data.Lobby (a handle to a Steam lobby): reads and changes the in-process lobby it names.
using System.Threading.Tasks;

namespace Steamworks.Data
{
    public struct Lobby
    {
        internal Lobby(SteamId id)
        {
            Id = id;
        }

        public SteamId Id { get; }

        public Friend Owner => new Friend(State?.Owner ?? 0);

        /// <summary>
        /// Lobby state lives only in this process's SteamMatchmaking.Lobbies, not on Steam's
        /// servers. A handle with an id not found there reads empty data and owner 0, and every
        /// change it tries is refused.
        /// </summary>
        private SteamMatchmaking.LobbyState State => SteamMatchmaking.Lobbies.TryGetValue(Id.Value, out var state) ? state : null;

        private bool IsMine => SteamClient.IsValid && State?.Owner == SteamClient.SteamId.Value;

        public string GetData(string key)
        {
            return State != null && State.Data.TryGetValue(key, out string value) ? value : string.Empty;
        }

        public bool SetData(string key, string value)
        {
            if (!IsMine)
            {
                return false;
            }
            State.Data[key] = value;
            return true;
        }

        public Task<RoomEnter> Join()
        {
            return Task.FromResult(SteamMatchmaking.Enter(Id));
        }

        public void Leave()
        {
            var state = State;
            if (state == null || !state.Members.Remove(SteamClient.SteamId.Value))
            {
                return;
            }

            if (state.Members.Count == 0)
            {
                SteamMatchmaking.Lobbies.Remove(Id.Value);
            }
            else if (state.Owner == SteamClient.SteamId.Value)
            {
                state.Owner = state.Members[0];
            }
        }

        public bool SetFriendsOnly()
        {
            return SetFriendsOnly(true);
        }

        public bool SetPublic()
        {
            return SetFriendsOnly(false);
        }

        public bool SetJoinable(bool b)
        {
            if (!IsMine)
            {
                return false;
            }
            State.Joinable = b;
            return true;
        }

        public void SetGameServer(SteamId steamServer)
        {
            if (IsMine)
            {
                State.GameServer = steamServer.Value;
            }
        }

        public bool GetGameServer(ref uint ip, ref ushort port, ref SteamId serverId)
        {
            if (State == null || State.GameServer == 0)
            {
                return false;
            }
            ip = 0;
            port = 0;
            serverId = State.GameServer;
            return true;
        }

        private bool SetFriendsOnly(bool friendsOnly)
        {
            if (!IsMine)
            {
                return false;
            }
            State.FriendsOnly = friendsOnly;
            return true;
        }
    }
}
