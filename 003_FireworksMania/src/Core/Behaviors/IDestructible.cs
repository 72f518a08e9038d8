/*
 * Declares one member that receives a float damage amount.
 */
namespace FireworksMania.Core.Behaviors
{
    public interface IDestructible
    {
        void ApplyDamage(float damage);
    }
}
