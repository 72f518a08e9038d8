using Doozy.Runtime.Reactor;
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using TMPro;
using UnityEngine;

/// <summary>
/// MonoBehaviour component that controls a user interface element for displaying the progress of mod loading.
/// </summary>
public class ModLoadingProgressUIController : MonoBehaviour
{
    // The TMP_Text component used to display the progress text.
    [SerializeField] private TMP_Text _progressText;

    // The Progressor component used to set the progress of the UI.
    [SerializeField] private Progressor _progressor;

    /// <summary>
    /// Subscribing in Start means any progress broadcast before this object's Start is never
    /// received.
    /// </summary>
    private void Start()
    {
        // Add a listener for the ModLoadingProgress event.
        Messenger.AddListener<MessengerEventModLoadingProgress>(ModLoadingProgressUIController_ModLoadingProgress);
    }

    private void ModLoadingProgressUIController_ModLoadingProgress(MessengerEventModLoadingProgress arg)
    {
        // Update the progress text.
        _progressText.text = arg.Message;

        // Set the progress of the UI.
        _progressor.SetProgressAt(arg.Progress);
    }

    /// <summary>
    /// Pairs with the Start subscription so the Messenger never calls back into a destroyed
    /// component.
    /// </summary>
    private void OnDestroy()
    {
        // Remove the listener for the ModLoadingProgress event.
        Messenger.RemoveListener<MessengerEventModLoadingProgress>(ModLoadingProgressUIController_ModLoadingProgress);
    }
}

namespace FireworksMania
{
	using Doozy.Engine.Progress;

	public class ModLoadingProgressUIController : MonoBehaviour
	{
		[SerializeField]
		private TMP_Text _progressText;
		[SerializeField] 
		private Progressor _progressor;
		private void Start()
		{
			Messenger.AddListener<MessengerEventModLoadingProgress>(ModLoadingProgressUIController_ModLoadingProgress);
		}

		private void ModLoadingProgressUIController_ModLoadingProgress(MessengerEventModLoadingProgress arg)
		{
			_progressText.text = arg.Message;
			_progressor.SetProgress(arg.Progress);
		}

		private void OnDestroy()
		{
			Messenger.RemoveListener<MessengerEventModLoadingProgress>(ModLoadingProgressUIController_ModLoadingProgress);
		}
	}
}
