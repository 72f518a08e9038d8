namespace FireworksMania.Common
{
    /// <summary>
    /// Representing a request to lock player rotation - will return to last camera location on exit
    /// </summary>
    internal class MessengerEventPlayerLockRotationRequest
    {
        /// <summary>
        /// True requests a lock and false releases it. The value is fixed at construction.
        /// </summary>
        public MessengerEventPlayerLockRotationRequest(bool lockRotation)
        {
            LockRotation = lockRotation;
        }

        public bool LockRotation { get; }
    }
}
