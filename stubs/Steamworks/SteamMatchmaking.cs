// Stand-in for Steamworks.SteamMatchmaking: Steam lobbies kept in-process; entering one raises OnLobbyEntered.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
    public enum RoomEnter
    {
        Success = 1,
        DoesntExist = 2,
        NotAllowed = 3,
        Full = 4,
        Error = 5
    }

    public static class SteamMatchmaking
    {
        private const ulong LobbyIdBase = 109775240917319680UL;

        /// <summary>
        /// Unlike Steam's lobby service, lobbies exist only in this dictionary, so only code in the
        /// same process can find or enter them. Ids are LobbyIdBase plus a counter that restarts
        /// with each process.
        /// </summary>
        internal static readonly Dictionary<ulong, LobbyState> Lobbies = new Dictionary<ulong, LobbyState>();
        private static ulong _lastLobby;

        public static event Action<Lobby> OnLobbyEntered;

        public static Task<Lobby?> CreateLobbyAsync(int maxMembers = 100)
        {
            if (!SteamClient.IsValid)
            {
                return Task.FromResult<Lobby?>(null);
            }

            var state = new LobbyState { Owner = SteamClient.SteamId.Value, MaxMembers = maxMembers };
            ulong id = LobbyIdBase + ++_lastLobby;
            Lobbies.Add(id, state);
            Enter(id);
            return Task.FromResult<Lobby?>(new Lobby(id));
        }

        public static Task<Lobby?> JoinLobbyAsync(SteamId lobbyId)
        {
            return Task.FromResult<Lobby?>(Enter(lobbyId) == RoomEnter.Success ? new Lobby(lobbyId) : null);
        }

        internal static RoomEnter Enter(SteamId lobbyId)
        {
            if (!SteamClient.IsValid)
            {
                return RoomEnter.Error;
            }

            if (!Lobbies.TryGetValue(lobbyId.Value, out LobbyState state))
            {
                return RoomEnter.DoesntExist;
            }

            ulong me = SteamClient.SteamId.Value;
            if (state.Members.Contains(me))
            {
                return RoomEnter.Success;
            }

            if (!state.Joinable && state.Owner != me)
            {
                return RoomEnter.NotAllowed;
            }

            if (state.Members.Count >= state.MaxMembers)
            {
                return RoomEnter.Full;
            }

            state.Members.Add(me);
            OnLobbyEntered?.Invoke(new Lobby(lobbyId));
            return RoomEnter.Success;
        }

        internal sealed class LobbyState
        {
            public ulong Owner;
            public int MaxMembers;
            public bool Joinable = true;
            public bool FriendsOnly;
            public ulong GameServer;
            public readonly List<ulong> Members = new List<ulong>();
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
        }
    }
}
