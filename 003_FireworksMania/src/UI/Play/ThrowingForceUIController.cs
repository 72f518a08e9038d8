/*
 * Drives a progress bar from the pick-up tool's throwing force. Start subscribes to force change
 * messages, and each message sets the Progressor to its RelativeThrowingForce. OnDestroy
 * unsubscribes.
 */
using Doozy.Runtime.Reactor;
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using UnityEngine;

namespace FireworksMania.UI.Play
{
    public class ThrowingForceUIController : MonoBehaviour
    {
        [SerializeField]
        private Progressor _progressor;

        private void Start()
        {
            // Without a Progressor nothing is subscribed, so the bar is never driven.
            if (_progressor == null)
            {
                Debug.LogError("Missing Progressor", this);
                return;
            }

            Messenger.AddListener<MessengerEventPickedUpObjectThrowingForceChanged>(PickUpToolThrowingForceUIController_PickedUpObjectThrowingForceChanged);
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventPickedUpObjectThrowingForceChanged>(PickUpToolThrowingForceUIController_PickedUpObjectThrowingForceChanged);
        }

        private void PickUpToolThrowingForceUIController_PickedUpObjectThrowingForceChanged(MessengerEventPickedUpObjectThrowingForceChanged arg)
        {
            _progressor.SetProgressAt(arg.RelativeThrowingForce);
        }
    }
}
