/*
 * Button whose handlers open the analytics service's privacy page and opt the player out of
 * analytics.
 */
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.UI;

namespace FireworksMania
{
	public class AnalyticsDataPrivacyButton : Button
	{
		public void ShowPrivacyPage()
		{
			Application.OpenURL(AnalyticsService.Instance.PrivacyUrl);			
		}
	
		public void OptOut()
		{
			AnalyticsService.Instance.OptOut();
		}
}	
}
