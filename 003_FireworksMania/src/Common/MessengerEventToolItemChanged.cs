/*
 * Immutable payload carrying one BaseTool reference, assigned in the constructor and read-only
 * afterwards.
 */
using FireworksMania.Interactions.Tools;

namespace FireworksMania.Common
{
    internal class MessengerEventToolItemChanged
    {
        public MessengerEventToolItemChanged(BaseTool tool)
        {
            Tool = tool;
        }

        public BaseTool Tool { get; }
    }
}
