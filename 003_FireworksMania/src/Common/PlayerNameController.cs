/*
 * Shows a player's name on a TextMeshPro label and replicates it through an owner-writable network
 * variable. The owner fills the variable from PlayerName, which uses the AuthManager username
 * while the value is empty, and keeps its own label hidden. Other peers show the label with the
 * replicated name and update its text on every value change.
 */
using FireworksMania.Core.Utilities;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Common
{
    public class PlayerNameController : NetworkBehaviour
    {
        [SerializeField] private TextMeshProUGUI _playerNameText;
        
        private NetworkVariable<FixedString64Bytes> _playerNameNetworkVariable =
            new(writePerm: NetworkVariableWritePermission.Owner);
        
        private void Awake()
        {
            _playerNameText.CheckNotNull(this);

            // Hidden on every instance at first; only non-owners turn it back on in
            // OnNetworkSpawn.
            _playerNameText.gameObject.SetActive(false);
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            
            _playerNameNetworkVariable.OnValueChanged += (_, newValue)
                => _playerNameText.text = newValue.ToString();

            if (!IsOwner)
            {
                _playerNameText.text = _playerNameNetworkVariable.Value.ToString();
                
                _playerNameText.gameObject.SetActive(true);
            }
            else
            {
                // The PlayerName getter first fills an empty variable with the username;
                // SetPlayerName then writes that same name again and sets the label text.
                SetPlayerName(PlayerName);
            }
        }

        private void SetPlayerName(string playerName)
        {
            if (IsOwner)
            {
                _playerNameNetworkVariable.Value = new FixedString64Bytes(playerName);
                _playerNameText.text = playerName;
            }
        }

        public string PlayerName
        {
            get
            {
                // Writing the variable here needs owner write permission, so this fallback runs
                // only on the owner.
                if (string.IsNullOrEmpty(_playerNameNetworkVariable.Value.ToString()))
                {
                    _playerNameNetworkVariable.Value = new FixedString64Bytes(AuthManager.Instance.GetPlayerUsername());
                }

                return _playerNameNetworkVariable.Value.ToString();
            }
        }
    }
}
