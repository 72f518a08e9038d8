// Stand-in for Multiplayer Tools' RuntimeNetStatsMonitor (on-screen network stats): holds its enabled state and screen position.
using System;
using UnityEngine;

namespace Unity.Multiplayer.Tools.NetStatsMonitor
{
    [Serializable]
    public class PositionConfiguration
    {
        public float PositionLeftToRight;
        public float PositionTopToBottom;
    }

    public sealed class RuntimeNetStatsMonitor : MonoBehaviour
    {
        public PositionConfiguration Position { get; set; } = new PositionConfiguration();
    }
}
