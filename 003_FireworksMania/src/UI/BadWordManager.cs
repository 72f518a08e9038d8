/*
 * Replaces whole words from a comma-separated word list with asterisks, through a single
 * scene-persistent instance reached via Instance. Awake settles which instance survives. Start
 * loads the lists from the two text assets. The public parse methods then scan their input with a
 * word regex and mask each listed word. Parsing before Start has loaded the list, or after Start
 * returned early on a missing asset, throws inside the try and returns the input unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace FireworksMania.UI
{
    public class BadWordManager : MonoBehaviour
    {
        [SerializeField]
        private TextAsset _badWordsCSVFile;
        [SerializeField]
        private TextAsset _positiveSentencesCSVFile;
        private HashSet<string> _badWordsHashSet;
        private string[] _positiveSentences;

        /// <summary>
        /// Matches runs of word characters between word boundaries, so spaces and punctuation split
        /// words: "you,idiot!" yields "you" and "idiot".
        /// </summary>
        private Regex _findWordsRegex = new Regex(@"\b\w+\b");
        private static BadWordManager _instance;
        public static BadWordManager Instance => _instance;

        private void Awake()
        {
            // A second instance destroys its own GameObject, while the first keeps Instance and
            // survives scene loads.
            if (_instance != null && _instance != this)
            {
                Debug.LogWarning("Destroying BadWordManager instance... this shouldn't happen really as there should be only one", this);
                Destroy(gameObject);
            }
            else
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);
            }
        }

        private void Start()
        {
            if (!_badWordsCSVFile)
            {
                Debug.LogError("Missing BadWordsTextFile in BadWordManager", this);
                return;
            }

            if (!_positiveSentencesCSVFile)
            {
                Debug.LogError("Missing _positiveSentencesCSVFile in BadWordManager", this);
                return;
            }

            // Entries are lowercased but not trimmed, so an entry only matches if it has no spaces
            // or line breaks around its comma.
            _badWordsHashSet = _badWordsCSVFile.text.Split(',').Select(x => x.ToLower()).ToHashSet();
            _positiveSentences = _positiveSentencesCSVFile.text.Split(",").Select(x => x.Trim()).ToArray();
        }

        public string ParseForBadWords(string text)
        {
            try
            {
                var words = _findWordsRegex.Matches(text).Select(x => x.Value);
                // The lookup ignores case, but the replacement targets the exact spelling matched:
                // with "bad" listed, "Bad bad" first becomes "**** bad", then "**** ****".
                foreach (var word in words)
                    if (_badWordsHashSet.Contains(word.ToLower()))
                        text = ReplaceBadWord(text, word);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return text;
        }
        
        public string ParseServerNameForBadWords(string serverName)
        {
            try
            {
                var words = _findWordsRegex.Matches(serverName).Select(x => x.Value);
                foreach (var word in words)
                    if (_badWordsHashSet.Contains(word.ToLower()))
                        serverName = ReplaceBadWord(serverName, word);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return serverName;
        }

        private string GetRandomPositiveSentence()
        {
            return _positiveSentences[UnityEngine.Random.Range(0, _positiveSentences.Length)];
        }

        private string ReplaceBadWord(string text, string badword)
        {
            // Word boundaries around the escaped word keep longer words that contain it intact,
            // and every occurrence with this exact casing is replaced in one call.
            return Regex.Replace(text, $@"\b{Regex.Escape(badword)}\b", "****");
        }
    }
}
