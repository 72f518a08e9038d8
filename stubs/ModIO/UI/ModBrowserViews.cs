// Stand-in for mod.io's browser UI (ModIO.UI): its subscription-update receiver interface and the subscriptions and explorer views, which have nothing from the server to show.
using System.Collections.Generic;
using UnityEngine;

namespace ModIO.UI
{
    public interface IModSubscriptionsUpdateReceiver
    {
        void OnModSubscriptionsUpdated(IList<int> addedSubscriptions, IList<int> removedSubscriptions);
    }

    public class SubscriptionsView : MonoBehaviour
    {
        public void Refresh()
        {
        }
    }

    public class ExplorerView : MonoBehaviour
    {
        public void Refresh()
        {
        }
    }
}
