/*
 * Shows the name of the object the player is looking at when it is close enough. On each look-at
 * event from the messenger, it takes the first object in the array that has an IAmGameObject
 * component and lies within 5 units of the player, and shows that object's name in a UIView. When
 * no object qualifies, it clears the label and hides the view. The current target is cached, so
 * repeated events for the same object skip the UI update.
 */
using Doozy.Runtime.UIManager.Containers;
using FireworksMania.Core.Interactions;
using FireworksMania.Core.Messaging;
using FireworksMania.Common;
using TMPro;
using UnityEngine;

namespace FireworksMania.UI.Play
{
    public class ObjectInfoUIController : MonoBehaviour
    {
        [SerializeField] private UIView _objectInfoView;
        [SerializeField] private TextMeshProUGUI _objectInfoLabel;

        private float _maxObjectInfoDistance = 5f;
        private IAmGameObject _currentTargetGameObject;

        private void Awake()
        {
            if (_objectInfoView == null)
            {
                Debug.LogError("Missing _objectInfoView on ObjectInfoUIController", this);
                // A disabled component never gets Start, so the look-at listener is not added when
                // a reference is missing.
                enabled = false;
                return;
            }

            if (_objectInfoLabel == null)
            {
                Debug.LogError("InteractableInfoLabel cannot be null", this);
                enabled = false;
                return;
            }

            _objectInfoView.Hide(true);
        }

        private void Start()
        {
            Messenger.AddListener<MessengerEventPlayerLookAtObjects>(UpdateObjectsInfoView);
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventPlayerLookAtObjects>(UpdateObjectsInfoView);
        }

        private void UpdateObjectsInfoView(MessengerEventPlayerLookAtObjects eventArgs)
        {
            if (eventArgs.GameObjects == null || eventArgs.GameObjects.Length == 0)
            {
                ResetTarget();
                return;
            }

            foreach (var go in eventArgs.GameObjects)
            {
                var gameObject = go.GetComponent<IAmGameObject>();
                // Array order decides the target: once an earlier object qualifies, later ones in
                // the same event are not checked.
                if (gameObject != null && IsWithinObjectInfoReach(go, eventArgs.Player))
                {
                    // No difference to the target, skip processing
                    if (gameObject == _currentTargetGameObject)
                    {
                        return;
                    }

                    _currentTargetGameObject = gameObject;
                    _objectInfoLabel.text = gameObject.Name;
                    _objectInfoView.Show();
                    return;
                }
            }

            ResetTarget();
        }

        private void ResetTarget()
        {
            _currentTargetGameObject = null;
            _objectInfoLabel.text = string.Empty;
            _objectInfoView.Hide();
        }

        private bool IsWithinObjectInfoReach(GameObject target, GameObject playerGameObject)
        {
            // The limit is inclusive: at exactly 5 units the name shows, and at 5.1 it does not.
            return Vector3.Distance(playerGameObject.transform.position, target.transform.position) <= _maxObjectInfoDistance;
        }
    }
}
