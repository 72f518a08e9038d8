/*
 * Gives each firing system module a background color by cycling through a configured palette.
 */
using UnityEngine;

namespace FireworksMania.ScriptableObjects
{
    [CreateAssetMenu(fileName = "New Firing System Module Config", menuName = "Fireworks Mania/Firing System Module Config")]
    public class FiringSystemModuleConfig : ScriptableObject
    {
        [SerializeField]
        private Color[] _moduleBackgroundColors;

        public Color GetModuleBackgroundColor(int moduleIndex)
        {
            // An unset or empty palette returns white, which also keeps the modulo below from
            // dividing by zero.
            if (_moduleBackgroundColors == null || _moduleBackgroundColors.Length == 0)
            {
                return Color.white;
            }

            // The index wraps: with 3 colors, module 4 gets color 1.
            return _moduleBackgroundColors[moduleIndex % _moduleBackgroundColors.Length];
        }
    }
}
