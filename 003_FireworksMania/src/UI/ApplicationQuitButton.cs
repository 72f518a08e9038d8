/*
 * Quits the running application when Quit is called, such as from a button.
 */
using UnityEngine;

namespace FireworksMania.UI
{
    public class ApplicationQuitButton : MonoBehaviour
    {
        public void Quit()
        {
            Application.Quit();
        }
    }
}
