/*
 * Shows a ghost copy of a chosen entity held by the LaserPointer and spawns real copies through
 * FireworksManager at the ghost's position and rotation. Show builds the ghost: it instantiates
 * the prefab, enlarges it slightly, moves its whole hierarchy to a no-collision layer, replaces
 * every material, then grabs it and enables the tool. Update spawns on primary input with the
 * ghost's Rigidbody velocity, or on secondary input with zero velocity and an extra true flag,
 * each with its own sound and a punch-scale effect on the ghost. In multiplayer a client cooldown
 * throttles spawns, and Disable destroys the ghost and hides the tooltips.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using Doozy.Runtime.Signals;
using FireworksMania.Common;
using FireworksMania.Core;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using FireworksMania.ScriptableObjects;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
    public class SpawnTool : BaseTool
    {
        /// <summary>
        /// Punch vector and duration in seconds passed to DOPunchScale on each spawn.
        /// </summary>
        private Vector3 _spawnScaleEffectStrength = new Vector3(0.1f, 0.1f, 0.1f);
        private float _spawnScaleEffectDuration = 0.2f;

        [Header("General")]
        [SerializeField] private Material _spawnPlaceholderEffectMaterial;
        private Camera _camera;

        [Header("Sounds")]
        [SoundGroup]
        [SerializeField] private string _defaultSpawnSound;
        [SoundGroup]
        [SerializeField] private string _freezeSpawnSound;

        [Header("Tooltips")]
        public TooltipMetadata SpawnNormalToolTip;
        public TooltipMetadata SpawnFrozenToolTip;

        /// <summary>
        /// Layer index from LayerMask.NameToLayer; -1 when the project has no such layer.
        /// </summary>
        private int _ignoreCollisionLayer;
        private BaseEntityDefinition _itemToSpawn;
        private GameObject _itemToSpawnPlaceholder;
        private LaserPointer _laserPointer;

        /// <summary>
        /// Cooldown in seconds, applied only in multiplayer; at 60 fps it spans about 12 frames.
        /// </summary>
        private readonly float _clientMinTimeBetweenSpawn = 0.2f;
        private float _clientTimeSinceLastSpawn;

        private void Awake()
        {
            // Each check returns at the first missing dependency, so later setup is skipped: a
            // missing material leaves _laserPointer null and _ignoreCollisionLayer at 0.
            _camera = CameraManager.Instance.MainCamera;
            if (_camera == null)
            {
                Debug.LogError($"PhysicsTool missing Camera", this);
                return;
            }

            if (_spawnPlaceholderEffectMaterial == null)
            {
                Debug.LogError($"Missing _spawnPlaceholderEffectMaterial", this);
                return;
            }

            _laserPointer = GetComponent<LaserPointer>();
            if (_laserPointer == null)
            {
                Debug.LogError($"Missing '{nameof(LaserPointer)}'", this);
                return;
            }

            _ignoreCollisionLayer = LayerMask.NameToLayer("ObjectSpawnCollisionIgnore");
            if (_ignoreCollisionLayer == -1)
            {
                Debug.LogError($"ObjectSpawnCollisionIgnore layer missing", this);
            }
        }

        public void Show(BaseEntityDefinition item)
        {
            // Only the owner builds a placeholder.
            if (IsOwner == false)
            {
                return;
            }

            // Clearing first means at most one placeholder exists at a time.
            ClearItemToSpawnPlaceHolder();

            _itemToSpawn = item;
            // Placed 2 units ahead of the tool, facing the way the main camera faces.
            _itemToSpawnPlaceholder = Instantiate(_itemToSpawn.PrefabGameObject,
                    transform.position + transform.forward * 2f, _camera.transform.rotation);

            _itemToSpawnPlaceholder.name += " - SpawnPlaceholder";

            // Make the object slightly bigger so it's prioritized over physical objects when using the laser (fixes issues with mesh hit precedence)
            _itemToSpawnPlaceholder.transform.localScale *= 1.02f;

            SetupCollisionLayerOnTransformRecursively(_itemToSpawnPlaceholder.transform);
            SetupSpawnMaterialOnItemPlaceholder();

            var disableObjectPhysicsInHandLogic = true;
            _laserPointer.Grab(_itemToSpawnPlaceholder, disableObjectPhysicsInHandLogic);
            Enable();

            Signal.Send(StreamId.UI.FireworkMenu, "");

            SpawnNormalToolTip.Show();
            SpawnFrozenToolTip.Show();
        }

        /// <summary>
        /// Sets the layer on this node and then on each child; a child with its own children
        /// recurses, which sets its layer at the top of that call, so every descendant ends up on
        /// the ignore layer.
        /// </summary>
        private void SetupCollisionLayerOnTransformRecursively(Transform targetTransform)
        {
            // Add no collision layer to self
            targetTransform.gameObject.layer = _ignoreCollisionLayer;

            foreach (Transform child in targetTransform.transform)
            {
                if (child.childCount > 0)
                {
                    SetupCollisionLayerOnTransformRecursively(child);
                }
                else
                {
                    // Add no collision layer to self and child
                    child.gameObject.layer = _ignoreCollisionLayer;
                }
            }
        }

        private void SetupSpawnMaterialOnItemPlaceholder()
        {
            foreach (var meshRenderer in _itemToSpawnPlaceholder.GetComponentsInChildren<Renderer>())
            {
                // Renderer.materials returns an array copy, so every slot is replaced and the
                // array is assigned back for the change to apply.
                var materials = meshRenderer.materials;
                for (var i = 0; i < materials.Length; i++)
                {
                    materials[i] = _spawnPlaceholderEffectMaterial;
                }

                meshRenderer.materials = materials;
            }
        }

        private void Update()
        {
            if (IsOwner == false)
            {
                return;
            }

            // The timer only advances in multiplayer; in single player every triggered frame may
            // spawn.
            if (CoreSettings.IsMultiplayer)
            {
                 _clientTimeSinceLastSpawn += Time.deltaTime;

                if (_clientTimeSinceLastSpawn < _clientMinTimeBetweenSpawn)
                {
                    return;
                }
            }

            if (InputManager.Instance.PrimaryActionTriggered)
            {
                // A normal spawn inherits the placeholder Rigidbody's current linear velocity.
                FireworksManager.Instance.Spawn(_itemToSpawn, _itemToSpawnPlaceholder.transform.position, _itemToSpawnPlaceholder.transform.rotation,
                    _itemToSpawnPlaceholder.GetComponent<Rigidbody>().linearVelocity);
                // Resetting the timer restarts the 0.2 s multiplayer cooldown.
                _clientTimeSinceLastSpawn = 0;
                DoScaleEffect(_itemToSpawnPlaceholder.transform);

                Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(_defaultSpawnSound, _itemToSpawnPlaceholder.transform.position));
            }

            if (InputManager.Instance.SecondaryActionTriggered)
            {
                // This spawn passes zero velocity plus a true flag, and plays the freeze sound
                // instead of the default one.
                FireworksManager.Instance.Spawn(_itemToSpawn, _itemToSpawnPlaceholder.transform.position, _itemToSpawnPlaceholder.transform.rotation,
                    Vector3.zero, true);
                _clientTimeSinceLastSpawn = 0;
                DoScaleEffect(_itemToSpawnPlaceholder.transform);

                Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(_freezeSpawnSound, _itemToSpawnPlaceholder.transform.position));
            }
        }

        /// <summary>
        /// The parameter hides the component's own transform; callers pass the placeholder.
        /// </summary>
        private void DoScaleEffect(Transform transform)
        {
            // DOKill(true) completes any running tween first, so quick repeated spawns do not
            // stack punches and leave the scale drifting.
            transform.DOKill(true);
            transform.DOPunchScale(_spawnScaleEffectStrength, _spawnScaleEffectDuration, 10, 0.5f);
        }

        public override void Enable()
        {
            base.Enable();
        }

        public override void Disable()
        {
            // Destroys the placeholder before base disabling, so a disabled tool holds no ghost
            // object.
            ClearItemToSpawnPlaceHolder();
            SpawnNormalToolTip.Hide();
            SpawnFrozenToolTip.Hide();
            base.Disable();
        }

        private void ClearItemToSpawnPlaceHolder()
        {
            if (_itemToSpawnPlaceholder != null)
            {
                // The laser releases the placeholder before it is destroyed; both fields are then
                // reset so Show can start fresh.
                _laserPointer.Drop();
                Destroy(_itemToSpawnPlaceholder);
                _itemToSpawn = null;
                _itemToSpawnPlaceholder = null;
            }
        }
    }
}
