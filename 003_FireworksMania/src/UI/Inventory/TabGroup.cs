/*
 * Links tab buttons to pages by list position, so the button at index i shows the page at index i.
 * Start subscribes to each button's OnTabSelected and then selects the first active, enabled
 * button; that button's event calls back into OnTabSelected and opens its page.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FireworksMania.UI.Inventory
{
    [System.Obsolete]
    public class TabGroup : MonoBehaviour
    {
        [SerializeField] private List<TabButton> _tabButtons;
        private TabButton _selectedTabButton;

        [SerializeField] private List<GameObject> _tabPages;
        
        void Start()
        {
            foreach (TabButton tabButton in _tabButtons)
            {   
                // The foreach variable is fresh on each iteration, so each listener passes its own
                // button.
                tabButton.OnTabSelected.AddListener(() => OnTabSelected(tabButton));
            }
            
            _tabButtons.FirstOrDefault(x => x.isActiveAndEnabled)?.Select();
        }

        /// <summary>
        /// Deselects every other button, hides all pages, then shows the page at the selected
        /// button's index. _tabPages therefore needs at least as many entries as _tabButtons:
        /// selecting the third button shows _tabPages[2].
        /// </summary>
        public void OnTabSelected(TabButton button)
        {
            _selectedTabButton = button;
            
            ResetTabs();
            ResetPages();
            
            int buttonIndex = _tabButtons.IndexOf(_selectedTabButton);
            _tabPages[buttonIndex].SetActive(true);
        }

        private void ResetPages()
        {
            foreach (GameObject tabPage in _tabPages)
            {
                tabPage.SetActive(false);
            }
        }

        private void ResetTabs()
        {
            foreach (TabButton button in _tabButtons)
            {
                if(_selectedTabButton != null && _selectedTabButton == button) 
                    continue;
                
                button.Deselect();
            }
        }
    }
}
