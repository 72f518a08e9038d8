/*
 * Shows one map as a selectable toggle with a name and thumbnail, and keeps the MapData it was set
 * up with for MapListUIController to read back. Setup can run many times on the same pooled
 * instance. It therefore resets the image to the sprite captured in Awake before filling it from a
 * built-in definition, a mod.io profile or a local mod, checked in that order.
 */
using System.Linq;
using Doozy.Runtime.UIManager.Components;
using FireworksMania.Core.Definitions;
using FireworksMania.Modding;
using ModIO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FireworksMania.UI.Host
{
    public class MapSelectionButton : MonoBehaviour
    {
        [SerializeField]
        private Image _image;

        [SerializeField]
        private UIToggle _toggle;

        [SerializeField]
        private TMP_Text _nameLabel;

        private MapData _mapModData;
        private Sprite _defaultSprite;

        private void Awake()
        {
            Core.Utilities.Preconditions.CheckNotNull(_image, this);
            Core.Utilities.Preconditions.CheckNotNull(_nameLabel, this);
            Core.Utilities.Preconditions.CheckNotNull(_toggle, this);
            // The prefab's own sprite is kept as the fallback that every Setup restores first.
            _defaultSprite = _image.sprite;
        }

        public void Setup(MapData mapData)
        {
            _mapModData = mapData;

            _image.sprite = _defaultSprite;
            if (mapData.BuildIn != null)
            {
                _nameLabel.text = mapData.BuildIn.MapDefinition.MapName;
                // Takes the first thumbnail, or null when the definition has none.
                _image.sprite = mapData.BuildIn.MapDefinition.Thumbnails.FirstOrDefault();
            }
            else if (mapData.ModIoMod != null)
            {
                _nameLabel.text = mapData.ModIoMod.ModProfile.name;
                // The label is set at once and the logo arrives later through the callback. On a
                // web error, only a log entry is written and the default sprite stays.
                ModIO.ModManager.GetModLogo(mapData.ModIoMod.ModProfile, LogoSize.Thumbnail_1280x720, texture2d =>
                {
                    // The sprite covers the whole texture with its pivot at the centre.
                    _image.sprite = Sprite.Create(texture2d, new Rect(0.0f, 0.0f, texture2d.width, texture2d.height), new Vector2(0.5f, 0.5f));
                }, webException =>
                {
                    Debug.LogError(webException);
                });
            }
            else if (mapData.LocalMod != null)
            {
                // Local mods set only the name, so the image keeps the default sprite.
                _nameLabel.text = mapData.LocalMod.ModInfo.NameInfo.ModName;
            }
        }

        public MapData MapData => _mapModData;

        public UIToggle Toggle => _toggle;
    }
}
