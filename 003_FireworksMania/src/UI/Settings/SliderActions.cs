/*
 * Steps the attached Slider up or down by one; the Slider clamps the result to its range, so an
 * increase at the maximum does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FireworksMania.UI.Settings
{
    [RequireComponent(typeof(Slider))]
    public class SliderActions : MonoBehaviour
    {
        private Slider _slider;

        // Start is called before the first frame update
        void Start()
        {
            _slider = GetComponent<Slider>();
        }

        public void IncreaseValue()
        {
            _slider.value++;
        }

        public void DecreaseValue()
        {
            _slider.value--;
        }
    }
}
