namespace FireworksMania.Core.Messaging
{
    /// <summary>
    /// The firing system fires a cue: receivers set to this module and cue ignite.
    /// </summary>
    public class MessengerEventFiringSystemControllerSendSignal
    {
        public MessengerEventFiringSystemControllerSendSignal(int moduleIndex, int cueIndex)
        {
            ModuleIndex = moduleIndex;
            CueIndex = cueIndex;
        }

        public int ModuleIndex { get; }
        public int CueIndex { get; }
    }
}
