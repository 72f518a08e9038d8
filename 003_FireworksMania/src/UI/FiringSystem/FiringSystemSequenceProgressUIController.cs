/*
 * Drives the on-screen sequence countdown and timer from the firing-system manager's events: the
 * view appears when execution starts, hides when it finishes, and each status change updates the
 * text and progress bar. During the countdown each whole second gets a two-digit number, a scale
 * punch and a tick sound, with a different sound at zero. Other updates show minutes, seconds and
 * hundredths. Subscriptions made in Start are removed in OnDestroy.
 */
using System;
using DG.Tweening;
using Doozy.Runtime.Reactor;
using Doozy.Runtime.Soundy;
using Doozy.Runtime.UIManager.Containers;
using FireworksMania.FiringSystem;
using FireworksMania.Core.Utilities;
using TMPro;
using UnityEngine;

namespace FireworksMania.UI.FiringSystem
{
    public class FiringSystemSequenceProgressUIController : MonoBehaviour
    {
        [Header("View")]
        [SerializeField] private UIView _sequenceProgressView;

        [Header("UI")]
        [SerializeField] private TextMeshProUGUI _sequenceProgressText;
        [SerializeField] private Progressor _progressor;

        [Header("Sound")]
        [SerializeField] private SoundPlayer _countdownSoundPlayer;
        [SerializeField] private SoundPlayer _countdownCompletedSoundPlayer;

        private void Start()
        {
            Preconditions.CheckNotNull(_sequenceProgressView, "_sequenceProgressView", this);
            Preconditions.CheckNotNull(_sequenceProgressText, "_sequenceProgressText", this);
            Preconditions.CheckNotNull(_progressor, "_progressor", this);
            Preconditions.CheckNotNull(_countdownSoundPlayer, "_countdownSoundPlayer", this);
            Preconditions.CheckNotNull(_countdownCompletedSoundPlayer, "_countdownCompletedSoundPlayer", this);
            FiringSystemManager.Instance.OnSequenceExecutionStatusChanged += FiringSystemManager_OnSequenceExecutionStatusChanged;
            FiringSystemManager.Instance.OnSequenceExecutionStarted += FiringSystemManager_OnSequenceExecutionStarted;
            FiringSystemManager.Instance.OnSequenceExecutionFinished += FiringSystemManager_OnSequenceExecutionFinished;
            // Hidden at once, without animation, until the first start event.
            _sequenceProgressView.InstantHide();
        }

        private void OnDestroy()
        {
            FiringSystemManager.Instance.OnSequenceExecutionStatusChanged -= FiringSystemManager_OnSequenceExecutionStatusChanged;
            FiringSystemManager.Instance.OnSequenceExecutionStarted -= FiringSystemManager_OnSequenceExecutionStarted;
            FiringSystemManager.Instance.OnSequenceExecutionFinished -= FiringSystemManager_OnSequenceExecutionFinished;
        }

        private void FiringSystemManager_OnSequenceExecutionStarted()
        {
            _sequenceProgressView.Show();
        }

        private void FiringSystemManager_OnSequenceExecutionFinished()
        {
            _sequenceProgressView.Hide();
        }

        private void FiringSystemManager_OnSequenceExecutionStatusChanged(FiringSystemManager.SequenceExecutionStatusChangedEventArgs args)
        {
            // The modulo test lets only whole-second countdown times through; a countdown update
            // at 2.5 falls to the else branch and shows "00:02.50".
            if (args.State == FiringSystemManager.SequenceExecutionStatusChangedEventArgs.ExecutionStates.Countdown && args.Time % 1 == 0)
            {
                // "ss" gives only the seconds part, two digits, so 3 seconds shows "03" and 60
                // seconds would show "00".
                _sequenceProgressText.text = TimeSpan.FromSeconds(args.Time).ToString("ss");
                // Punches the text scale up by half over 0.15 seconds with one vibration before it
                // settles back.
                _sequenceProgressText.transform.DOPunchScale(Vector3.one * 0.5f, 0.15f, 1, 0.1f);
                _progressor.SetProgressAt(args.Progress);
                // Time 0 is the last countdown tick and plays the completion sound instead.
                if (args.Time > 0f)
                {
                    _countdownSoundPlayer.Play();
                }
                else
                {
                    _countdownCompletedSoundPlayer.Play();
                }
            }
            else
            {
                _sequenceProgressText.text = TimeSpan.FromSeconds(args.Time).ToString(@"mm\:ss\.ff");
                _progressor.SetProgressAt(args.Progress);
            }
        }
    }
}
