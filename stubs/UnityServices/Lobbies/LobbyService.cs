// Stand-in for Unity.Services.Lobbies (Unity's lobby server): lobbies kept in memory for this process, with the service's rules on members, hosts, visibility and heartbeats.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Lobbies.Models;

namespace Unity.Services.Lobbies
{
    public sealed class LobbyService
    {
        private const double InactiveAfterSeconds = 30;
        private const string CodeCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        private readonly List<Record> _lobbies = new List<Record>();
        private readonly Random _random = new Random();

        public static LobbyService Instance { get; } = new LobbyService();

        public Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options = null)
        {
            return Answer(me =>
            {
                // The service also rejects more than 100 player slots; this stub accepts any count
                // from 1 upwards.
                if (string.IsNullOrEmpty(lobbyName) || maxPlayers < 1)
                {
                    throw new LobbyServiceException("A lobby needs a name and at least one player slot");
                }

                // Unlike the package's MotionBlur, which has shutter angle and sample count
                // parameters, this stub has no parameters of its own, so only its type and the
                // active flag can be read or set.
                var record = new Record
                {
                    Id = Guid.NewGuid().ToString("N"),
                    LobbyCode = new string(Enumerable.Range(0, 6).Select(_ => CodeCharacters[_random.Next(CodeCharacters.Length)]).ToArray()),
                    Name = lobbyName,
                    MaxPlayers = maxPlayers,
                    IsPrivate = options?.IsPrivate ?? false,
                    HostId = me,
                    LastHeartbeat = DateTime.UtcNow,
                    Data = new Dictionary<string, DataObject>(options?.Data ?? new Dictionary<string, DataObject>())
                };
                record.Players.Add(new Player { Id = me, LastUpdated = DateTime.UtcNow });
                _lobbies.Add(record);
                return View(record, me);
            });
        }

        public Task<Lobby> GetLobbyAsync(string lobbyId)
        {
            return Answer(me =>
            {
                Record record = Find(lobbyId);
                if (!record.Players.Any(x => x.Id == me))
                {
                    throw new LobbyServiceException($"Player '{me}' is not a member of lobby '{lobbyId}'");
                }
                return View(record, me);
            });
        }

        public Task<QueryResponse> QueryLobbiesAsync(QueryLobbiesOptions options = null)
        {
            options ??= new QueryLobbiesOptions();
            // Here each filter is only an equality test: it matches a lobby when one of the
            // lobby's public data entries has an index with the same number as the filter's field
            // and a value equal to the filter's value. Every filter must match.
            return Answer(me => new QueryResponse
            {
                Results = _lobbies
                    .Where(x => !x.IsPrivate && (DateTime.UtcNow - x.LastHeartbeat).TotalSeconds < InactiveAfterSeconds)
                    .Where(x => (options.Filters ?? new List<QueryFilter>()).All(filter => x.Data.Values.Any(data =>
                        data.Visibility == DataObject.VisibilityOptions.Public && (int)data.Index == (int)filter.Field && data.Value == filter.Value)))
                    .Take(options.Count)
                    .Select(x => View(x, me))
                    .ToList()
            });
        }

        public Task<Lobby> JoinLobbyByCodeAsync(string lobbyCode)
        {
            return Answer(me => Join(_lobbies.FirstOrDefault(x => string.Equals(x.LobbyCode, lobbyCode, StringComparison.OrdinalIgnoreCase))
                ?? throw new LobbyServiceException($"Lobby with code '{lobbyCode}' not found"), me));
        }

        public Task<Lobby> JoinLobbyByIdAsync(string lobbyId)
        {
            return Answer(me => Join(Find(lobbyId), me));
        }

        public Task<List<string>> GetJoinedLobbiesAsync()
        {
            return Answer(me => _lobbies.Where(x => x.Players.Any(p => p.Id == me)).Select(x => x.Id).ToList());
        }

        public Task<Lobby> UpdatePlayerAsync(string lobbyId, string playerId, UpdatePlayerOptions options)
        {
            return Answer(me =>
            {
                Record record = Find(lobbyId);
                Player player = FindPlayer(record, playerId);
                if (playerId != me)
                {
                    throw new LobbyServiceException($"Player '{me}' may not update player '{playerId}'");
                }

                foreach (var entry in options?.Data ?? new Dictionary<string, PlayerDataObject>())
                {
                    if (entry.Value == null)
                    {
                        player.Data.Remove(entry.Key);
                    }
                    else
                    {
                        player.Data[entry.Key] = entry.Value;
                    }
                }
                player.LastUpdated = DateTime.UtcNow;
                return View(record, me);
            });
        }

        public Task RemovePlayerAsync(string lobbyId, string playerId)
        {
            return Answer(me =>
            {
                Record record = Find(lobbyId);
                Player player = FindPlayer(record, playerId);
                if (playerId != me && record.HostId != me)
                {
                    throw new LobbyServiceException($"Player '{me}' may not remove player '{playerId}'");
                }

                record.Players.Remove(player);
                if (record.Players.Count == 0)
                {
                    _lobbies.Remove(record);
                }
                else if (record.HostId == playerId)
                {
                    record.HostId = record.Players[0].Id;
                }
                return true;
            });
        }

        public Task SendHeartbeatPingAsync(string lobbyId)
        {
            return Answer(me =>
            {
                FindHostedBy(lobbyId, me).LastHeartbeat = DateTime.UtcNow;
                return true;
            });
        }

        public Task DeleteLobbyAsync(string lobbyId)
        {
            return Answer(me => _lobbies.Remove(FindHostedBy(lobbyId, me)));
        }

        /// <summary>
        /// Unlike the service, which answers over the network, each call here runs at once under a
        /// lock on the lobby list. It returns a task that has already completed, or one already
        /// faulted with the exception the request threw.
        /// </summary>
        private Task<T> Answer<T>(Func<string, T> request)
        {
            try
            {
                if (!AuthenticationService.Instance.IsSignedIn)
                {
                    throw new LobbyServiceException("The player is not signed in");
                }

                lock (_lobbies)
                {
                    return Task.FromResult(request(AuthenticationService.Instance.PlayerId));
                }
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }

        private Record Find(string lobbyId)
        {
            return _lobbies.FirstOrDefault(x => x.Id == lobbyId) ?? throw new LobbyServiceException($"Lobby '{lobbyId}' not found");
        }

        private Record FindHostedBy(string lobbyId, string me)
        {
            Record record = Find(lobbyId);
            if (record.HostId != me)
            {
                throw new LobbyServiceException($"Player '{me}' is not the host of lobby '{lobbyId}'");
            }
            return record;
        }

        private static Player FindPlayer(Record record, string playerId)
        {
            return record.Players.FirstOrDefault(x => x.Id == playerId) ?? throw new LobbyServiceException($"Player '{playerId}' not found in lobby '{record.Id}'");
        }

        private static Lobby Join(Record record, string me)
        {
            if (record.Players.Any(x => x.Id == me))
            {
                throw new LobbyServiceException($"Player '{me}' is already a member of lobby '{record.Id}'");
            }
            if (record.Players.Count >= record.MaxPlayers)
            {
                throw new LobbyServiceException($"Lobby '{record.Id}' is full");
            }

            record.Players.Add(new Player { Id = me, LastUpdated = DateTime.UtcNow });
            return View(record, me);
        }

        /// <summary>
        /// A copy of the lobby holding only the data the player may see: public data for all, member data for
        /// members, private lobby data for the host and private player data for that player.
        /// </summary>
        private static Lobby View(Record record, string me)
        {
            bool isMember = record.Players.Any(x => x.Id == me);
            return new Lobby
            {
                Id = record.Id,
                LobbyCode = record.LobbyCode,
                Name = record.Name,
                MaxPlayers = record.MaxPlayers,
                Data = record.Data
                    .Where(x => x.Value.Visibility == DataObject.VisibilityOptions.Public
                        || (x.Value.Visibility == DataObject.VisibilityOptions.Member && isMember)
                        || record.HostId == me)
                    .ToDictionary(x => x.Key, x => x.Value),
                Players = record.Players.Select(player => new Player
                {
                    Id = player.Id,
                    LastUpdated = player.LastUpdated,
                    Data = player.Data
                        .Where(x => x.Value.Visibility == PlayerDataObject.VisibilityOptions.Public
                            || (x.Value.Visibility == PlayerDataObject.VisibilityOptions.Member && isMember)
                            || player.Id == me)
                        .ToDictionary(x => x.Key, x => x.Value)
                }).ToList()
            };
        }

        private sealed class Record : Lobby
        {
            public bool IsPrivate;
            public string HostId;
            public DateTime LastHeartbeat;
        }
    }
}
