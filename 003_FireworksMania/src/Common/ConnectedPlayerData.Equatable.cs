namespace FireworksMania.Common
{
    public partial struct ConnectedPlayerData
    {
        /// <summary>
        /// Equal when every field is equal, so a changed name or id counts as a change in the list.
        /// </summary>
        public bool Equals(ConnectedPlayerData other)
        {
            return UniqueIdentifier.Equals(other.UniqueIdentifier) &&
                   UnityPlayerId.Equals(other.UnityPlayerId) &&
                   Username.Equals(other.Username) &&
                   ClientNetworkId == other.ClientNetworkId;
        }
    }
}
