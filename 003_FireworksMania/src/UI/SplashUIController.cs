/*
 * Waits five seconds after the splash starts, then loads the Consent scene through the scene
 * loading manager.
 */
using FireworksMania.Common;
using UnityEngine;

namespace FireworksMania.UI
{
    public class SplashUIController : MonoBehaviour
    {
        private void Start()
        {
            Invoke(nameof(LoadConsentScene), 5f);
        }

        private void LoadConsentScene()
        {
            SceneLoadingManager.Instance.LoadSingleScene("Consent", false);
        }
    }
}
