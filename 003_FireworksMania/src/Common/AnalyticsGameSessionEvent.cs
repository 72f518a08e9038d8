/*
 * Analytics event "gameSession" with three write-only properties, each storing one parameter: map
 * name, game mode and privacy flag. Callers set whichever apply before the event is recorded.
 */
using Unity.Services.Analytics;

namespace FireworksMania.Common
{
    class AnalyticsGameSessionEvent : Event
    {
        public AnalyticsGameSessionEvent()
            : base("gameSession")
        {
        }

        public string MapName 
        {
            set => SetParameter("mapName", value);
        }

        public string GameMode
        {
            set => SetParameter("gameMode", value);
        }

        public bool IsPrivate
        {
            set => SetParameter("isPrivate", value);
        }
    }
}
