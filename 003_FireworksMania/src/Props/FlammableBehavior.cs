/*
 * Turns accumulated fire force into a changing number of spawned fires. ApplyFireForce adds to a
 * clamped heat amount and enables the component. Each frame Update cools that amount and compares
 * the target count from CalculateTargetNumberOfFires with the live list, spawning fires at random
 * positions or putting out the most recently spawned ones. When the amount reaches zero, the
 * component disables itself until force arrives again. Fire positions come from the inspector or,
 * if none are set, are generated inside the mesh bounds in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using FireworksMania.Core.Behaviors;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Utilities;
using UnityEngine;

namespace FireworksMania.Props
{
    public class FlammableBehavior : MonoBehaviour, IFlammable
    {
        [Header("Flammable Settings")]
        [SerializeField]
        [Tooltip("If more than this threshold of force is applied, this will burst into fire. If below fire will be put out.")]
        private float _flammableThreshold = 1000f;

        [SerializeField]
        [Tooltip("This is the amount, per second, the flammable object till cool down.")]
        private float _flammableCooldownPerSecond = 25;

        /// <summary>
        /// Cap on the heat amount, set in Awake to 2.5 times the threshold; with the default 1000
        /// this is 2500.
        /// </summary>
        private float _maxFlammableAmount;
        private float _currentFlammableAmount;
        /// <summary>
        /// Fires in spawn order; stopping takes them from the end, newest first.
        /// </summary>
        private List<FireBehavior> _currentActiveFires = new();

        [SerializeField]
        private Transform[] _potentialFirePositions;

        [SerializeField]
        private FireBehavior _firePrefab;

        [SerializeField]
        private FireBehavior _largeFirePrefab;

        private void Awake()
        {
            if (_firePrefab == null)
            {
                Debug.LogError("Missing Fire prefab", this);
            }

            if (_potentialFirePositions == null || _potentialFirePositions.Length == 0)
            {
                _potentialFirePositions = GenerateRandomFirePositions();
            }

            _maxFlammableAmount = _flammableThreshold * 2.5f;
        }

        private Transform[] GenerateRandomFirePositions()
        {
            var meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer == null)
            {
                return new[] { transform };
            }

            // One position per 10 units of the bounds diagonal, clamped to 1 to 5 and then
            // truncated: a diagonal of 34 gives 3.4 and so 3 positions.
            int numberOfFirePositions = (int)Mathf.Clamp(meshRenderer.bounds.size.magnitude / 10, 1, 5);
            var result = new Transform[numberOfFirePositions];
            for (int i = 0; i < numberOfFirePositions; i++)
            {
                // The point lies inside the renderer's axis-aligned world bounds, not necessarily
                // on or inside the mesh itself.
                Vector3 randomPoint = GetRandomPointInsideCollider(meshRenderer);
                var firePosition = new GameObject("FirePosition");
                firePosition.transform.position = randomPoint;
                // Parented after positioning, so the world position is kept and the markers move
                // with the object afterwards.
                firePosition.transform.SetParent(transform);
                result[i] = firePosition.transform;
            }

            return result;
        }

        private Vector3 GetRandomPointInsideCollider(MeshRenderer meshRenderer)
        {
            // Half the size is the bounds' extents, so each axis is sampled uniformly from center
            // minus to center plus its extent.
            Vector3 extents = meshRenderer.bounds.size / 2f;
            return meshRenderer.bounds.center + new Vector3(
                Random.Range(-extents.x, extents.x),
                Random.Range(-extents.y, extents.y),
                Random.Range(-extents.z, extents.z)
            );
        }

        public void ApplyFireForce(float fireForce)
        {
            // A negative force cools the object. The sum is clamped to the range 0 to max, and
            // enabling restarts Update if it had turned itself off.
            _currentFlammableAmount = Mathf.Clamp(_currentFlammableAmount + fireForce, 0, _maxFlammableAmount);
            enabled = true;
        }

        private void Update()
        {
            UpdateCurrentFlammableAmount();
            UpdateNumberOfActiveFires();
        }

        private void UpdateNumberOfActiveFires()
        {
            var targetNumberOfFires = CalculateTargetNumberOfFires();
            if (targetNumberOfFires > _currentActiveFires.Count)
            {
                var numberOfFiresToStart = targetNumberOfFires - _currentActiveFires.Count;
                StartActiveFires(numberOfFiresToStart);
            }
            else if (targetNumberOfFires < _currentActiveFires.Count)
            {
                var numberOfFiresToStop = _currentActiveFires.Count - targetNumberOfFires;
                StartCoroutine(StopActiveFires(numberOfFiresToStop));
            }
        }

        private IEnumerator StopActiveFires(int numberOfFiresToStop)
        {
            // Taken off the list at once, so the next frames do not stop them again.
            var firesToStop = _currentActiveFires.GetRange(_currentActiveFires.Count - numberOfFiresToStop, numberOfFiresToStop);
            _currentActiveFires.RemoveRange(_currentActiveFires.Count - numberOfFiresToStop, numberOfFiresToStop);

            foreach (var fire in firesToStop)
            {
                if (fire != null)
                {
                    // Each extinguish waits until its particles die before the next one starts, so
                    // the removed fires go out one after another.
                    yield return fire.ExtinguishFire(true);
                }
            }
        }

        private void StartActiveFires(int numberOfFiresToStart)
        {
            for (var i = 0; i < numberOfFiresToStart; i++)
            {
                // Spawned as a child of a randomly picked position, so several fires can share one
                // spot.
                var fire = Instantiate(GetFirePrefabToSpawn(), GetFirePositionTransform());
                fire.IgniteFire();
                _currentActiveFires.Add(fire);
            }
        }

        private Transform GetFirePositionTransform()
        {
            return _potentialFirePositions[Random.Range(0, _potentialFirePositions.Length)];
        }

        private FireBehavior GetFirePrefabToSpawn()
        {
            // The large prefab is used once the active count reaches half the position count,
            // using integer division: with 5 positions, from the third fire on.
            if (_largeFirePrefab != null && _currentActiveFires.Count >= _potentialFirePositions.Length / 2)
            {
                return _largeFirePrefab;
            }

            return _firePrefab;
        }

        /// <summary>
        /// With threshold 1000, max 2500 and 5 positions: below 1000 gives 0; 1600 rounds 1.6 to 2;
        /// 2000 (max minus half the threshold) or more gives all 5.
        /// </summary>
        private int CalculateTargetNumberOfFires()
        {
            if (_currentFlammableAmount <= 0)
            {
                return 0;
            }

            if (_currentFlammableAmount < _flammableThreshold)
            {
                return 0;
            }

            var maxFireThreshold = _maxFlammableAmount - (_flammableThreshold * 0.5f);
            if (_currentFlammableAmount >= maxFireThreshold)
            {
                return _potentialFirePositions.Length;
            }

            return Mathf.RoundToInt(_currentFlammableAmount / _flammableThreshold);
        }

        private void UpdateCurrentFlammableAmount()
        {
            if (_currentFlammableAmount > 0)
            {
                // Cools at the set rate per second and never goes below zero; at the default 25
                // per second, a full 2500 takes 100 seconds to reach zero.
                _currentFlammableAmount = Mathf.Clamp(
                    _currentFlammableAmount - _flammableCooldownPerSecond * Time.deltaTime,
                    0,
                    100000f);
            }
            else
            {
                // Disabling stops Update, so fires are only recounted again after ApplyFireForce
                // re-enables the component.
                enabled = false;
            }
        }
    }
}
