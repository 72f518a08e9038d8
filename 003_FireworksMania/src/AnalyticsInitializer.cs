/*
 * On start, initializes Unity Services, then asks the analytics service for required consents;
 * consent-check failures are logged, not rethrown.
 */
using System;
using Unity.Services.Analytics;
using Unity.Services.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FireworksMania
{
	public class AnalyticsInitializer : MonoBehaviour
	{
		private async void Start()
		{
			try
			{
				await UnityServices.InitializeAsync();
				await AnalyticsService.Instance.CheckForRequiredConsents();
			}
			catch (ConsentCheckException e)
			{
				Debug.LogException(e);
			}
		}		
	}
}
