/*
 * Controls the mod workshop screen. It shows a terms-of-use view until the player accepts the
 * terms, then switches to the mod browser, based on the flag kept by SettingsManager. It also
 * offers bulk actions on the mod.io local user's subscriptions; these change the subscribed and
 * enabled Id sets, save the local user and refresh the subscription view.
 */
using Doozy.Runtime.UIManager.Containers;
using Doozy.Runtime.UIManager.Input;
using FireworksMania.Common;
using FireworksMania.Core.Utilities;
using ModIO;
using ModIO.UI;
using UnityEngine;

namespace FireworksMania.Modding
{
    public class ModWorkshopView : MonoBehaviour
    {
        [SerializeField] private UIView _modBrowserView;
        [SerializeField] private UIView _modTermsOfUseView;
        [SerializeField] private SubscriptionsView _subscribtionView;
        [SerializeField] private ExplorerView _explorerView;

        private void Start()
        {
            Preconditions.CheckNotNull(_modBrowserView, this);
            Preconditions.CheckNotNull(_modTermsOfUseView, this);
            Preconditions.CheckNotNull(_subscribtionView, this);
            Preconditions.CheckNotNull(_explorerView, this);
            
            RefreshUI();
        }

        /// <summary>
        /// Exactly one of the two views is shown. Start and AcceptTermsOfUse both call this so the
        /// screen matches the stored flag.
        /// </summary>
        private void RefreshUI()
        {
            if (SettingsManager.Instance.ModTermsOfUseAccepted)
            {
                _modTermsOfUseView.Hide();
                _modBrowserView.Show();
            }
            else
            {
                _modTermsOfUseView.Show();
                _modBrowserView.Hide();
            }
        }

        public void AcceptTermsOfUse()
        {
            SettingsManager.Instance.ModTermsOfUseAccepted = true;
            RefreshUI();
        }

        public void UnsubAllMods()
        {
            // Each subscribed mod is uninstalled with an empty callback and queued for
            // unsubscribe. The loop does not change SubscribedModIds, which is cleared only after
            // the loop finishes.
            foreach (int id in LocalUser.SubscribedModIds)
            {
                ModIO.ModManager.UninstallMod(id,  _ => { });
                LocalUser.QueuedUnsubscribes.Add(id);
            }
            
            LocalUser.EnabledModIds.Clear();
            LocalUser.SubscribedModIds.Clear();
            
            LocalUser.Save();
            
            _subscribtionView.Refresh();
            _explorerView.Refresh();
        }
        
        public void ActivateAllMods()
        {
            // Clearing first leaves the enabled set exactly equal to the subscribed set, with no
            // leftover Ids.
            LocalUser.EnabledModIds.Clear();
            foreach (int id in LocalUser.SubscribedModIds)
            {
                LocalUser.EnabledModIds.Add(id);
            }
            
            LocalUser.Save();
            
            _subscribtionView.Refresh();
        }

        public void DeactivateAllMods()
        {
            // Subscriptions are kept; only the enabled set is emptied.
            LocalUser.EnabledModIds.Clear();
            
            LocalUser.Save();
            
            _subscribtionView.Refresh();
        }
    }
}
