using UnityEngine;

namespace FireworksMania.UI.Settings
{
    /// <summary>
    /// Main UI Controller for System Settings
    /// </summary>
    public class SettingsUIController : MonoBehaviour
    {
        [SerializeField] private SettingsDisplayUIController _displayUIController;

    }
}
