using UnityEngine;

namespace FireworksMania.Core.Attributes
{
    /// <summary>
    /// Marks a string field that holds the name of a game sound.
    /// </summary>
    public class GameSoundAttribute : PropertyAttribute
    {
    }
}
