/*
 * Mirrors the picked-up object's relative throwing force onto a progress bar. The listener is
 * added only when a Progressor is assigned, so a missing reference logs an error and the bar never
 * updates. OnDestroy removes the listener either way.
 */
using Doozy.Engine.Progress;
using FireworksMania.Core.Messaging;
using FireworksMania.Common;
using UnityEngine;

namespace FireworksMania
{
	public class PickedUpObjectThrowingForceUIController : MonoBehaviour
	{
		[SerializeField]
		private Progressor _progressor;

		private void Start()
		{
			if (_progressor == null)
			{
				Debug.LogError("Missing Progressor", this);
				return;
			}

			Messenger.AddListener<MessengerEventPickedUpObjectThrowingForceChanged>(PickUpToolThrowingForceUIController_PickedUpObjectThrowingForceChanged);
		}

		private void OnDestroy()
		{
			Messenger.RemoveListener<MessengerEventPickedUpObjectThrowingForceChanged>(PickUpToolThrowingForceUIController_PickedUpObjectThrowingForceChanged);
		}

		private void PickUpToolThrowingForceUIController_PickedUpObjectThrowingForceChanged(MessengerEventPickedUpObjectThrowingForceChanged arg)
		{
			_progressor.SetProgress(arg.RelativeThrowingForce);
		}
	}
}
