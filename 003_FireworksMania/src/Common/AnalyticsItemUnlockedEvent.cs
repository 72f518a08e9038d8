/*
 * Analytics event "item_unlocked"; setting EntityId stores the unlocked entity's id as its
 * "entity_id" parameter.
 */
using Unity.Services.Analytics;

namespace FireworksMania.Common
{
    internal class AnalyticsItemUnlockedEvent : Event
    {
        public AnalyticsItemUnlockedEvent()
            : base("item_unlocked")
        {
        }

        public string EntityId
        {
            set => SetParameter("entity_id", value);
        }
    }
}
