// Stand-in for the Bellelia voice and text chat service (Unity.Services.Bellelia): channels kept in-process, so a channel's members are this process's user; text messages reach them through ChannelMessageReceived.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using UnityEngine;

namespace Unity.Services.Bellelia
{
    public enum ChatCapability
    {
        TextAndAudio
    }

    public class LoginOptions
    {
        public string DisplayName { get; set; }
    }

    public sealed class BelleliaService
    {
        private readonly Dictionary<string, List<BelleliaParticipant>> _channels = new Dictionary<string, List<BelleliaParticipant>>();
        private string _playerId;
        private string _displayName;

        public static BelleliaService Instance { get; } = new BelleliaService();

        public event Action<BelleliaMessage> ChannelMessageReceived;
        public event Action<BelleliaParticipant> ParticipantAddedToChannel;
        public event Action<BelleliaParticipant> ParticipantRemovedFromChannel;
#pragma warning disable CS0067 // raised when the connection to the server drops, which cannot happen in-process
        public event Action ConnectionRecovering;
        public event Action ConnectionRecovered;
        public event Action ConnectionFailedToRecover;
#pragma warning restore CS0067

        public bool IsLoggedIn => _playerId != null;

        public bool IsInputDeviceMuted { get; private set; }

        public Task InitializeAsync()
        {
            UnityServices.Options.Values.TryGetValue("bellelia-server", out string server);
            Debug.Log($"[Bellelia] Initialised (server '{server}')");
            return Task.CompletedTask;
        }

        public Task LoginAsync(LoginOptions options = null)
        {
            _playerId = AuthenticationService.Instance.PlayerId ?? Guid.NewGuid().ToString("N");
            _displayName = options?.DisplayName ?? _playerId;
            return Task.CompletedTask;
        }

        public Task JoinGroupChannelAsync(string channelName, ChatCapability chatCapability)
        {
            if (!IsLoggedIn)
            {
                return Task.FromException(new InvalidOperationException("Log in to Bellelia before joining a channel"));
            }

            if (!_channels.ContainsKey(channelName))
            {
                var self = new BelleliaParticipant(_playerId, _displayName, true);
                self.IsMuted = IsInputDeviceMuted;
                _channels.Add(channelName, new List<BelleliaParticipant> { self });
                ParticipantAddedToChannel?.Invoke(self);
            }
            return Task.CompletedTask;
        }

        public Task LeaveChannelAsync(string channelName)
        {
            if (_channels.Remove(channelName, out var participants))
            {
                foreach (BelleliaParticipant participant in participants)
                {
                    ParticipantRemovedFromChannel?.Invoke(participant);
                }
            }
            return Task.CompletedTask;
        }

        public Task SendChannelTextMessageAsync(string channelName, string message)
        {
            if (!_channels.ContainsKey(channelName))
            {
                return Task.FromException(new InvalidOperationException($"Not a member of channel '{channelName}'"));
            }

            ChannelMessageReceived?.Invoke(new BelleliaMessage(channelName, _playerId, _displayName, message, DateTime.Now));
            return Task.CompletedTask;
        }

        public void MuteInputDevice()
        {
            SetInputDeviceMuted(true);
        }

        public void UnmuteInputDevice()
        {
            SetInputDeviceMuted(false);
        }

        private void SetInputDeviceMuted(bool muted)
        {
            IsInputDeviceMuted = muted;
            foreach (BelleliaParticipant self in _channels.Values.SelectMany(x => x).Where(x => x.IsSelf))
            {
                self.IsMuted = muted;
            }
        }
    }
}
