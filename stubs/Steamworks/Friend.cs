// Stand-in for Steamworks.Friend (a Steam user seen from the local user): the local user and the friends named in STEAM_FRIENDS are known, with no presence (offline) and no avatars.
using System.Threading.Tasks;
using Steamworks.Data;
using UnityEngine;

namespace Steamworks
{
    public enum FriendState
    {
        Offline = 0,
        Online = 1
    }

    public struct Friend
    {
        public SteamId Id;

        public Friend(SteamId steamid)
        {
            Id = steamid;
        }

        public bool IsMe => SteamClient.IsValid && Id.Value == SteamClient.SteamId.Value;

        public string Name => IsMe ? SteamClient.Name : SteamFriends.NameOf(Id) ?? "[unknown]";

        public FriendState State => IsMe ? FriendState.Online : FriendState.Offline;

        public Task<Image?> GetMediumAvatarAsync()
        {
            return Task.FromResult<Image?>(null);
        }

        public bool InviteToGame(string connectString)
        {
            Debug.Log($"Steam: invite '{connectString}' sent to {Id}");
            return SteamClient.IsValid;
        }
    }
}
