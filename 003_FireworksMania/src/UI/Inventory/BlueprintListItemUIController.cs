/*
 * Fills one blueprint row in the file list. The nested BlueprintButtonData struct carries a file
 * path together with that file's metadata. Populate stores it in Data and writes each value into
 * its own text label. The title is not stored: it is derived from the path. The panel that owns
 * the list later reads Data to find which file the selected row stands for.
 */
using System;
using System.IO;
using FireworksMania.Core.Persistence;
using TMPro;
using UnityEngine;
using FireworksMania.Core.Utilities;

namespace FireworksMania.UI.Inventory
{
  public class BlueprintListItemUIController : MonoBehaviour
  {
    /// <summary>
    /// The struct is immutable: every stored property is get-only and set once in the constructor.
    /// </summary>
    public struct BlueprintButtonData
    {
      public BlueprintButtonData(string filePath, string description, string author, DateTimeOffset modifiedUtc, string gameVersion, string map)
      {
        FilePath = filePath;
        Description = description;
        Author = author;
        ModifiedUtc = modifiedUtc;
        GameVersion = gameVersion;
        Map = map;
      }

      public string FilePath { get; }
      /// <summary>
      /// The name properties are computed from FilePath on every read; for a path
      /// Blueprints/MyShow.bp, FileName is MyShow.bp, and both FileNameWithoutExtension and Title
      /// are MyShow.
      /// </summary>
      public string FileName => Path.GetFileName(FilePath);
      public string FileNameWithoutExtension => Path.GetFileNameWithoutExtension(FilePath);
      public string Title => FileNameWithoutExtension;
      public string Description { get; }
      public string Author { get; }
      public DateTimeOffset ModifiedUtc { get; }
      public string GameVersion { get; }
      public string Map { get; }
    }

    [Header("UI Elements")]
    [SerializeField]
    private TMP_Text _titleText;

    [SerializeField]
    private TMP_Text _descriptionText;

    [SerializeField]
    private TMP_Text _authorText;

    [SerializeField]
    private TMP_Text _lastUpdatedText;

    [SerializeField]
    private TMP_Text _gameVersionText;

    [SerializeField]
    private TMP_Text _mapText;

    /// <summary>
    /// Only Populate sets Data; before Populate is called it is the default struct, whose FilePath
    /// is null.
    /// </summary>
    public BlueprintButtonData Data { get; private set; }
    
    private void Awake()
    {
      _titleText.CheckNotNull(this);
      _descriptionText.CheckNotNull(this);
      _authorText.CheckNotNull(this);
      _lastUpdatedText.CheckNotNull(this);
      _gameVersionText.CheckNotNull(this);
      _mapText.CheckNotNull(this);
    }

    public void Populate(BlueprintButtonData blueprintData)
    {
      Data = blueprintData;
      _titleText.text = Data.Title;
      _descriptionText.text = Data.Description;
      _authorText.text = Data.Author;
      // The modification time is shown in local time using the current culture's general date/time
      // pattern.
      _lastUpdatedText.text = Data.ModifiedUtc.ToLocalTime().ToString("G");
      _gameVersionText.text = Data.GameVersion;
      _mapText.text = Data.Map;
    }
  }
}
