/*
 * Shows one banned player as a list row and lets the user lift the ban. Setup stores the ban
 * record and fills in the name, the ban time and the reason. RequestUnban reads that stored
 * record, so Setup must run first. It shows a yes/no popup with localized text, and only the yes
 * answer removes the ban through BannedPlayersManager, using the record's unique identifier.
 */
using System.Collections.Generic;
using FireworksMania.Common;
using FireworksMania.Core.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

namespace FireworksMania.UI.Inventory
{
  public class BannedPlayerListItemUIController : MonoBehaviour
  {
    private BannedClientData _bannedClientData;

    [Header("Text Components")]
    [SerializeField]
    private TMP_Text _playerNameText;
    
    [SerializeField]
    private TMP_Text _bannedDateTimeText;
    
    [SerializeField]
    private TMP_Text _reasonText;

    [Header("Localization")]
    [SerializeField]
    private LocalizedString _unbanHeaderLocalizedString;

    [SerializeField]
    private LocalizedString _unbanMessageLocalizedString;

    private void Awake()
    {
      _playerNameText.CheckNotNull(this);
      _bannedDateTimeText.CheckNotNull(this);
      _reasonText.CheckNotNull(this);
    }

    public void Setup(BannedClientData bannedClientData)
    {
      _bannedClientData = bannedClientData;
      _playerNameText.text = bannedClientData.Username;
      // The stored time is converted to local time and formatted with the culture's general "G"
      // pattern, then wrapped in square brackets.
      _bannedDateTimeText.text = $"[{bannedClientData.BannedDate.ToLocalTime():G}]";
      // A null or empty reason leaves the label blank instead of showing a pair of empty quotes; a
      // reason of spam is shown as 'spam'.
      _reasonText.text = string.IsNullOrEmpty(bannedClientData.Reason) ? string.Empty : $"'{bannedClientData.Reason}'";
    }

    public void RequestUnban()
    {
      // One dictionary feeds both the title and the message, so each gets the same player name
      // under the "playername" key.
      var localizedStringVariables = new Dictionary<string, string>
      {
        { "playername", _bannedClientData.Username }
      };
      var title = _unbanHeaderLocalizedString.GetLocalizedString(localizedStringVariables);
      var message = _unbanMessageLocalizedString.GetLocalizedString(localizedStringVariables);
      // The no answer has no callback, so declining changes nothing; this row is not removed here.
      UINotificationManager.Instance.ShowYesNoModalPopup(title, message, ()=>
      {
        BannedPlayersManager.Instance.RemoveBannedPlayer(_bannedClientData.UniqueIdentifier);
      });
    }
  }
}
