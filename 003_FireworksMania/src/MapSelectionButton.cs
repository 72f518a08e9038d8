/*
 * Map button: Setup shows one map's first thumbnail and name, and LoadMap broadcasts a request to
 * load that map's scene.
 */
using FireworksMania.Common;
using FireworksMania.Core.Definitions;
using FireworksMania.Core.Messaging;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FireworksMania
{
	public class MapSelectionButton : MonoBehaviour
	{
		[SerializeField]
		private Image _image;
		[SerializeField]
		private TMP_Text _nameLabel;
		private MapDefinition _mapDefinition;
		public void Setup(MapDefinition mapDefinition)
		{
			_mapDefinition = mapDefinition;
			// FirstOrDefault leaves the sprite null when the map has no thumbnails.
			_image.sprite = mapDefinition.Thumbnails.FirstOrDefault();
			_nameLabel.text = mapDefinition.MapName;
		}

		public void LoadMap()
		{
			Messenger.Broadcast(new MessengerEventLoadScene(_mapDefinition.SceneName));
		}
	}
}
