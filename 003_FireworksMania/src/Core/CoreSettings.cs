namespace FireworksMania.Core
{
    /// <summary>
    /// Game-wide switches, written from the player's settings or the host's configuration and
    /// read by the gameplay code.
    /// </summary>
    public static class CoreSettings
    {
        public static bool IsMultiplayer { get; set; }
        public static bool AutoDespawnFireworks { get; set; } = true;
        public static bool EnableExplosionPhysicsForces { get; set; } = true;
        public static bool EnableIgnitionForces { get; set; } = true;
        public static bool EnableDestruction { get; set; } = true;
        public static bool EnableCameraShake { get; set; } = true;
    }
}
