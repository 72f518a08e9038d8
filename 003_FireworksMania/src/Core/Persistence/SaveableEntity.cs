using System;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Definitions.EntityDefinitions;
using UnityEngine;

namespace FireworksMania.Core.Persistence
{
    /// <summary>
    /// Makes a spawned entity part of blueprints: it has an instance id of its own, knows its
    /// definition, and captures and restores its pose and whether its body is kinematic.
    /// </summary>
    public class SaveableEntity : MonoBehaviour
    {
        [SerializeField] private BaseEntityDefinition _entityDefinition;

        private string _entityInstanceId;

        public string EntityInstanceId => _entityInstanceId;
        public BaseEntityDefinition EntityDefinition => _entityDefinition;

        /// <summary>
        /// Entities without a definition cannot be spawned again, and one that has been lit is
        /// spent.
        /// </summary>
        public bool IsValidForSaving =>
            _entityDefinition != null && !string.IsNullOrEmpty(_entityDefinition.Id) &&
            !(GetComponent<IIgnitable>() is IIgnitable ignitable && ignitable.IsIgnited);

        private void Awake()
        {
            _entityInstanceId = Guid.NewGuid().ToString();
        }

        public SaveableEntityData CaptureState()
        {
            var position = transform.position;
            var rotation = transform.rotation;
            var rigidBody = GetComponent<Rigidbody>();

            return new SaveableEntityData
            {
                EntityInstanceId = _entityInstanceId,
                EntityDefinitionId = _entityDefinition.Id,
                Position = new[] { position.x, position.y, position.z },
                Rotation = new[] { rotation.x, rotation.y, rotation.z, rotation.w },
                IsKinematic = rigidBody != null && rigidBody.isKinematic
            };
        }

        public void RestoreState(SaveableEntityData data)
        {
            _entityInstanceId = data.EntityInstanceId;
            transform.SetPositionAndRotation(
                new Vector3(data.Position[0], data.Position[1], data.Position[2]),
                new Quaternion(data.Rotation[0], data.Rotation[1], data.Rotation[2], data.Rotation[3]));

            var rigidBody = GetComponent<Rigidbody>();
            if (rigidBody != null)
            {
                rigidBody.isKinematic = data.IsKinematic;
            }
        }
    }
}
