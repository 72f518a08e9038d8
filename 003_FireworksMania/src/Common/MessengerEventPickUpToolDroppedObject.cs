/*
 * Carries no data, so only its type can identify it.
 */
namespace FireworksMania.Common
{
    class MessengerEventPickUpToolDroppedObject
    {
    }
}
