using System;
using System.Collections.Generic;
using UnityEngine;

namespace UMod.Debugging
{
    /// <summary>
    /// A mod debug receiver that shows recent log messages on screen and fades them out over time.
    /// </summary>
    internal sealed class ModDebugUILogger : MonoBehaviour, IModDebugReceiver
    {
        /// <summary>
        /// The entries currently being displayed.
        /// </summary>
        private List<ModDebugEntry> displayList = new List<ModDebugEntry>();

        /// <summary>
        /// The maximum number of entries shown before older ones start fading.
        /// </summary>
        public int maxDisplayItems = 6;

        /// <summary>
        /// The time in seconds an entry is shown before it starts fading.
        /// </summary>
        public float maxDisplayTime = 2f;

        /// <summary>
        /// The speed at which entries fade out.
        /// </summary>
        public float fadeSpeed = 1.4f;

        public void Update()
        {
            for (int i = 0; i < displayList.Count; i++)
            {
                var entry = displayList[i];
                if (!entry.isFading)
                {
                    if (entry.time < Time.time - maxDisplayTime)
                        entry.isFading = true;
                }
                else
                {
                    entry.alpha -= Time.deltaTime * fadeSpeed;
                    if (entry.alpha <= 0f)
                    {
                        displayList.RemoveAt(i);
                        i--;
                        continue;
                    }
                }

                if (i < displayList.Count)
                    displayList[i] = entry;
            }
        }

        public void OnGUI()
        {
            var previousColor = GUI.color;

            if (displayList.Count > 0)
                GUILayout.Label("uMod log:");

            foreach (var entry in displayList)
            {
                GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, entry.alpha);
                GUILayout.Label(string.Format("    {0}: ({1}, {2}): {3}",
                    entry.msg.Type, entry.mod.ModName, entry.mod.ModVersion, entry.msg.Message));
                GUILayout.Space(-10f);
            }

            GUI.color = previousColor;
        }

        public void OnModDebugLog(DateTime logTime, IModNameInfo mod, ModDebugLogType type, ModDebugLogMessage msg)
        {
            // Force the oldest entries over the limit to start fading.
            if (displayList.Count > maxDisplayItems)
            {
                for (int i = 0; i < displayList.Count - maxDisplayItems; i++)
                {
                    var entry = displayList[i];
                    entry.time = float.MinValue;
                    displayList[i] = entry;
                }
            }

            displayList.Add(new ModDebugEntry()
            {
                alpha = 1f,
                time = Time.time,
                mod = mod,
                msg = msg
            });
        }
    }
}
