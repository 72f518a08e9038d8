/*
 * Shows a loading view while BlueprintManager reports progress: the begin and end events show and
 * hide the view, and each progress event updates the bar and toggles the longer-loading message.
 * The view is hidden at Start before the handlers are attached. OnDestroy detaches them because
 * the events are static and would otherwise keep calling into this destroyed component.
 */
using Doozy.Engine.Progress;
using Doozy.Engine.UI;
using FireworksMania.Persistance;
using TMPro;
using UnityEngine;

namespace FireworksMania.UI
{
	public class BlueprintLoadingUIManager : MonoBehaviour
	{
		[Header("UI Elements")]
		[SerializeField]
		private Progressor _progressor;
		[SerializeField]
		private TextMeshProUGUI _longerLoadingMessageText;
		[SerializeField]
		private UIView _blueprintLoadingView;

		private void Start()
		{
			if (_progressor == null)
			{
				Debug.LogError("Missing 'Progressor'", this);
			}

			if (_longerLoadingMessageText == null)
			{
				Debug.LogError("Missing 'TextMeshProUGUI'", this);
			}

			if (_blueprintLoadingView == null)
			{
				Debug.LogError("Missing 'UIView'", this);
			}

			_blueprintLoadingView.Hide(false);

			BlueprintManager.OnProgress += OnProgress;
			BlueprintManager.OnBeginProgress += OnBeginProgress;
			BlueprintManager.OnEndProgress += OnEndProgress;
		}

		private void OnBeginProgress()
		{
			_blueprintLoadingView.Show(false);
		}

		private void OnEndProgress()
		{
			_blueprintLoadingView.Hide(false);
		}

		private void OnProgress(BlueprintProgressEventArgs args)
		{
			_progressor.SetProgress(args.Value);	
			// The message stays visible only while progress events report IsLongerLoading.
			_longerLoadingMessageText.gameObject.SetActive(args.IsLongerLoading);
		}

		private void OnDestroy()
		{
			BlueprintManager.OnProgress -= OnProgress;
			BlueprintManager.OnBeginProgress -= OnBeginProgress;
			BlueprintManager.OnEndProgress -= OnEndProgress;
		}	
	}
}
