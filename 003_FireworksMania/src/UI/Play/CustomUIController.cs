/*
 * Keeps a dictionary from each registered canvas to the parent it was registered with. It moves a
 * canvas under the shared UIView container while it is shown, and back under that stored parent
 * while it is hidden. RegisterCanvas must come first: it records the parent, reparents the canvas
 * into the container, stretches it to fill the container and deactivates it. ShowCanvas and
 * HideCanvas then move the canvas between the two parents, toggle it, and send a Doozy signal on
 * the Custom or DefaultScene stream.
 */
using Doozy.Runtime.Signals;
using Doozy.Runtime.UIManager.Containers;
using FireworksMania.Core.Common;
using FireworksMania.Core.Utilities;
using System.Collections.Generic;
using UnityEngine;

namespace FireworksMania.UI.Play
{
    /// <summary>
    /// Respobsible for applying RenderMode = ScreenSpaceOverlay to all canvas belonging to UI elements in the game.
    /// It does so by re-parenting the original canvas to an invisible UIView Container, which has this setting set.
    /// </summary>
    public class CustomUIController : MonoBehaviour, ICustomUIManager
    {
        [SerializeField] private UIView _customUIViewContainer;

        /// <summary>
        /// The key is the canvas and the value is the parent it returns to on hide. Registering the
        /// same canvas again overwrites the stored parent.
        /// </summary>
        private Dictionary<Canvas, Transform> _customCanvasDictionary = new();

        private void Awake()
        {
            Preconditions.CheckNotNull(_customUIViewContainer, "Custom UIView Container cannot be null", this);
        }

        public void ShowCanvas(Canvas canvas)
        {
        if (_customCanvasDictionary.TryGetValue(canvas, out var originalParent))
            {
                // Reparenting is repeated on every show because HideCanvas moves the canvas back
                // under its original parent.
                canvas.transform.SetParent(_customUIViewContainer.transform);
                canvas.gameObject.SetActive(true);
                Signal.Send(StreamId.UI.Custom, "");
            }
            else
            {
                Debug.LogError($"Unable to show Canvas '{canvas.gameObject.name}' as it could not be found, maybe you forgot to register it?");
            }
        }

        public void HideCanvas(Canvas canvas)
        {
            if (_customCanvasDictionary.TryGetValue(canvas, out var originalParent))
            {
                canvas.transform.SetParent(originalParent);
                canvas.gameObject.SetActive(false);
                Signal.Send(StreamId.UI.DefaultScene, "");
            }
            else
            {
                Debug.LogError($"Unable to show Canvas '{canvas.gameObject.name}' as it could not be found, maybe you forgot to register it?");
            }
        }

        public void RegisterCanvas(Canvas canvas, Transform originalParent)
        {
            _customCanvasDictionary[canvas] = originalParent;
            canvas.transform.SetParent(_customUIViewContainer.transform);

            var rectTransform = canvas.GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                // Set RectTransform anchors
                rectTransform.anchorMin = Vector2.zero;
                rectTransform.anchorMax = Vector2.one;
                rectTransform.pivot = new Vector2(0.5f, 0.5f); // Center pivot

                // Set scale and position if needed
                rectTransform.rotation = Quaternion.identity;
                rectTransform.localScale = Vector3.one;
                rectTransform.localPosition = Vector3.zero;
                rectTransform.offsetMin = Vector3.zero;
                rectTransform.offsetMax = Vector3.zero;
            }

            // Registered canvases stay inactive until ShowCanvas is called.
            canvas.gameObject.SetActive(false);
        }

        public void UnregisterCanvas(Canvas canvas)
        {
            // This only forgets the stored parent; the canvas stays under whichever parent it has
            // now, and later Show or Hide calls for it log an error.
            _customCanvasDictionary.Remove(canvas);
        }
    }
}
