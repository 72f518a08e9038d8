namespace FireworksMania.Core.Behaviors
{
    /// <summary>
    /// A pooled object that puts itself back into its clean state before it is reused.
    /// </summary>
    public interface IPoolable
    {
        void ResetInstance();
    }
}
