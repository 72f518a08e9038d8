// Stand-in for Unity's UnityEngine.TextAsset: the text of a data file (Resources.Load reads the file for it).
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset() : this("") { }

        public TextAsset(string text) => this.text = text ?? "";

        public string text { get; }
        public byte[] bytes => Encoding.UTF8.GetBytes(text);

        public override string ToString() => text;
    }
}
