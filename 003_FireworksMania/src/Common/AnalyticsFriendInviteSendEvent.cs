/*
 * Analytics event recorded under the name "friendInviteSend", with no parameters beyond its name.
 */
using Unity.Services.Analytics;

namespace FireworksMania.Common
{
    internal class AnalyticsFriendInviteSendEvent : Event
    {
        public AnalyticsFriendInviteSendEvent()
            : base ("friendInviteSend")
        {
        }
    }
}
