/*
 * Sets the input context to general text input when the main menu starts.
 */
using FireworksMania.Input;
using UnityEngine;

namespace FireworksMania.UI.MainMenu
{
    public class MainMenuUIController : MonoBehaviour
    {
        private void Start()
        {
            InputManager.Instance.SetContext(InputContext.TextInputGeneral);
        }
    }
}
