// Stand-in for Quantum Console's built-in command groups (QFSW.QC.Extras): named by the game's scan rules; they hold no commands here.
namespace QFSW.QC.Extras
{
    public static class SceneCommands
    {
    }

    public static class HttpCommands
    {
    }

    public static class FileCommands
    {
    }

    public static class CoroutineCommands
    {
    }

    public static class MegaCommands
    {
    }

    public static class TypeCommands
    {
    }

    public static class GraphicsCommands
    {
    }

    public static class ScreenCommands
    {
    }

    public static class UtilCommands
    {
    }

    public static class TimeCommands
    {
    }
}
