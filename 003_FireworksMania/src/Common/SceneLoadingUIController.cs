/*
 * Shows a rotating loading screen: the tip text and background sprite change every few seconds,
 * while progress messages from the messenger update a label and a Doozy progressor. Start checks
 * the inspector references, picks a random starting variant and displays the next one. It then
 * subscribes to scene-load and mod-load progress events, and OnDestroy unsubscribes from both.
 */
using System;
using FireworksMania.Core.Utilities;
using FireworksMania.Core.Messaging;
using Doozy.Runtime.Reactor;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Time = UnityEngine.Time;

namespace FireworksMania.Common
{
    public class SceneLoadingUIController : MonoBehaviour
    {
        /// <summary>
        /// One variant: a tip text plus a sprite pool, from which one sprite is drawn at random
        /// each time the variant is shown.
        /// </summary>
        [Serializable]
        public class LoadingScreenMetadata
        {
            public Sprite[]         BackgroundSprites;
            public LocalizedString  Text;
        }
        
        [Header("Background and Tips")]
        [SerializeField] private Image              _backgroundImage;
        [SerializeField] private TMP_Text           _messageText;
        [SerializeField] private TMP_Text           _progressText;
        [SerializeField] private Progressor         _progressor;
        [SerializeField] private LoadingScreenMetadata[]    _backgroundVariants;

        private LoadingScreenMetadata   _activeBackgroundMetadata;
        private float                   _timeSinceLastBackgroundChange;
        private const float             _timeBetweenBackgroundChange = 4;
        /// <summary>
        /// Index of the variant on screen; MoveToNextBackground increments it before use.
        /// </summary>
        private int                     _currentIndex;

        private void Start()
        {
            _messageText.CheckNotNull("Missing message text", this);
            _progressText.CheckNotNull("Missing progress text", this);
            _backgroundImage.CheckNotNull("Missing background image", this);
            _backgroundVariants.CheckNotNull("Missing background variants", this);
            
            // Must run before MoveToNextBackground, which reads the chosen variant's Text and
            // sprites.
            ValidateLoadingScreens();
            InitializeCurrentIndex();
            MoveToNextBackground();
            
            Messenger.AddListener<MessengerEventLoadSceneProgress>(SceneLoadingBehavior_LoadSceneProgress);
            Messenger.AddListener<MessengerEventModLoadingProgress>(SceneLoadingBehavior_ModLoadingProgress);
        }

        private void OnValidate()
        {
            ValidateLoadingScreens();
        }

        /// <summary>
        /// Throws UnityException on the first null sprite; OnValidate also calls it, so an empty
        /// slot shows up in the editor as soon as the inspector changes.
        /// </summary>
        private void ValidateLoadingScreens()
        {
            for (int i = 0; i < _backgroundVariants.Length; i++)
            {
                var backgroundVariant = _backgroundVariants[i];
                backgroundVariant.CheckNotNull(string.Format("LoadingScreenMetadata is null at index '{0}'", i), this);
                
                backgroundVariant.Text.CheckNotNull(string.Format("LoadingScreenMetadata.Text is null at index '{0}'", i), this);
                
                for (var j = 0; j < backgroundVariant.BackgroundSprites.Length; j++)
                {
                    if (backgroundVariant.BackgroundSprites[j].OrNull() == null)
                    {
                        throw new UnityException(string.Format("BackgroundSprite is null at index '{0}'", j));
                    }
                }
            }
        }

        private void InitializeCurrentIndex()
        {
            // The int overload of Random.Range excludes the maximum, so the result is 0 to Length
            // - 1.
            _currentIndex = Random.Range(0, _backgroundVariants.Length);
        }

        private void MoveToNextBackground()
        {
            // With 3 variants and a start of 2, this gives 3, which wraps to 0, so the first
            // variant shown is the one after the random pick.
            _currentIndex = _currentIndex + 1;
            if (_currentIndex >= _backgroundVariants.Length)
            {
                _currentIndex = 0;
            }
            
            _activeBackgroundMetadata = _backgroundVariants[_currentIndex];
            
            _messageText.text = _activeBackgroundMetadata.Text.GetLocalizedString();
            _backgroundImage.sprite = _activeBackgroundMetadata.BackgroundSprites[Random.Range(0, _activeBackgroundMetadata.BackgroundSprites.Length)];
        }

        private void Update()
        {
            // Unscaled time keeps the rotation going even if timeScale is 0; resetting to 0 after
            // a change drops any overshoot past 4 seconds.
            _timeSinceLastBackgroundChange += Time.unscaledDeltaTime;
            if (_timeSinceLastBackgroundChange >= _timeBetweenBackgroundChange)
            {
                MoveToNextBackground();
                _timeSinceLastBackgroundChange = 0;
            }
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventLoadSceneProgress>(SceneLoadingBehavior_LoadSceneProgress);
            Messenger.RemoveListener<MessengerEventModLoadingProgress>(SceneLoadingBehavior_ModLoadingProgress);
        }

        private void SceneLoadingBehavior_LoadSceneProgress(MessengerEventLoadSceneProgress arg)
        {
            _progressText.text = arg.Message;
            _progressor.SetProgressAt(arg.Progress);
        }

        /// <summary>
        /// Handled the same way as scene progress: both events share one label and bar, so the
        /// latest event wins.
        /// </summary>
        private void SceneLoadingBehavior_ModLoadingProgress(MessengerEventModLoadingProgress arg)
        {
            _progressText.text = arg.Message;
            _progressor.SetProgressAt(arg.Progress);
        }
    }
}
