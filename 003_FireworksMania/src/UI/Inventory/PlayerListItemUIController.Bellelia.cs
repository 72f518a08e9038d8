using FireworksMania.Common;
using Unity.Services.Bellelia;

namespace FireworksMania.UI.Inventory
{
    public partial class PlayerListItemUIController
    {
        /// <summary>
        /// Shows the volume and mute controls of this remote player while it is in the voice channel.
        /// </summary>
        private void BelleliaVoiceManagerOnParticipantJoinedChannel(BelleliaParticipant participant)
        {
            if (IsLocalClient() || participant != BelleliaVoiceManager.Instance.GetParticipant(_data.ClientNetworkId))
            {
                return;
            }

            _participant = participant;
            ShowPlayerCommunicationControls();
        }

        private void BelleliaVoiceManagerOnParticipantLeftChannel(BelleliaParticipant participant)
        {
            if (participant != _participant)
            {
                return;
            }

            _participant = null;
            HidePlayerCommunicationControls();
        }
    }
}
