using System;
using UnityEngine;

namespace FireworksMania.Core.Behaviors.Fireworks.Parts
{
    /// <summary>
    /// Something the firing system fires by module and cue.
    /// </summary>
    public interface IFiringSystemReceiver
    {
        FiringSystemReceiverData FiringSystemReceiverData { get; set; }
        event Action OnFiringSystemReceiverDataUpdated;
        Vector3 GetFiringSystemReceiverWorldPosition();
    }
}
