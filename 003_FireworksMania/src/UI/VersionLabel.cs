/*
 * At Start, shows the application version prefixed with "v" in the TextMeshProUGUI on the same
 * object.
 */
using TMPro;
using UnityEngine;

namespace FireworksMania.UI
{
	public class VersionLabel : MonoBehaviour
	{
		private void Start()
		{
			var textMesh = GetComponent<TextMeshProUGUI>();

			if (textMesh == null)
			{
				Debug.LogError("Cannot fint TextMesh", this);
			}

			textMesh.text = $"v{Application.version}";
		}
	}
}
