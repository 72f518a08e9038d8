using FireworksMania.Core.Behaviors.Fireworks.Parts;

namespace FireworksMania.Core.Messaging
{
    /// <summary>
    /// Asks the server to add ignition force to an ignitable, e.g. one caught by an explosion.
    /// </summary>
    public class MessengerEventApplyIgnitableForce
    {
        public MessengerEventApplyIgnitableForce(IIgnitable ignitable, float ignitionForce)
        {
            Ignitable = ignitable;
            IgnitionForce = ignitionForce;
        }

        public IIgnitable Ignitable { get; }
        public float IgnitionForce { get; }
    }
}
