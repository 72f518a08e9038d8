/*
 * Binds two input events to the Graphy performance overlay, one cycling its display modes and one
 * toggling it on or off, and skips both when no Graphy instance exists.
 */
using FireworksMania.Input;
using Tayx.Graphy;
using UnityEngine;

namespace FireworksMania.UI
{
    public class GraphyUIController : MonoBehaviour
    {
        private void Start()
        {
            InputManager.Instance.OnTogglePerformanceStatsMode += () =>
            {
                GraphyManager.Instance?.ToggleModes();
            };

            InputManager.Instance.OnTogglePerformanceStatsActivate += () =>
            {
                GraphyManager.Instance?.ToggleActive();
            };
        }
    }
}
