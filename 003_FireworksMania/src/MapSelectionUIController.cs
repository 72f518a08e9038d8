/*
 * Rebuilds the list of map buttons. Refresh hides the scroll view, shows a loading panel and
 * starts a coroutine. The coroutine clears the old buttons, waits for the mod manager to refresh
 * its map data, restores the view and adds one button per built-in map. _currentRunningCoroutine
 * blocks overlapping refreshes and is cleared when the coroutine ends or the object is disabled.
 */
using FireworksMania.Modding;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;

namespace FireworksMania
{
	public class MapSelectionUIController : MonoBehaviour
	{
		[SerializeField]
		private MapSelectionButton _mapSelectButtonPrefab;
		[SerializeField] 
		private GameObject _mapButtonListContainer;
		[SerializeField]
		private GameObject _mapButtonListScrollview;
		[SerializeField]
		private GameObject _mapLoadingPanel;
		private Coroutine _currentRunningCoroutine;

		private void Start()
		{
			if(_mapSelectButtonPrefab == null)
			{
				Debug.LogError("Missing MapSelectButtonPrefab", this);
			}
		}

		public void Refresh()
		{
			if (_currentRunningCoroutine != null)
			{
				Debug.LogWarning("MapSelectionUIManager Refresh Coroutine already running - can't start a new one!");
				return;
			}

			_mapButtonListScrollview.SetActive(false);
			_mapLoadingPanel.SetActive(true);
			_currentRunningCoroutine = StartCoroutine(InternalRefresh());
		}

		private void OnDisable()
		{
			// Disabling stops the refresh coroutine, so the next Refresh may start a new one
			_currentRunningCoroutine = null;
		}

		private IEnumerator InternalRefresh()
		{		
			foreach (Transform transform in _mapButtonListContainer.transform)
			{
				Destroy(transform.gameObject);
			}

			yield return ModManager.Instance.RefreshMapModDataItems();
			_mapButtonListScrollview.SetActive(true);
			_mapLoadingPanel.SetActive(false);

			// Entries without BuildIn data are skipped. Each remaining map gets its button 0.05
			// seconds after the previous one, so four maps finish appearing about 0.2 seconds
			// after loading ends.
			foreach(var mapDefinition in ModManager.Instance.MapDataItems.Where(x => x.BuildIn != null).Select(x => x.BuildIn.MapDefinition))
			{
				Instantiate(_mapSelectButtonPrefab, _mapButtonListContainer.transform).Setup(mapDefinition);
				yield return new WaitForSeconds(0.05f);
			}
			_currentRunningCoroutine = null;
		}
	}
}
