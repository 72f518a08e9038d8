using Doozy.Engine.Progress;
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using TMPro;
using UnityEngine;

namespace FireworksMania
{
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
