namespace FireworksMania.Core.Messaging
{
    /// <summary>
    /// Sent before a blueprint starts replacing and spawning entities.
    /// </summary>
    public class MessengerEventBlueprintStartLoading
    {
    }
}
