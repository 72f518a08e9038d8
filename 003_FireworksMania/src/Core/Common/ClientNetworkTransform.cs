using Unity.Netcode.Components;

namespace FireworksMania.Core.Common
{
    /// <summary>
    /// A network transform whose owner moves it, e.g. a client holding an object.
    /// </summary>
    public class ClientNetworkTransform : NetworkTransform
    {
        protected override bool OnIsServerAuthoritative()
        {
            return false;
        }
    }
}
