/*
 * Chooses, spawns and rigs the visible character model for a networked player. The owner writes
 * the chosen character id into an owner-writable network variable. Every instance subscribes to
 * changes of that value and runs SetupCharacter. SetupCharacter replaces the model under the body
 * root, rebinds the player animator to the character's avatar, and wires up the camera point, a
 * neck rotation constraint, the jaw and the animator LOD. The owner gets ids from saved settings,
 * a messenger event or a console command. LateUpdate then keeps the camera root on the character's
 * camera point and, for remote players, opens the jaw with voice loudness.
 */
using System.Collections.Generic;
using System.Linq;
using FireworksMania.Core.Common;
using FireworksMania.Core.Definitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using FireworksMania.Modding;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Animations;

namespace FireworksMania.Common
{
    public class PlayerCustomizationController : NetworkBehaviour
    {
        /// <summary>
        /// Parent under which each character prefab instance is created; the previous model under
        /// it is destroyed on every character change.
        /// </summary>
        [SerializeField] private GameObject _bodyRootNode;
        [SerializeField] private CharacterDefinition _defaultCharacterDefinition;
        [SerializeField] private PlayerAnimationController _playerAnimationController;
        [SerializeField] private PlayerCharacterController _playerCharacterController;
        [SerializeField] private DevDunk.AnimatorLOD.AnimatorLODObject _animatorLodObject;
        [SerializeField] private PlayerVoiceChatController _playerVoiceChatController;
        [SerializeField] private LayerMask _playerLayerMask;

        /// <summary>
        /// The live character instance; SetupCharacter destroys it before instantiating the next
        /// one, so this path keeps at most one model under the body root.
        /// </summary>
        private GameObject _currenCharacterGameObject;
        /// <summary>
        /// Owner-writable character id replicated by Netcode to the other peers; changes to it
        /// drive SetupCharacter on each instance that subscribed in OnNetworkSpawn.
        /// </summary>
        private NetworkVariable<FixedString64Bytes> _playerCharacterDefinitionId =
            new(writePerm: NetworkVariableWritePermission.Owner);
        /// <summary>
        /// Must be assigned before any id lookup, because SetupCharacter and
        /// SetCharacterDefinitionId both call ContainsKey on it.
        /// </summary>
        private IReadOnlyDictionary<string, CharacterDefinition> _characterDefinitionsDictionary;
        
        /// <summary>
        /// Point the camera root is moved to each LateUpdate: a CharacterCameraPosition child, else
        /// the avatar's head bone, else null, which leaves the camera root untouched.
        /// </summary>
        private Transform _currentCharacterCameraPositionTransform;
        private Transform _currentJawTransform;
        
        /// <summary>
        /// Jaw rest and open rotations; the open one is the rest rotation with 15 degrees added
        /// around local z, and LateUpdate blends between the two.
        /// </summary>
        private Quaternion _currentJawDefaultLocalRotation = Quaternion.identity;
        private Quaternion _currentJawOpenLocalRotation = Quaternion.identity;

        /// <summary>
        /// Only validates the serialized references through CheckNotNull; nothing is assigned here.
        /// </summary>
        private void Start()
        {
            _bodyRootNode.CheckNotNull(this);
            _defaultCharacterDefinition.CheckNotNull(this);
            _playerAnimationController.CheckNotNull(this);
            _playerCharacterController.CheckNotNull(this);
            _animatorLodObject.CheckNotNull(this);
            _playerVoiceChatController.CheckNotNull(this);
            _playerLayerMask.CheckNotNull(this);
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            // Filled before the change handler is added and before any id is set, since both paths
            // read this dictionary.
            _characterDefinitionsDictionary = ModManager.Instance.CharacterDefinitions;

            // Added on every peer, including the owner, so the owner's own write in
            // SetCharacterDefinitionId also rebuilds its model through this handler when the value
            // changes.
            _playerCharacterDefinitionId.OnValueChanged +=
                (_, newValue) => SetupCharacter(newValue.ToString());

            if (IsLocalPlayer)
            {
                // The local player starts from its saved choice; an empty or unknown saved id is
                // replaced by the default inside SetCharacterDefinitionId.
                SetCharacterDefinitionId(SettingsManager.Instance.LastUsedCharacterDefinitionId);

                Messenger.AddListener<MessengerEventSetCharacterForLocalPlayer>(OnSetCharacterMessengerEvent);
            }
            else
            {
                // Remote instances build from the id already replicated; if that id is still
                // empty, SetupCharacter falls back to the default.
                SetupCharacter(_playerCharacterDefinitionId.Value.ToString());
            }
        }

        /// <summary>
        /// Builds an id-keyed lookup, skipping null entries and keeping the first definition for a
        /// repeated id, with an error logged for each skip; for example [A, null, B] where B has
        /// A's id gives {A.Id: A} and two errors.
        /// </summary>
        private IDictionary<string, CharacterDefinition> GenerateCharacterDefinitionsDictionary(
            List<CharacterDefinition> characterDefinitions)
        {
            var charactersDictionary = new Dictionary<string, CharacterDefinition>();

            foreach (var characterDefinition in characterDefinitions)
            {
                if (characterDefinition.OrNull() == null)
                {
                    Debug.LogError("CharacterDefinition is null");
                    continue;
                }

                if (!charactersDictionary.TryAdd(characterDefinition.Id, characterDefinition))
                {
                    Debug.LogError($"Unable to use CharacterDefinition '{characterDefinition.Id}' as" +
                        $" there is another CharacterDefinition loaded already with same id");
                }
            }

            return charactersDictionary;
        }

        public override void OnDestroy()
        {
            // Runs on every instance, not only on the local player that added the listener.
            Messenger.RemoveListener<MessengerEventSetCharacterForLocalPlayer>(OnSetCharacterMessengerEvent);

            base.OnDestroy();
        }

        /// <summary>
        /// Runs after Update and animation, so the camera root follows the camera point as posed in
        /// this frame.
        /// </summary>
        private void LateUpdate()
        {
            if (_currentCharacterCameraPositionTransform != null)
            {
                _playerCharacterController.PlayerCameraRoot.position = _currentCharacterCameraPositionTransform.position;
            }

            // Only remote players animate the jaw. Loudness times 5 is the Lerp factor, which
            // Quaternion.Lerp clamps to 0..1. For example, loudness 0.1 opens the jaw halfway, and
            // 0.2 or more opens it the full 15 degrees.
            if (!IsLocalPlayer && _currentJawTransform.OrNull() != null)
            {
                _currentJawTransform.localRotation = Quaternion.Lerp(
                    _currentJawDefaultLocalRotation,
                    _currentJawOpenLocalRotation, _playerVoiceChatController.CurrentLoudness * 5f);
            }
        }

        private void OnSetCharacterMessengerEvent(MessengerEventSetCharacterForLocalPlayer arg)
        {
            SetCharacterDefinitionId(arg.CharacterDefinitionId);
        }

        /// <summary>
        /// Resolves the id in order: empty becomes the default, unknown logs a warning and becomes
        /// the default, then the lookup runs. The error branch is reached only when the default id
        /// itself is missing from the dictionary.
        /// </summary>
        private void SetupCharacter(string characterDefinitionId)
        {
            if (string.IsNullOrEmpty(characterDefinitionId))
            {
                characterDefinitionId = _defaultCharacterDefinition.Id;
            }

            if (!_characterDefinitionsDictionary.ContainsKey(characterDefinitionId))
            {
                Debug.LogWarning($"Could not find character '{characterDefinitionId}', falling back to default.");
                characterDefinitionId = _defaultCharacterDefinition.Id;
            }

            if (_characterDefinitionsDictionary.TryGetValue(characterDefinitionId, out var characterDefinition))
            {
                // DestroyImmediate removes the old model within this call, before the new one is
                // created, rather than at the end of the frame as Destroy would.
                if (_currenCharacterGameObject != null)
                {
                    DestroyImmediate(_currenCharacterGameObject);
                }
                
                _currenCharacterGameObject = Instantiate(characterDefinition.CharacterPrefab, _bodyRootNode.transform);
                // The prefab's own Animator is removed so that the player's animator drives the
                // model; this Destroy takes effect at the end of the frame.
                Destroy(_currenCharacterGameObject.GetComponent<Animator>());

                // Swapping the avatar and calling Rebind makes the player animator map its
                // humanoid bones onto the new model.
                _playerAnimationController.Animator.avatar = characterDefinition.CharacterAvatar;
                _playerAnimationController.Animator.Rebind();
                
                // Runs before the LOD and layer setup, and sets the camera point, the neck
                // constraint and the jaw rotations for the new instance.
                SetupNeckConstraint(_currenCharacterGameObject, characterDefinition);
                
                SetupAnimatorLodObject(_currenCharacterGameObject);
                
                SetupPlayer(_currenCharacterGameObject);
            }
            else
            {
                Debug.LogError($"CharacterDefinition Id '{characterDefinitionId}' not found", this);
            }
        }

        private void SetupPlayer(GameObject currenCharacterGameObject)
        {
            // Puts every object of the new model on the layer named "Player".
            currenCharacterGameObject.SetLayersRecursively(LayerMask.NameToLayer("Player"));
        }

        private void SetupAnimatorLodObject(GameObject currenCharacterGameObject)
        {
            // The LOD object takes the new model's skinned renderers, but tracks the player's
            // shared animator and that animator's transform.
            _animatorLodObject.SkinnedMeshRenderers = currenCharacterGameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
            _animatorLodObject.TrackedAnimatorComponent = _playerAnimationController.Animator;
            _animatorLodObject.TrackedTransform = _playerAnimationController.transform;
        }

        /// <summary>
        /// Reads the avatar's humanoid description to find the head, neck and jaw bones by their
        /// boneName, using a depth-first name search in the new instance. A missing head or neck
        /// logs a warning; a missing jaw is silent.
        /// </summary>
        private void SetupNeckConstraint(GameObject currentCharacterGameObject, CharacterDefinition characterDefinition)
        {
            _currentCharacterCameraPositionTransform = currentCharacterGameObject
                .GetComponentInChildren<CharacterCameraPosition>()
                ?.transform;

            // If character doesnt have CharacterCameraPosition, fall back to Head position
            if (_currentCharacterCameraPositionTransform == null)
            {
                // HumanBone is a struct, so FirstOrDefault returns a default value with a null
                // humanName when there is no "Head" entry; the IsNullOrEmpty check detects that
                // case.
                var humanHead = characterDefinition.CharacterAvatar.humanDescription.human
                    .FirstOrDefault(x => x.humanName == "Head");
                if (!string.IsNullOrEmpty(humanHead.humanName))
                {
                    var headTransform = RecursiveFindChild(currentCharacterGameObject.transform, humanHead.boneName);
                    if (headTransform != null)
                    {
                        _currentCharacterCameraPositionTransform = headTransform.transform;

                        Debug.LogWarning($"No CharacterCameraPosition found on '{characterDefinition.Id}', falling back to Head postion");
                    }
                }
            }
            
            // The same struct-default check applies to "Neck" and, below, to "Jaw".
            var humanNeck = characterDefinition.CharacterAvatar.humanDescription.human
                .FirstOrDefault(x => x.humanName == "Neck");

            if (!string.IsNullOrEmpty(humanNeck.humanName))
            {
                var neckTransform = RecursiveFindChild(currentCharacterGameObject.transform, humanNeck.boneName);

                if (neckTransform != null)
                {
                    // Initialize Camera rotation to match body rotation
                    _playerCharacterController.PlayerCameraRoot.rotation = transform.rotation;

                    // A new constraint goes on the new instance's neck bone; any earlier
                    // constraint went away with the destroyed model.
                    var rotationConstraint = neckTransform.gameObject.AddComponent<RotationConstraint>();

                    rotationConstraint.AddSource(
                        new ConstraintSource
                        {
                            sourceTransform = _playerCharacterController.PlayerCameraRoot,
                            weight = 1
                        });

                    rotationConstraint.weight = 1;

                    // The offset is the per-axis difference between the neck's and the camera
                    // root's world Euler angles, wrapped into -180..180, so the constrained neck
                    // starts near its current rotation. Example: neck y 350 and camera y 10 give
                    // 340, and Repeat(520, 360) - 180 gives -20.
                    var rotationOffset = _playerCharacterController.PlayerCameraRoot.rotation.eulerAngles;
                    // Mathf.Repeat wraps the rotation values within the range of -180 to 180 degrees
                    var constraintRotationEulerAngles = (neckTransform.rotation.eulerAngles - rotationOffset);
                    constraintRotationEulerAngles.x = Mathf.Repeat(constraintRotationEulerAngles.x + 180f, 360f) - 180f;
                    constraintRotationEulerAngles.y = Mathf.Repeat(constraintRotationEulerAngles.y + 180f, 360f) - 180f;
                    constraintRotationEulerAngles.z = Mathf.Repeat(constraintRotationEulerAngles.z + 180f, 360f) - 180f;
                    
                    rotationConstraint.rotationOffset = constraintRotationEulerAngles;
                    
                    rotationConstraint.constraintActive = true;
                    // Locking keeps the offset and rest rotation fixed while the constraint is
                    // active.
                    rotationConstraint.locked = true;
                }
                else
                {
                    Debug.LogWarning($"Unable to find '{humanNeck.humanName}' GameObject" +
                        $" in character '{currentCharacterGameObject.name}'");
                }
            }
            else
            {
                Debug.LogWarning($"No 'Neck' bone was found in the character '{characterDefinition.Id}'");
            }
            
            // Jaw
            var humanJaw = characterDefinition.CharacterAvatar.humanDescription.human
                .FirstOrDefault(x => x.humanName == "Jaw");
            if (!string.IsNullOrEmpty(humanJaw.humanName))
            {
                var jawTransform = RecursiveFindChild(currentCharacterGameObject.transform, humanJaw.boneName);
                
                if (jawTransform != null)
                {
                    _currentJawTransform = jawTransform;
                    
                    // The rest rotation is captured right after instantiation, before any
                    // voice-driven blending changes it.
                    _currentJawDefaultLocalRotation = jawTransform.localRotation;
                    _currentJawOpenLocalRotation = Quaternion.Euler(
                        _currentJawDefaultLocalRotation.eulerAngles.x, 
                        _currentJawDefaultLocalRotation.eulerAngles.y, 
                        _currentJawDefaultLocalRotation.eulerAngles.z + 15f);
                }
            }
        }

        /// <summary>
        /// Searches depth-first and checks each child's name before descending into it, so a match
        /// in an earlier sibling's subtree wins over later siblings. The parent itself is never
        /// compared, and null is returned when nothing matches.
        /// </summary>
        private Transform RecursiveFindChild(Transform parent, string childName)
        {
            foreach (Transform child in parent)
            {
                if (child.name == childName)
                {
                    return child;
                }

                var found = RecursiveFindChild(child, childName);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Also callable as a console command. Only the owner may write the variable, so on other
        /// instances the call does nothing. An empty or unknown id is replaced by the default
        /// before it is replicated and saved.
        /// </summary>
        [QFSW.QC.Command]
        private void SetCharacterDefinitionId([CharacterSuggestor] string characterDefinitionId)
        {
            if (IsOwner)
            {
                if (string.IsNullOrEmpty(characterDefinitionId) ||
                    !_characterDefinitionsDictionary.ContainsKey(characterDefinitionId))
                {
                    characterDefinitionId = _defaultCharacterDefinition.Id;
                }
                
                _playerCharacterDefinitionId.Value = new FixedString64Bytes(characterDefinitionId);

                // The saved id is always one the dictionary contained (or the default), so the
                // next spawn restores a valid choice.
                SettingsManager.Instance.LastUsedCharacterDefinitionId = characterDefinitionId;
            }
        }

        /// <summary>
        /// Null when the model has neither a CharacterCameraPosition nor a findable head bone.
        /// </summary>
        public Transform CurrentCharacterCameraPositionTransform => _currentCharacterCameraPositionTransform;
    }
}
