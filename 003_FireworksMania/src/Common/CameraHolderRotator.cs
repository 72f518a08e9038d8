/*
 * Spins its object one full turn about the local Y axis over FullRotationDuration seconds, 1200 by
 * default, starting once.
 */
using DG.Tweening;
using UnityEngine;

namespace FireworksMania.Common
{
    public class CameraHolderRotator : MonoBehaviour
    {
        public float FullRotationDuration = 1200f;

        private void Start()
        {
            transform.DORotate(new Vector3(0f, 360f, 0f), FullRotationDuration, RotateMode.LocalAxisAdd);
        }
    }
}
