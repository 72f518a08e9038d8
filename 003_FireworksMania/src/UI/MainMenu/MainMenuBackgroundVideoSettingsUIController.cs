/*
 * Keeps the main menu's video background in step with a saved setting, falling back to a static
 * image. One component sets its toggle from the setting at startup. The other shows, prepares and
 * plays the VideoPlayer when the setting is on and shows the fallback image otherwise. Playback is
 * event driven: when Prepare completes Play is called, and the started event hides the fallback.
 * Any player error shows the fallback and turns the player's object off.
 */
using Doozy.Runtime.UIManager.Components;
using FireworksMania.Common;
using FireworksMania.Core.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace FireworksMania.UI.MainMenu
{
    public class MainMenuBackgroundVideoToggleButtonUIController : MonoBehaviour
    {
        [SerializeField]
        private UIToggle _toggle = default;

        private void Awake()
        {
            Preconditions.CheckNotNull(_toggle, this);
        }

        private void Start()
        {
            // Events are suppressed so setting the initial state from the saved value does not
            // trigger the toggle's callbacks.
            _toggle.SetIsOn(SettingsManager.Instance.EnableMenuVideoBackground, invokeEvents: false, animate: false);
        }
    }

    public class MainMenuBackgroundVideoUIController : MonoBehaviour
    {
        [SerializeField]
        private VideoPlayer _player = default;
        [SerializeField]
        private GameObject _fallbackImage = default;
      
        private void Awake()
        {
            Preconditions.CheckNotNull(_player, this);
            Preconditions.CheckNotNull(_fallbackImage, this);
            // Handlers are attached in Awake, before Start can call Prepare, so a prepareCompleted
            // or error event is not missed.
            _player.errorReceived += OnPlayer_ErrorReceived;
            _player.started += OnPlayer_Started;
            _player.prepareCompleted += OnPlayer_PrepareCompleted;
        }

        private void Start()
        {
            UpdateStateBasedOnSettings();
        }

        private void UpdateStateBasedOnSettings()
        {
            if (SettingsManager.Instance.EnableMenuVideoBackground)
            {
                _player.gameObject.SetActive(true);
                // An unprepared player leaves the fallback visible until OnPlayer_Started hides
                // it. A prepared one plays at once and hides the fallback directly.
                if(!_player.isPrepared)
                {
                    _player.Prepare();
                }
                else
                {
                    _player.Play();
                    _fallbackImage.SetActive(false);
                }
            }
            else
            {
                _fallbackImage.SetActive(true);
                _player.Stop();
                _player.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Flips the saved setting and applies it; SetEnableVideoBackground does the same with an
        /// explicit value.
        /// </summary>
        public void ToggleEnableVideoBackground()
        {
            SettingsManager.Instance.EnableMenuVideoBackground = !SettingsManager.Instance.EnableMenuVideoBackground;
            UpdateStateBasedOnSettings();
        }

        public void SetEnableVideoBackground(bool enable)
        {
            SettingsManager.Instance.EnableMenuVideoBackground = enable;
            UpdateStateBasedOnSettings();
        }

        private void OnPlayer_PrepareCompleted(VideoPlayer source)
        {
            _player.Play();
        }

        private void OnPlayer_Started(VideoPlayer source)
        {
            _fallbackImage.SetActive(false);
        }

        private void OnPlayer_ErrorReceived(VideoPlayer source, string message)
        {
            _fallbackImage.SetActive(true);
            // The setting stays enabled after an error, so a later UpdateStateBasedOnSettings with
            // the setting on reactivates the player's object and tries again.
            _player.gameObject.SetActive(false);

            Debug.LogError($"Video Player back error '{message}' - fallback to static image", this);
        }
    }
}
