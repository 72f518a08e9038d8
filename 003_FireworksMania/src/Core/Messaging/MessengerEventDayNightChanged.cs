namespace FireworksMania.Core.Messaging
{
    /// <summary>
    /// Sent when the sky switches between day and night.
    /// </summary>
    public class MessengerEventDayNightChanged
    {
        public MessengerEventDayNightChanged(bool isDay)
        {
            IsDay = isDay;
        }

        public bool IsDay { get; }
    }
}
