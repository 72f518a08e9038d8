/*
 * Outlines one object at a time in response to start and stop highlight messages, using cakeslice
 * Outline components registered with an OutlineEffect. Starting a highlight first clears the
 * previous one. It then enables an Outline on each non-particle renderer under the new object,
 * adding the component where it is missing. Stopping disables and unregisters those outlines, and
 * hiding the UI switches the whole OutlineEffect off.
 */
using cakeslice;
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using FireworksMania.UI.Play;
using UnityEngine;
namespace FireworksMania.Interactions
{
    public class ObjectHighlightManager : MonoBehaviour
    {
        [SerializeField] private OutlineEffect _outlineEffect;
        /// <summary>
        /// The object currently outlined, or null when nothing is.
        /// </summary>
        private GameObject _objectToHightlight;
        private void Start()
        {
            if (_outlineEffect == null)
            {
                Debug.LogError($"Missing {nameof(_outlineEffect)} on {nameof(ObjectHighlightManager)}", this);
                enabled = false;
            }
        }
        private void OnEnable()
        {
            Messenger.AddListener<MessengerEventStartHighlightObject>(OnStartHighlight);
            Messenger.AddListener<MessengerEventStopHighlightObject>(OnStopHighlight);
            UIManager.Instance.OnHideUIToggle += OnHideUIToggle;
        }
        private void OnDisable()
        {
            Messenger.RemoveListener<MessengerEventStartHighlightObject>(OnStartHighlight);
            Messenger.RemoveListener<MessengerEventStopHighlightObject>(OnStopHighlight);
            // UIManager.Instance is checked through OrNull before unsubscribing, unlike in
            // OnEnable.
            if (UIManager.Instance.OrNull() != null)
            {
                UIManager.Instance.OnHideUIToggle -= OnHideUIToggle;
            }
        }
        private void OnHideUIToggle(bool isHidden)
        {
            if (_outlineEffect != null)
            {
                _outlineEffect.enabled = !isHidden;
            }
        }
        private void OnStartHighlight(MessengerEventStartHighlightObject arg)
        {
            // A repeat request for the object already outlined is ignored, even with another
            // color; a null object leaves the current highlight as it is.
            if (_objectToHightlight == arg.ObjectToHighlight) return;
            if (arg.ObjectToHighlight != null)
            {
                StartHighlightRender(arg.ObjectToHighlight, arg.HighlightColor);
            }
        }
        private void OnStopHighlight(MessengerEventStopHighlightObject arg)
        {
            // Ignores the message's content and clears whatever object is currently outlined.
            StopHighlightRender(_objectToHightlight);
        }
        public enum HighlightColor
        {
            Purple,
            Red,
            White
        }
        private void StartHighlightRender(GameObject objectToHighlight, HighlightColor highlightColor = HighlightColor.White)
        {
            // Clearing the old object first keeps at most one object outlined at a time.
            StopHighlightRender(_objectToHightlight);
            _objectToHightlight = objectToHighlight;
            var outlinedRenderers = _objectToHightlight.GetComponentsInChildren<Renderer>();
            for (var i = 0; i < outlinedRenderers.Length; i++)
            {
                // Particle renderers are skipped, so they never get an Outline.
                if (outlinedRenderers[i] is ParticleSystemRenderer) continue;
                var outline = outlinedRenderers[i].GetComponent<Outline>();
                if (outline == null)
                {
                    outline = outlinedRenderers[i].gameObject.AddComponent<Outline>();
                }
                // Stores the enum's underlying value: Purple 0, Red 1, White 2.
                outline.color = (int)highlightColor;
                outline.enabled = true;
                _outlineEffect.AddOutline(outline);
            }
        }
        private void StopHighlightRender(GameObject targetObject)
        {
            if (targetObject.OrNull() == null) return;
            var outlinedRenderers = targetObject.GetComponentsInChildren<Renderer>();
            foreach (var renderer in outlinedRenderers)
            {
                var outline = renderer.GetComponent<Outline>();
                if (outline != null)
                {
                    // The Outline component stays on the renderer, so the next highlight of this
                    // object reuses it.
                    outline.enabled = false;
                    _outlineEffect.RemoveOutline(outline);
                }
            }
            // The tracked object is forgotten only when it is the one being cleared.
            if (targetObject == _objectToHightlight)
            {
                _objectToHightlight = null;
            }
        }
    }
}
