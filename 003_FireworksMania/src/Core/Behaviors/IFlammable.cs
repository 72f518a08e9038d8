/*
 * Declares one member through which a float fire force is applied.
 */
namespace FireworksMania.Core.Behaviors
{
    public interface IFlammable
    {
        void ApplyFireForce(float fireForce);
    }
}
