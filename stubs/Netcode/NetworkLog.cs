// Stand-in for Netcode's NetworkLog: writes to the engine stand-in's Debug log.
using UnityEngine;

namespace Unity.Netcode
{
    public static class NetworkLog
    {
        public static void LogInfo(string message) => Debug.Log($"[Netcode] {message}");

        public static void LogWarning(string message) => Debug.LogWarning($"[Netcode] {message}");

        public static void LogError(string message) => Debug.LogError($"[Netcode] {message}");

        public static void LogErrorServer(string message) => Debug.LogError($"[Netcode-Server] {message}");
    }
}
