/*
 * Puts out the attached fire a fixed time after Start, 30 seconds unless changed in the Inspector,
 * by calling ExtinguishFire(true) through Invoke.
 */
using FireworksMania.Props;
using UnityEngine;

namespace FireworksMania
{
	[RequireComponent(typeof(FireBehavior))]
	public class FireTimeoutBehavior : MonoBehaviour
	{
		[SerializeField]
		private float _timeOutInSeconds = 30f;
		private FireBehavior _fireBehavior;

		private void Start()
		{
			_fireBehavior = GetComponent<FireBehavior>();
			Invoke(nameof(ExtinguishFire), _timeOutInSeconds);
		}

		private void ExtinguishFire()
		{
			_fireBehavior.ExtinguishFire(true);
		}
	}
}
