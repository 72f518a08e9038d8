/*
 * Shows notifications and modal popups through a single scene-persistent instance, using Doozy
 * popup prefabs named by the serialized links. Notifications come from direct calls or from
 * MessengerEventShowNotification broadcasts, which Awake subscribes to. Each modal method looks up
 * its popup, fills in texts and button callbacks, queues it, and broadcasts a UI mode change. A
 * missing prefab only logs an error. Plain notifications show immediately, outside the queue, and
 * send no UI mode change.
 */
using Doozy.Runtime.UIManager.Containers;
using Doozy.Runtime.UIManager.ScriptableObjects;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

namespace FireworksMania.UI
{
    public class UINotificationManager : MonoBehaviour
    {
        [Header("UIPopup Links")]
        [SerializeField]
        private UIPopupLink _notificationPopupLink;
        [SerializeField]
        private UIPopupLink _okModalPopupLink;
        [SerializeField]
        private UIPopupLink _yesNoModalPopupLink;
        [SerializeField]
        private UIPopupLink _saveAsModalPopupLink;
        [SerializeField]
        private UIPopupLink _banPlayerModalPopupLink;

        [Header("Localization - General")]
        [SerializeField]
        private LocalizedString _okButtonText;

        [Header("Localization - Mod.Io")]
        [SerializeField]
        private LocalizedString _headerAcceptModIoTerms;
        [SerializeField]
        private LocalizedString _messageAcceptModIoTerms;

        private static UINotificationManager _instance;
        public static UINotificationManager Instance => _instance;

        private void Awake()
        {
            // A second instance destroys its own GameObject before it validates links or
            // subscribes, so only the surviving instance listens for notifications.
            if (_instance != null && _instance != this)
            {
                Debug.LogWarning("Destroying UINotificationManager instance... this shouldn't happen really as there should be only one", this);
                Destroy(gameObject);
            }
            else
            {
                _instance = this;
                Preconditions.CheckNotNull(_notificationPopupLink, this);
                Preconditions.CheckNotNull(_okModalPopupLink, this);
                Preconditions.CheckNotNull(_yesNoModalPopupLink, this);
                Preconditions.CheckNotNull(_saveAsModalPopupLink, this);
                Preconditions.CheckNotNull(_banPlayerModalPopupLink, this);

                Messenger.MarkAsPermanent<MessengerEventShowNotification>();
                Messenger.AddListener<MessengerEventShowNotification>(OnMessengerEventShowNotification);
                DontDestroyOnLoad(gameObject);
            }
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventShowNotification>(OnMessengerEventShowNotification);
        }

        private void OnMessengerEventShowNotification(MessengerEventShowNotification arg)
        {
            ShowNotification(arg.Title, arg.Message);
        }

        public void ShowYesNoModalPopup(string title, string message, UnityAction yesAction = null, UnityAction noAction = null)
        {
            // The popup is looked up by the prefab name stored in the link, and a null result ends
            // the call after logging an error.
            UIPopup popup = UIPopup.Get(_yesNoModalPopupLink.prefabName);
            if (popup == null)
            {
                Debug.LogError($"Unable to find Popup '{_yesNoModalPopupLink.prefabName}'");
                return;
            }

            popup.SetTexts(title, message);
            popup.SetEvents(yesAction, noAction);
            popup.ShowFromQueue();

            // MessengerEventChangeUIMode(true) is broadcast only after the popup was found and
            // queued.
            Messenger.Broadcast(new MessengerEventChangeUIMode(true));
        }

        public void ShowSaveAsModalPopup(string title, string message, UnityAction<string> saveAsAction = null, UnityAction cancelAction = null)
        {
            UIPopup popup = UIPopup.Get(_saveAsModalPopupLink.prefabName);
            if (popup == null)
            {
                Debug.LogError($"Unable to find Popup '{_saveAsModalPopupLink.prefabName}'");
                return;
            }

            popup.SetTexts(title, message);
            // The callback reads the popup's input field when it is invoked, so saveAsAction
            // receives the text typed at that moment. If there is no input field, or the action is
            // null, nothing is called.
            popup.SetEvents(delegate ()
            {
                TMP_InputField input = popup.GetComponentInChildren<TMP_InputField>();
                if (input.OrNull() != null)
                {
                    saveAsAction?.Invoke(input.text);
                }
            }, cancelAction);
            popup.ShowFromQueue();

            Messenger.Broadcast(new MessengerEventChangeUIMode(true));
        }

        public void ShowBanPlayerModalPopup(string title, string message, UnityAction<string> okAction = null, UnityAction cancelAction = null)
        {
            UIPopup popup = UIPopup.Get(_banPlayerModalPopupLink.prefabName);
            if (popup == null)
            {
                Debug.LogError($"Unable to find Popup '{_banPlayerModalPopupLink.prefabName}'");
                return;
            }

            popup.SetTexts(title, message);
            // As with the save-as popup, okAction receives the input field's text at the time of
            // the press and is skipped when no field is found.
            popup.SetEvents(delegate ()
            {
                TMP_InputField input = popup.GetComponentInChildren<TMP_InputField>();
                if (input.OrNull() != null)
                {
                    okAction?.Invoke(input.text);
                }
            }, cancelAction);
            popup.ShowFromQueue();

            Messenger.Broadcast(new MessengerEventChangeUIMode(true));
        }

        public void ShowOkModalPopup(string title, string message, string okButtonText, UnityAction okAction = null)
        {
            UIPopup popup = UIPopup.Get(_okModalPopupLink.prefabName);
            if (popup == null)
            {
                Debug.LogError($"Unable to find Popup '{_okModalPopupLink.prefabName}'");
                return;
            }

            // Unlike the other modals, the OK popup also takes the button caption as a third text.
            popup.SetTexts(title, message, okButtonText);
            popup.SetEvents(okAction);
            popup.ShowFromQueue();

            Messenger.Broadcast(new MessengerEventChangeUIMode(true));
        }

        public void ShowNotification(string title, string message)
        {
            UIPopup notificationPopup = UIPopup.Get(_notificationPopupLink.prefabName);
            if (notificationPopup == null)
            {
                Debug.LogError($"Unable to find Popup '{_notificationPopupLink.prefabName}'");
                return;
            }

            notificationPopup.SetTexts(title, message).Show();
        }

        internal void ShowAcceptModIoTermsPopup()
        {
            // The localized header and message are resolved at call time, and the warning goes to
            // the log alongside the on-screen notification.
            Debug.LogWarning("No mods will be loaded before the 'Terms Of Use' have been accepted in MainMenu->Workshop");

            ShowNotification(_headerAcceptModIoTerms.GetLocalizedString(), _messageAcceptModIoTerms.GetLocalizedString());
        }
    }
}
