/*
 * Shows a problem indicator when GlobalSettings.IsAllOk is false at Start and sends an analytics
 * custom event carrying the client version and platform.
 */
using FireworksMania.Common;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Unity.Services.Analytics;

namespace FireworksMania.Common
{
    public class HoustonManager : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("GameObject to enable if we have a problem")]
        private GameObject _gameObjectToEnable;
        /// <summary>
        /// _gameObjectToEnable must be assigned in the inspector, otherwise SetActive throws. Start
        /// sets its active state both ways, so it ends up hidden whenever the flag is true.
        /// </summary>
        private void Start()
        {
            _gameObjectToEnable.SetActive(!(GlobalSettings.IsAllOk));
            if (!GlobalSettings.IsAllOk)
            {
                AnalyticsService.Instance.CustomData("houston_we_have_a_problem", new Dictionary<string, object>
                {
                    { "eventName", "houston_we_have_a_problem" },
                    { "clientVersion", Application.version },
                    { "platform", Application.platform.ToString() }
                });
            }
        }
    }
}
