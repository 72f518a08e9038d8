/*
 * Binds this remote player to its channel participant when one joins. Other participants are
 * ignored. The voice audio is moved to the player's head, and the current mute state is applied
 * once.
 */
using FireworksMania.Core.Utilities;
using Unity.Services.Bellelia;
using UnityEngine;

namespace FireworksMania.Common
{
     public partial class PlayerVoiceChatController
     {
          /// <summary>
          /// Takes the voice of the participant that is this remote player: its audio comes from the
          /// player's head, behind a low-pass filter for occlusion.
          /// </summary>
          private void BelleliaVoiceManagerOnParticipantJoinedChannel(BelleliaParticipant participant)
          {
               // The match is by reference to the participant found for this object's owner
               // client.
               if (participant != BelleliaVoiceManager.Instance.GetParticipant(OwnerClientId))
               {
                    return;
               }

               _participant = participant;
               _participant.ParticipantMuteStateChanged += OnParticipantMuteStateChanged;

               var tapAudioSource = _participant.ParticipantTapAudioSource;
               if (tapAudioSource.OrNull() != null)
               {
                    // With worldPositionStays set to false and the local position set to zero, the
                    // source sits exactly at the head.
                    tapAudioSource.transform.SetParent(_playerHeadPositionGameObject.transform, false);
                    tapAudioSource.transform.localPosition = Vector3.zero;

                    _audioLowPassFilter = tapAudioSource.GetComponent<AudioLowPassFilter>();
                    // An existing filter is reused, so a rebind never stacks a second one.
                    if (_audioLowPassFilter.OrNull() == null)
                    {
                         _audioLowPassFilter = tapAudioSource.gameObject.AddComponent<AudioLowPassFilter>();
                    }
               }

               // Applies the participant's current mute state now, not only at its next change.
               OnParticipantMuteStateChanged();
          }
     }
}
