using FireworksMania.Core.Tools;

namespace FireworksMania.Core.Messaging
{
    /// <summary>
    /// Sent when the fuse connection tool is taken out or put away.
    /// </summary>
    public class MessengerEventFuseConnectionToolEnableChanged
    {
        public MessengerEventFuseConnectionToolEnableChanged(IFuseConnectionTool fuseConnectionTool, bool isEnabled)
        {
            FuseConnectionTool = fuseConnectionTool;
            IsEnabled = isEnabled;
        }

        public IFuseConnectionTool FuseConnectionTool { get; }
        public bool IsEnabled { get; }
    }
}
