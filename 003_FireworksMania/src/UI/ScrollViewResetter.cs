/*
 * Snaps the ScrollRect on the same object to a set position, either once at Start or each time the
 * object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FireworksMania.UI
{
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollViewResetter : MonoBehaviour
    {
        public enum ResetOn
        {
            OnStart,
            OnEnable,
        }

        [SerializeField]
        private ResetOn _restOn;

        /// <summary>
        /// ScrollRect treats 1 as the top vertically and as the right edge horizontally, so the
        /// defaults (1, 1) show the top-right corner.
        /// </summary>
        [SerializeField]
        private float _verticalPosition = 1f;

        [SerializeField]
        private float _horizontalPosition = 1f;

        ScrollRect _scroll;

        private void Awake()
        {
            _scroll = GetComponent<ScrollRect>();
        }

        private void Start()
        {
            if (_restOn == ResetOn.OnStart)
                InternalResetScroll();
        }

        /// <summary>
        /// Awake runs before OnEnable, so _scroll is already assigned on the first enable.
        /// </summary>
        private void OnEnable()
        {
            if (_restOn == ResetOn.OnEnable)
                InternalResetScroll();
        }

        private void InternalResetScroll()
        {
            _scroll.verticalNormalizedPosition = _verticalPosition;
            _scroll.horizontalNormalizedPosition = _horizontalPosition;
        }
    }
}
