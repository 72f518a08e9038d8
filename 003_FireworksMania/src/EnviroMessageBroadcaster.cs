/*
 * Turns the Enviro day/night state into MessengerEventDayNightChanged broadcasts, with true
 * meaning day and false meaning night. The current state is re-broadcast at Start and after every
 * completed scene load. Between those, the Enviro manager's day and night events are forwarded, so
 * listeners that appear later can still learn the current state.
 */
using FireworksMania.Core.Messaging;
using UnityEngine;

namespace FireworksMania
{
	public class EnviroMessageBroadcaster : MonoBehaviour
	{
		// Unity Callbacks

		private void Awake()
		{
			// The messenger listener lives from Awake to OnDestroy, whether or not an Enviro
			// manager exists, and Refresh itself does nothing while none is present.
			Messenger.AddListener<MessengerEventLoadSceneCompleted>(OnLoadSceneCompleted);
			
		}

		private void Start()
		{			
			if (Enviro.EnviroManager.instance != null)
			{
				Enviro.EnviroManager.instance.OnDayTime += Instance_OnDayTime;
				Enviro.EnviroManager.instance.OnNightTime += Instance_OnNightTime;
				Refresh();
			}
		}

		private void OnDestroy()
		{
			if (Enviro.EnviroManager.instance != null)
			{
				Enviro.EnviroManager.instance.OnDayTime -= Instance_OnDayTime;
				Enviro.EnviroManager.instance.OnNightTime -= Instance_OnNightTime;
			}

			Messenger.RemoveListener<MessengerEventLoadSceneCompleted>(OnLoadSceneCompleted);
		}

		// Callbacks

		private void Refresh()
		{
			if(Enviro.EnviroManager.instance != null)
			{
				if(Enviro.EnviroManager.instance.isNight)
				{
					Instance_OnNightTime();
				}
				else
				{
					Instance_OnDayTime();
				}
			}
		}

		private void OnLoadSceneCompleted(MessengerEventLoadSceneCompleted arg)
		{
			Refresh();
		}

		private void Instance_OnNightTime()
		{
			Messenger.Broadcast(new MessengerEventDayNightChanged(false));
		}

		private void Instance_OnDayTime()
		{
			Messenger.Broadcast(new MessengerEventDayNightChanged(true));
		}
	}
}
