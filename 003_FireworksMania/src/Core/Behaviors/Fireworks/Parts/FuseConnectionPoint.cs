using UnityEngine;

namespace FireworksMania.Core.Behaviors.Fireworks.Parts
{
    /// <summary>
    /// Shows where a fuse can be connected while the fuse connection tool is out and the fuse is
    /// still unlit, and marks the fuse the tool is connecting from.
    /// </summary>
    public class FuseConnectionPoint : MonoBehaviour, IFuseConnectionPoint
    {
        [SerializeField] private Fuse _fuse;
        [SerializeField] private GameObject _connectionPointVisual;
        [SerializeField] private GameObject _activeSourceVisual;

        public static bool IsFuseConnectionToolEnabled { get; set; }

        public IFuse Fuse => _fuse;
        public Transform Transform => transform;

        public void SetAsActiveSource(bool isActiveSource)
        {
            _activeSourceVisual.SetActive(isActiveSource);
        }

        private void Update()
        {
            var isVisible = IsFuseConnectionToolEnabled && !_fuse.IsIgnited && !_fuse.IsUsed;
            if (_connectionPointVisual.activeSelf != isVisible)
            {
                _connectionPointVisual.SetActive(isVisible);
            }
        }
    }
}
