// The start's prefab table: what the Unity project's saved prefabs under Resources/ hold, by path, for Bootstrapper and MainLoader.
using UnityEngine;

namespace Player
{
    internal static class Prefabs
    {
        internal static void Register()
        {
            Resources.RegisterPrefab("Prefabs/QuantumConsoleManager", typeof(QFSW.QC.QuantumConsole));
            Resources.RegisterPrefab("Prefabs/Quantum Console Variant Prefab", typeof(QFSW.QC.QuantumConsole));
        }
    }
}
