/*
 * Spins this object steadily about a local axis, at a speed picked at random once per instance.
 */
using UnityEngine;

namespace FireworksMania.Props
{
    public class MillRotationBehavior : MonoBehaviour
    {
        private float _rotationSpeed = 5f;
        [SerializeField] private Vector3 _rotateAxis = new(0f, 0f, -1f);
        private void Awake()
        {
            // A base of 5 gives a value between 2.5 and 7.5; Rotate takes degrees, so this is
            // degrees per second.
            _rotationSpeed = Random.Range(_rotationSpeed * 0.5f, _rotationSpeed * 1.5f);
        }

        private void Update()
        {
            transform.Rotate(_rotateAxis, _rotationSpeed * Time.deltaTime, Space.Self);
        }

    }
}
