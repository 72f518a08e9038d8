// Stand-in for Unity.Services.Lobbies.LobbyServiceException: a refused Lobby service request, such as a missing lobby.
using System;

namespace Unity.Services.Lobbies
{
    public class LobbyServiceException : Exception
    {
        public LobbyServiceException(string message) : base(message)
        {
        }
    }
}
