/*
 * Immutable payload carrying one float, RelativeThrowingForce, set by the constructor and
 * read-only afterwards.
 */
namespace FireworksMania.Common
{
    internal class MessengerEventPickedUpObjectThrowingForceChanged
    {
        public MessengerEventPickedUpObjectThrowingForceChanged(float relativeThrowingForce)
        {
            RelativeThrowingForce = relativeThrowingForce;
        }

        public float RelativeThrowingForce { get; }
    }
}
