/*
 * Each time a scene finishes loading, reads the character definitions from ModManager and creates
 * one button for each, sorted by name, under the container. The load-completed listener is added
 * in Start and removed in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using FireworksMania.Core.Definitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using FireworksMania.Modding;
using UnityEngine;

namespace FireworksMania.UI.Inventory
{
  public class CharacterUIController : MonoBehaviour
  {
    [SerializeField]
    private GameObject _characterButtonContainer;

    [SerializeField]
    private GameObject _characterButtonPrefab;

    private IEnumerable<CharacterDefinition> _characterDefinitions;

    private void Awake()
    {
      _characterButtonPrefab.CheckNotNull(this);
      _characterButtonContainer.CheckNotNull(this);
    }

    private void Start()
    {
      Messenger.AddListener<MessengerEventLoadSceneCompleted>(OnLoadSceneCompleted);
    }

    private void OnDestroy()
    {
      Messenger.RemoveListener<MessengerEventLoadSceneCompleted>(OnLoadSceneCompleted);
    }

    private void OnLoadSceneCompleted(MessengerEventLoadSceneCompleted arg)
    {
      // The definitions are read again on each scene load, so characters added since the last load
      // are included.
      _characterDefinitions = ModManager.Instance.CharacterDefinitions.Values;
      Populate();
    }

    private void Populate()
    {
      // Sorting by Name makes the button order independent of the order in which the dictionary
      // returns its values.
      foreach (var characterDef in _characterDefinitions.OrderBy(x => x.Name))
      {
        var gameObject = Instantiate(_characterButtonPrefab, _characterButtonContainer.transform);
        // The prefab must carry a CharacterItemSlotButton on its root object, because GetComponent
        // is called on the instance itself.
        var button = gameObject.GetComponent<CharacterItemSlotButton>();
        button.Setup(characterDef);
      }
    }
  }
}
