/*
 * Links the in-game console to input handling. A console-toggle input opens or closes the console.
 * Opening saves the current input context and switches to text input, and closing restores the
 * saved context. It also copies the console text to the clipboard and offers a console command
 * that opens the persistent data folder.
 */
using FireworksMania.Input;
using QFSW.QC;
using UnityEngine;

namespace FireworksMania.UI
{
    public class ConsoleUIController : MonoBehaviour
    {
        /// <summary>
        /// Null until the console first opens, and it keeps the last saved context after the
        /// console closes.
        /// </summary>
        private InputContext? _inputContextPriorToConsoleShown;

        private void Start()
        {
            QuantumConsole.Instance.OnActivate += QuantumConsole_OnActivate;
            QuantumConsole.Instance.OnDeactivate += QuantumConsole_OnDeactivate;
            
            InputManager.Instance.OnConsoleToggled += () =>
            {
                if (QuantumConsole.Instance.IsActive)
                {
                    QuantumConsole.Instance.Deactivate();
                }
                else
                {
                    QuantumConsole.Instance.Activate(true);
                }
            };
        }

        private void OnDestroy()
        {
            // The console may already be destroyed when this runs, so unsubscribing is guarded.
            if (QuantumConsole.Instance != null)
            {
                QuantumConsole.Instance.OnActivate -= QuantumConsole_OnActivate;
                QuantumConsole.Instance.OnDeactivate -= QuantumConsole_OnDeactivate;
            }
        }

        public void Copy()
        {
            GUIUtility.systemCopyBuffer = QuantumConsole.Instance.GetConsoleText();
        }

        private void QuantumConsole_OnDeactivate()
        {
            // A close with no earlier open leaves the input context unchanged.
            if (_inputContextPriorToConsoleShown.HasValue)
            {
                InputManager.Instance.SetContext(_inputContextPriorToConsoleShown.Value);
            }
        }

        private void QuantumConsole_OnActivate()
        {
            // The context is captured before switching, so closing returns to whatever mode was
            // active when the console opened.
            _inputContextPriorToConsoleShown = InputManager.Instance.CurrentContext;
            InputManager.Instance.SetContext(InputContext.TextInputGeneral);
        }

        [CommandDescription("Opens the games persistent data folder. This contains player.log, blueprints folder, mods folder etc.")]
        [Command]
        public static void OpenLogFolder()
        {
            Application.OpenURL(Application.persistentDataPath);
        }
    }
}
