/*
 * Waits six seconds after the splash scene starts, then broadcasts a request to load the MainMenu
 * scene.
 */
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using UnityEngine;

namespace FireworksMania.UI
{
	public class SplashSceneManager : MonoBehaviour
	{
		// Unity Callbacks

		private void Start()
		{
			Invoke(nameof(LoadInitializerScene), 6);			
		}

		private void LoadInitializerScene()
		{
			Messenger.Broadcast(new MessengerEventLoadScene("MainMenu"));
		}
	}
}
