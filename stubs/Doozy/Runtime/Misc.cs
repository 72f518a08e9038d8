// Stand-in for Doozy UI Manager's small parts: UIPopupLink (a popup's name), UITooltipTrigger (tooltip texts and sprites), BackButton (sends the Back signal), Reactor's Progressor (holds progress) and Soundy's SoundPlayer (no audio output).
using System.Collections.Generic;
using Doozy.Runtime.Signals;
using UnityEngine;

namespace Doozy.Runtime.UIManager.ScriptableObjects
{
    public class UIPopupLink : ScriptableObject
    {
        public string prefabName = string.Empty;
    }
}

namespace Doozy.Runtime.UIManager.Triggers
{
    public class UITooltipTrigger : MonoBehaviour
    {
        public SlotList<string> Texts = new SlotList<string>();
        public SlotList<Sprite> Sprites = new SlotList<Sprite>();

        // A list whose slots come into being when written, as a tooltip's configured slots would be there.
        public class SlotList<T> : List<T>
        {
            public new T this[int index]
            {
                get => index < Count ? base[index] : default;
                set
                {
                    while (Count <= index)
                    {
                        Add(default);
                    }

                    base[index] = value;
                }
            }
        }
    }
}

namespace Doozy.Runtime.UIManager.Input
{
    public static class BackButton
    {
        public const string StreamCategory = "BackButton";
        public const string StreamName = "Back";

        public static void Fire()
        {
            SignalStream.GetStream(StreamCategory, StreamName).SendSignal();
        }
    }
}

namespace Doozy.Runtime.Reactor
{
    public class Progressor : MonoBehaviour
    {
        public float progress { get; private set; }

        public void SetProgressAt(float value)
        {
            progress = value;
        }
    }
}

namespace Doozy.Runtime.Soundy
{
    public class SoundPlayer : MonoBehaviour
    {
        // Audio output is not rebuilt: a play is only counted.
        public int playCount { get; private set; }

        public void Play()
        {
            playCount++;
        }
    }
}
