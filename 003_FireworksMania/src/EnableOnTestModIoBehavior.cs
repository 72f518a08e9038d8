/*
 * Keeps this object active only while ConsoleCommands.ModIoEnvironment is Beta, checked once at
 * Start; later changes to it have no effect.
 */
using FireworksMania.Assets.FireworksMania.Scripts.Common;
using FireworksMania.Common;
using UnityEngine;

namespace FireworksMania
{
    public class EnableOnTestModIoBehavior : MonoBehaviour
    {
        private void Start()
        {
            gameObject.SetActive(ConsoleCommands.ModIoEnvironment == ConsoleCommands.ModIoEnvironmentEnum.Beta);
        }
    }
}
