namespace FireworksMania.Common
{
    public partial struct SharedGameHostConfig
    {
        /// <summary>
        /// Equal when every field is equal, so any changed setting is sent to the clients.
        /// </summary>
        public bool Equals(SharedGameHostConfig other)
        {
            return LobbyJoinCode.Equals(other.LobbyJoinCode) &&
                   AutoDespawnFireworks == other.AutoDespawnFireworks &&
                   EnableExplosionPhysicsForces == other.EnableExplosionPhysicsForces &&
                   EnableIgnitionForces == other.EnableIgnitionForces &&
                   EnableDestruction == other.EnableDestruction &&
                   MaxAllowedSpawnFireworks == other.MaxAllowedSpawnFireworks &&
                   MaxAllowedSpawnProps == other.MaxAllowedSpawnProps;
        }
    }
}
