/*
 * Message that carries which tool-menu entry was picked; None is the enum's zero value, so a
 * default ToolMenuItemType reads as no selection.
 */
namespace FireworksMania.Common
{
    /// <summary>
    /// Represents a Tool to choose in the Tool Menu
    /// </summary>
    internal class MessengerEventToolMenuItemSelected
    {
        public MessengerEventToolMenuItemSelected(ToolMenuItemType type)
        {
            Type = type;
        }

        public ToolMenuItemType Type { get; }

        public enum ToolMenuItemType
        {
            None,
            IgniteTool,
            PhysicsTool,
            FuseConnectionTool,
            EraserTool,
            DayNightTimeTool,
            QuickSave,
            QuickLoad,
            SpawnTool,
            FiringSystemTool
        }
    }
}
