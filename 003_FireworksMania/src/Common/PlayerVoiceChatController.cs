/*
 * Drives voice chat for one player object: push-to-talk on the local player, and voice activity
 * and occlusion on the others. For the local player, push-to-talk input unmutes the mic and
 * releasing it mutes it again, unless the player is typing. For remote players, each physics step
 * reads the loudness of the participant's tap audio source. That loudness toggles the activity
 * icon and feeds a smoothed CurrentLoudness. The same step lowers a low-pass cutoff when geometry
 * lies between the camera and that source. Both physics-step parts do nothing while _participant,
 * its audio source or the filter are null.
 */
using FireworksMania.Core.Utilities;
using FireworksMania.Input;
using Unity.Netcode;
using Unity.Services.Bellelia;
using UnityEngine;
using UnityEngine.UI;

namespace FireworksMania.Common
{
     public partial class PlayerVoiceChatController : NetworkBehaviour
     {
          [SerializeField] private GameObject _playerHeadPositionGameObject;
          [SerializeField] private Image _voiceMutedImage;
          [SerializeField] private Image _voiceActivityImage;

          private BelleliaParticipant _participant;

          private Transform _cameraTransform;

          #region LowPassFilter

          private AudioLowPassFilter _audioLowPassFilter;

          /// <summary>
          /// Beyond this distance no occlusion ray is cast and the filter opens fully.
          /// </summary>
          private const float OcclusionMaxCheckDistance = 45;
          /// <summary>
          /// Distance over which the occluded cutoff falls 1500 Hz, from 2000 toward its 500 floor.
          /// </summary>
          private const float LowCutoffFrequencyDistance = 10;
          [SerializeField] private LayerMask _occlusionMask;
          private const float LowCutoffFrequency = 500;
          private const float HighCutoffFrequency = 2000;
          private float _targetCutoffFrequency = HighCutoffFrequency;
          /// <summary>
          /// Only the hit count is used, so five slots are enough to tell blocked from clear.
          /// </summary>
          private readonly RaycastHit[] _occlusionRayCastHitNonAlloc = new RaycastHit[5];

          #endregion

          #region Activity Emitter

          /// <summary>
          /// Eased toward each raw loudness reading at 2 units per second.
          /// </summary>
          public float CurrentLoudness
          {
               get;
               private set;
          }

          #endregion

          private void Awake()
          {
               Preconditions.CheckNotNull(_playerHeadPositionGameObject, this);
               Preconditions.CheckNotNull(_voiceActivityImage, this);
               Preconditions.CheckNotNull(_voiceMutedImage, this);

               _voiceActivityImage.enabled = false;
               _voiceMutedImage.enabled = false;
          }

          public override void OnNetworkSpawn()
          {
               base.OnNetworkSpawn();
               
               // Remote players listen for participants joining and cache the main camera used for
               // occlusion rays.
               if (!IsLocalPlayer)
               {
                    BelleliaVoiceManager.Instance.OnParticipantJoinedChannel += BelleliaVoiceManagerOnParticipantJoinedChannel;
                    _cameraTransform = CameraManager.Instance.MainCamera.transform;
               }

               if (IsLocalPlayer)
               {
                    InputManager.Instance.OnCommunicationPushToTalkTriggered += InputManager_OnCommunicationPushToTalkTriggered;
                    InputManager.Instance.OnCommunicationPushToTalkCancelled += InputManager_OnCommunicationPushToTalkCancelled;
               }
          }

          public override void OnDestroy()
          {
               // Mirrors the subscriptions made in OnNetworkSpawn by the same IsLocalPlayer split.
               if (!IsLocalPlayer)
               {
                    BelleliaVoiceManager.Instance.OnParticipantJoinedChannel -= BelleliaVoiceManagerOnParticipantJoinedChannel;
               }
               else
               {
                    InputManager.Instance.OnCommunicationPushToTalkTriggered -= InputManager_OnCommunicationPushToTalkTriggered;
                    InputManager.Instance.OnCommunicationPushToTalkCancelled -= InputManager_OnCommunicationPushToTalkCancelled;
               }
               
               base.OnDestroy();
          }

          private void InputManager_OnCommunicationPushToTalkTriggered()
          {
               // Text input contexts skip both mute and unmute, so typing with the push-to-talk
               // key leaves the mic as it is.
               switch (InputManager.Instance.CurrentContext)
               {
                    case InputContext.TextInputChat:
                    case InputContext.TextInputGeneral:
                         // Don't manipulate mic if the player is typing
                         return;
               }
               
               BelleliaVoiceManager.Instance.UnmuteMic();
          }

          private void InputManager_OnCommunicationPushToTalkCancelled()
          {
               switch (InputManager.Instance.CurrentContext)
               {
                    case InputContext.TextInputChat:
                    case InputContext.TextInputGeneral:
                         // Don't manipulate mic if the player is typing
                         return;
               }
               
               BelleliaVoiceManager.Instance.MuteMic();
          }
          
          private void OnParticipantSpeechDetected()
          {
               Debug.Log("ParticipantSpeechDetected: " + _participant.PlayerId + " " + _participant.DisplayName);
          }
          
          private void OnParticipantMuteStateChanged()
          {
               _voiceMutedImage.enabled = _participant.IsMuted;
          }

          private void FixedUpdate()
          {
               // Only remote players get the loudness and occlusion processing; the owner's own
               // voice is handled by the voice service.
               if (IsOwner)
               {
                    // Don't use VOIP, this is managed by Bellelia
                    return;
               }
               
               FixedUpdateVoiceActivity();
               FixedUpdateLowPassFilterEffect();
          }

          private void FixedUpdateLowPassFilterEffect()
          {
               if (_participant == null || _participant.ParticipantTapAudioSource.OrNull() == null || _audioLowPassFilter.OrNull() == null)
               {
                    return;
               }
		
               // Distance from the camera to the speaker's audio source, used both as the ray
               // length and in the cutoff formula.
               var distance = Vector3.Distance(_participant.ParticipantTapAudioSource.transform.position, _cameraTransform.position);
               if (distance <= OcclusionMaxCheckDistance) // Ignore [Occlusion] checks on players that are way down in the distance.
               {
                    var direction = (_participant.ParticipantTapAudioSource.transform.position - _cameraTransform.position).normalized;
				
                    //Check if target voip is Occluded buy anything set on the [_Occlusion] Layer
                    var hits = Physics.RaycastNonAlloc(new Ray(_cameraTransform.position, direction), _occlusionRayCastHitNonAlloc, distance, _occlusionMask, QueryTriggerInteraction.Ignore);
                    if (hits > 0)
                    {
                         // Closer occluded speakers keep more treble. At 5 units the cutoff is
                         // 2000 - 1500 * 0.5 = 1250 Hz; at 10 or more it is clamped to 500.
                         _targetCutoffFrequency = HighCutoffFrequency - (1500 * (distance / LowCutoffFrequencyDistance));
                         _targetCutoffFrequency = Mathf.Clamp(_targetCutoffFrequency, LowCutoffFrequency, HighCutoffFrequency);
                    }
                    else
                    {
                         // 22000 Hz leaves the voice unfiltered in practice.
                         _targetCutoffFrequency = 22000;
                    }
               }
               else
               {
                    _targetCutoffFrequency = 22000;
               }
		
		
               // Moves at 35000 Hz per second, so a jump from 22000 to 500 takes about 0.6 seconds
               // instead of snapping.
               _audioLowPassFilter.cutoffFrequency = Mathf.MoveTowards(_audioLowPassFilter.cutoffFrequency, _targetCutoffFrequency, Time.deltaTime * 35000);
          }
          
          private void FixedUpdateVoiceActivity()
          {
               if (_participant != null && _participant.ParticipantTapAudioSource.OrNull() != null)
               {
                    var loudness = _participant.ParticipantTapAudioSource.GetCurrentLoudness();
                    
                    // Readings above 0.02 RMS count as speaking and show the activity icon.
                    if (loudness > 0.02f)
                    {
                         _voiceActivityImage.enabled = true;
                    }
                    else
                    {
                         _voiceActivityImage.enabled = false;
                    }
				
                    CurrentLoudness = Mathf.MoveTowards(CurrentLoudness, loudness, Time.deltaTime * 2);
               }
               else
               {
                    // Without a participant or audio source the icon is hidden and CurrentLoudness
                    // keeps its last value.
                    _voiceActivityImage.enabled = false;
               }
          }
     }
}
