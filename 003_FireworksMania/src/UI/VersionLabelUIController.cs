/*
 * Writes "v" plus the application version into a label. When the Steam client is valid and running
 * a beta branch, it appends the branch name in yellow parentheses.
 */
using FireworksMania.Core.Utilities;
using Steamworks;
using TMPro;
using UnityEngine;

namespace FireworksMania.UI
{
    public class VersionLabelUIController : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _label;

        private void Start()
        {
            Preconditions.CheckNotNull(_label, this);

            if (SteamClient.IsValid && !string.IsNullOrEmpty(SteamApps.CurrentBetaName))
                _label.text = $"v{Application.version} <color=yellow>({SteamApps.CurrentBetaName})</color>";
            else
                _label.text = $"v{Application.version}";
        }
    }
}
