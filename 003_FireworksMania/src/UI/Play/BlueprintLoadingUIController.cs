/*
 * Shows a loading view with a progress bar while BlueprintManager reports blueprint progress, and
 * hides it when progress ends. Start checks the three serialized references, hides the view, and
 * subscribes to the manager's static begin, progress and end events. OnDestroy removes the same
 * three handlers.
 */
using Doozy.Runtime.Reactor;
using Doozy.Runtime.UIManager.Containers;
using FireworksMania.Core.Utilities;
using TMPro;
using UnityEngine;
using FireworksMania.Persistance;

namespace FireworksMania.UI.Play
{
    public class BlueprintLoadingUIController : MonoBehaviour
    {
        [Header("UI Elements")]
        [SerializeField] private Progressor _progressor;
        [SerializeField] private TextMeshProUGUI _longerLoadingMessageText;
        [SerializeField] private UIView _blueprintLoadingView;

        void Start()
        {
            Preconditions.CheckNotNull(_progressor, this);
            Preconditions.CheckNotNull(_longerLoadingMessageText, this);
            Preconditions.CheckNotNull(_blueprintLoadingView, this);

            // The view starts hidden and appears when a begin event arrives.
            _blueprintLoadingView.Hide();

            // Register progress callbacks
            BlueprintManager.OnProgress += OnProgress;
            BlueprintManager.OnBeginProgress += OnBeginProgress;
            BlueprintManager.OnEndProgress += OnEndProgress;
        }

        private void OnBeginProgress()
        {
            _blueprintLoadingView.Show();
        }

        private void OnEndProgress()
        {
            _blueprintLoadingView.Hide();
        }

        private void OnProgress(BlueprintProgressEventArgs args)
        {
            _progressor.SetProgressAt(args.Value);
            // The extra message follows each progress event, so it turns off again when a later
            // event reports IsLongerLoading as false.
            _longerLoadingMessageText.gameObject.SetActive(args.IsLongerLoading);
        }

        private void OnDestroy()
        {
            // These events are static and outlive this component, so without unsubscribing they
            // would keep calling handlers on a destroyed object.
            BlueprintManager.OnProgress -= OnProgress;
            BlueprintManager.OnBeginProgress -= OnBeginProgress;
            BlueprintManager.OnEndProgress -= OnEndProgress;
        }
    }
}
