namespace FireworksMania.Core.Messaging
{
    /// <summary>
    /// Runs a console command line.
    /// </summary>
    public class MessengerEventExecuteConsoleCommand
    {
        public MessengerEventExecuteConsoleCommand(string command)
        {
            Command = command;
        }

        public string Command { get; }
    }
}
