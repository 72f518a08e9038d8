/*
 * Deactivates its GameObject in Start unless the Mod.IO key reports Beta. Start runs only on an
 * active object, so this can hide the object but never show one that starts inactive.
 */
using UnityEngine;

namespace FireworksMania.Common
{
    public class EnableOnBetaModIoBehavior : MonoBehaviour
    {
        private void Start()
        {
            gameObject.SetActive(ConsoleCommands.ModIoEnvironment == ConsoleCommands.ModIoEnvironmentEnum.Beta);
        }
    }
}
