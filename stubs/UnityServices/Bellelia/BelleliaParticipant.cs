// Stand-in for Unity.Services.Bellelia.BelleliaParticipant: a member of a chat channel, with its local mute state and the audio source its voice plays from.
using System;
using UnityEngine;

namespace Unity.Services.Bellelia
{
    public class BelleliaParticipant
    {
        private AudioSource _tapAudioSource;
        private bool _isMuted;

        internal BelleliaParticipant(string playerId, string displayName, bool isSelf)
        {
            PlayerId = playerId;
            DisplayName = displayName;
            IsSelf = isSelf;
        }

        public event Action ParticipantMuteStateChanged;

        public string PlayerId { get; }

        public string DisplayName { get; }

        public bool IsSelf { get; }

        public bool IsMuted
        {
            get => _isMuted;
            internal set
            {
                if (_isMuted != value)
                {
                    _isMuted = value;
                    ParticipantMuteStateChanged?.Invoke();
                }
            }
        }

        public AudioSource ParticipantTapAudioSource
        {
            get
            {
                if (_tapAudioSource == null)
                {
                    _tapAudioSource = new GameObject($"Bellelia participant tap ({DisplayName})").AddComponent<AudioSource>();
                }
                return _tapAudioSource;
            }
        }

        public void MutePlayerLocally()
        {
            IsMuted = true;
        }

        public void UnmutePlayerLocally()
        {
            IsMuted = false;
        }
    }
}
