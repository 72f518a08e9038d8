/*
 * Analytics event recorded under the name "friendInviteJoined", with no parameters of its own.
 */
using Unity.Services.Analytics;

namespace FireworksMania.Common
{
    internal class AnalyticsFriendInviteJoinedEvent : Event
    {
        public AnalyticsFriendInviteJoinedEvent()
            : base("friendInviteJoined")
        {
        }
    }
}
