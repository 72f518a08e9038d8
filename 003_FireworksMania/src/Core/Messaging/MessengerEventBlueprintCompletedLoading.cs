namespace FireworksMania.Core.Messaging
{
    /// <summary>
    /// Sent when a blueprint load has ended, whether it succeeded or not.
    /// </summary>
    public class MessengerEventBlueprintCompletedLoading
    {
    }
}
