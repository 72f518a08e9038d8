/*
 * A button for one selectable character. Setup stores the character definition, then shows the
 * button with its name and icon, or hides the button when no definition was given. Clicking
 * broadcasts a request for the local player to use that character's Id.
 */
using FireworksMania.Common;
using FireworksMania.Core.Definitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using Doozy.Runtime.UIManager.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FireworksMania.UI.Inventory
{
  public class CharacterItemSlotButton : MonoBehaviour
  {
    [Header("Icons")]
    [SerializeField]
    private Image _itemIcon;

    [Header("Parts")]
    [SerializeField]
    private TextMeshProUGUI _nameLabel;

    [SerializeField]
    private UIButton _selectItemButton;

    private CharacterDefinition _item;

    private void Awake()
    {
      _itemIcon.CheckNotNull(this);
      _nameLabel.CheckNotNull(this);
      _selectItemButton.CheckNotNull(this);
    }

    public void Setup(CharacterDefinition item)
    {
      _item = item;
      Refresh();
    }

    public void OnClick()
    {
      // A null _item hides the button, so a click can only arrive after Setup was given a
      // definition.
      Messenger.Broadcast(new MessengerEventSetCharacterForLocalPlayer(_item.Id));
    }

    private void Refresh()
    {
      // Passing a null definition deactivates the whole button.
      if (_item != null)
      {
        this.gameObject.SetActive(true);
        RefreshText();
        RefreshIcon();
        return;
      }
      this.gameObject.SetActive(false);
    }

    private void RefreshText()
    {
      _nameLabel.text = _item.Name;
    }

    private void RefreshIcon()
    {
      // When a definition has no icon, the Image keeps its current sprite and is still shown.
      if (_item.Icon != null)
      {
        _itemIcon.sprite = _item.Icon;
      }
      _itemIcon.gameObject.SetActive(true);
    }
  }
}
