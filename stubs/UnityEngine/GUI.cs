// Stand-in for Unity's immediate-mode GUI and gizmos (GUI, GUILayout, GUIUtility, Gizmos): keep their settings; nothing is drawn.
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
    }

    public class GUI
    {
        public static Color color { get; set; } = Color.white;
    }

    public class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { }

        public static void Space(float pixels) { }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
