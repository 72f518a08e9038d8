/*
 * Controls the network statistics overlay. It starts visible only in the editor, and only when
 * _visibleOnStartInEditor is set. A console command moves it to a screen corner or hides it.
 */
using Unity.Multiplayer.Tools.NetStatsMonitor;
using UnityEngine;

namespace FireworksMania.UI
{
    public class NetworkDebugUIController : MonoBehaviour
    {
        [SerializeField]
        private RuntimeNetStatsMonitor _netStatsMonitor;

        [SerializeField]
        private bool _visibleOnStartInEditor = true;

        private void Start()
        {
            _netStatsMonitor.enabled = Application.isEditor && _visibleOnStartInEditor;
        }

        public enum Position
        {
            Off,
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight
        }

        [QFSW.QC.Command]
        public void SetNetworkDebugVisibility(Position position = Position.BottomLeft)
        {
            switch (position)
            {
                case Position.TopLeft:
                {
                    // Positions are fractions of the screen, with 0 for left or top and 1 for
                    // right or bottom, so TopLeft is (0, 0) and BottomRight is (1, 1).
                    _netStatsMonitor.Position.PositionLeftToRight = 0.0f;
                    _netStatsMonitor.Position.PositionTopToBottom = 0.0f;
                    break;
                }
                case Position.TopRight:
                {
                    _netStatsMonitor.Position.PositionLeftToRight = 1.0f;
                    _netStatsMonitor.Position.PositionTopToBottom = 0.0f;
                    break;
                }
                case Position.BottomLeft:
                {
                    _netStatsMonitor.Position.PositionLeftToRight = 0.0f;
                    _netStatsMonitor.Position.PositionTopToBottom = 1.0f;
                    break;
                }
                case Position.BottomRight:
                {
                    _netStatsMonitor.Position.PositionLeftToRight = 1.0f;
                    _netStatsMonitor.Position.PositionTopToBottom = 1.0f;
                    break;
                }
            }

            // Turning the monitor off and then on forces an OnDisable/OnEnable cycle even when it
            // was already enabled, so it restarts after the position change. Off matches no case,
            // so it keeps the last position and ends disabled.
            _netStatsMonitor.enabled = false;
            _netStatsMonitor.enabled = position != Position.Off;
        }
    }
}
