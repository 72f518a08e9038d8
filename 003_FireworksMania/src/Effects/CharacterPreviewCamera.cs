/*
 * Enables a character preview camera only while the inventory is shown, driven by UI signal
 * streams. Start connects one receiver each to the show and hide inventory streams, sets their
 * callbacks and starts with the camera off. OnDestroy clears the callbacks and disconnects both
 * receivers.
 */
using Doozy.Runtime.Signals;
using FireworksMania.Core.Utilities;
using UnityEngine;

namespace FireworksMania.Effects
{
    public class CharacterPreviewCamera : MonoBehaviour
    {
        [SerializeField] private Camera _previewCamera;
        private SignalReceiver _hideInventorySignalReceiver = new SignalReceiver();
        private SignalReceiver _showInventorySignalReceiver = new SignalReceiver();

        private void Start()
        {
            Preconditions.CheckNotNull(_previewCamera, $"{nameof(_previewCamera)} cannot be null", this);

            SignalStream.GetStream(StreamId.UI.OnShowInventory)
                .ConnectReceiver(_showInventorySignalReceiver);

            SignalStream.GetStream(StreamId.UI.OnHideInventory)
                .ConnectReceiver(_hideInventorySignalReceiver);

            _hideInventorySignalReceiver.SetOnSignalCallback(_ => { _previewCamera.enabled = false; });
            _showInventorySignalReceiver.SetOnSignalCallback(_ => { _previewCamera.enabled = true; });

            // Starts disabled so the camera renders nothing until the first show signal arrives.
            _previewCamera.enabled = false;
        }

        private void OnDestroy()
        {
            _hideInventorySignalReceiver?.ClearOnSignalCallback();
            _showInventorySignalReceiver?.ClearOnSignalCallback();
            _hideInventorySignalReceiver?.Disconnect();
            _showInventorySignalReceiver?.Disconnect();
        }
    }
}
