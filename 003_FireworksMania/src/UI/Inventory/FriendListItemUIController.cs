/*
 * Shows one Steam friend as a row. Setup writes the friend's name and presence state, colours the
 * name green when online and gray otherwise, then awaits the medium avatar and converts it into a
 * Unity texture for the raw image. Invite runs only while the Steam client is valid. It sends the
 * invite through SteamManager, shows a localized notification and records an analytics event. The
 * Friend property returns the last friend passed to Setup, and the list controller reads it to
 * pick a container.
 */
using FireworksMania.Common;
using FireworksMania.Core.Utilities;
using FireworksMania.Initialization;
using TMPro;
using UnityEngine;
using Doozy.Runtime.UIManager.Components;
using Steamworks;
using UnityEngine.UI;
using Steamworks.Data;
using Unity.Services.Analytics;
using UnityEngine.Localization;
using Image = Steamworks.Data.Image;
using Color = UnityEngine.Color;

namespace FireworksMania.UI.Inventory
{
    public class FriendListItemUIController : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _friendNameText;
        [SerializeField] private UIButton _friendInviteButton;
        [SerializeField] private RawImage _friendImage;
        [Header("Localization")]
        [SerializeField] private LocalizedString _friendInvitedNotificationHeader;
        [SerializeField] private LocalizedString _friendInvitedNotificationMessage;
        /// <summary>
        /// The last friend given to Setup. Invite uses it, and the list controller reads it through
        /// Friend.
        /// </summary>
        private Friend _friend;

        public Friend Friend => _friend;

        private void Start()
        {
            _friendNameText.CheckNotNull(this);
            _friendImage.CheckNotNull(this);
            _friendInviteButton.CheckNotNull(this);
            _friendInvitedNotificationMessage.CheckNotNull(this);
            _friendInvitedNotificationHeader.CheckNotNull(this);
        }

        /// <summary>
        /// The list controller calls this again on every persona change. Text and colour are set
        /// before the await, so the name shows before the image loads. Because the method is async
        /// void, callers never wait for the avatar. A null avatar leaves the previous texture in
        /// place.
        /// </summary>
        public async void Setup(Friend friend)
        {
            _friend = friend;
            _friendNameText.text = $"{friend.Name} ({friend.State})";
            // Only Online turns green. Other non-offline states, such as Away or Busy, take the
            // gray branch.
            if (friend.State == FriendState.Online)
            {
                _friendNameText.color = Color.green;
            }
            else
            {
                _friendNameText.color = Color.gray;
            }

            Image? avatar = await friend.GetMediumAvatarAsync();
            if (avatar != null)
            {
                _friendImage.texture = Convert(avatar.Value);
            }
        }

        public void Invite()
        {
            // When Steam isn't initialised, the invite, notification and analytics event are all
            // skipped without any message.
            if (SteamClient.IsValid)
            {
                SteamManager.Instance.InviteFriend(_friend);
                UINotificationManager.Instance.ShowNotification(
                    _friendInvitedNotificationHeader.GetLocalizedString(), 
                    _friendInvitedNotificationMessage.GetLocalizedString());
                AnalyticsService.Instance.RecordEvent(new AnalyticsFriendInviteSendEvent());
            }
        }

        /// <summary>
        /// Copies the Steam RGBA byte image pixel by pixel into an ARGB32 texture without mipmaps.
        /// Each 0–255 channel is scaled to 0–1, so 128 becomes about 0.502.
        /// </summary>
        private Texture2D Convert(Image image)
        {
            var avatar = new Texture2D((int)image.Width, (int)image.Height, TextureFormat.ARGB32, false);
            avatar.filterMode = FilterMode.Trilinear;

            for (int x = 0; x < image.Width; x++)
            {
                for (int y = 0; y < image.Height; y++)
                {
                    var p = image.GetPixel(x, y);
                    // Rows are flipped because Steam image rows start at the top while Unity
                    // texture y starts at the bottom. For a 64-pixel-high image, source row 0
                    // lands on texture row 63.
                    avatar.SetPixel(x, (int)image.Height - y - 1, new Color(p.r / 255.0f, p.g / 255.0f, p.b / 255.0f, p.a / 255.0f));
                }
            }

            // Uploads the pixels set above to the GPU. Without this call the texture would not
            // show them.
            avatar.Apply();

            return avatar;
        }
    }
}
