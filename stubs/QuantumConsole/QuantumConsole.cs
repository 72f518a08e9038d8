// Stand-in for Quantum Console's console component (QFSW.QC.QuantumConsole): runs command lines through the registry and logs their results; no UI is drawn.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace QFSW.QC
{
    public class QuantumConsole : MonoBehaviour
    {
        private readonly StringBuilder _consoleText = new StringBuilder();

        public static QuantumConsole Instance { get; private set; }

        public bool IsActive { get; private set; }

        public event Action OnActivate;

        public event Action OnDeactivate;

        private void Awake()
        {
            Instance = this;
        }

        public void Activate(bool shouldFocus = true)
        {
            IsActive = true;
            OnActivate?.Invoke();
        }

        public void Deactivate()
        {
            IsActive = false;
            OnDeactivate?.Invoke();
        }

        public string GetConsoleText() => _consoleText.ToString();

        /// <summary>Runs one command line. Results go to the log; a failure (unknown command, bad argument, a throwing command) is logged as an error, never thrown.</summary>
        public object InvokeCommand(string command)
        {
            _consoleText.AppendLine("> " + command);
            try
            {
                List<object> results = QuantumRegistry.InvokeCommand(command);
                results.RemoveAll(r => r == null);
                foreach (object result in results)
                {
                    _consoleText.AppendLine(result.ToString());
                    Debug.Log(result);
                }
                return results.Count == 0 ? null : results.Count == 1 ? results[0] : results;
            }
            catch (Exception ex)
            {
                Exception error = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                string message = error is ArgumentException || error is InvalidOperationException ? error.Message : error.ToString();
                _consoleText.AppendLine(message);
                Debug.LogError(message);
                return null;
            }
        }
    }
}
