// Stand-in for Unity.Cinemachine (virtual cameras and their body/noise components): hold lens and component settings; no camera is driven.
using UnityEngine;

namespace Unity.Cinemachine
{
    public static class CinemachineCore
    {
        public enum Stage { Body, Aim, Noise, Finalize }
    }

    public struct LensSettings
    {
        public float FieldOfView;

        public static LensSettings Default => new LensSettings { FieldOfView = 40f };
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
    }

    public class CinemachineCamera : CinemachineVirtualCameraBase
    {
        public LensSettings Lens = LensSettings.Default;

        // The pipeline component of this camera's game object that runs at the given stage.
        public CinemachineComponentBase GetCinemachineComponent(CinemachineCore.Stage stage)
        {
            foreach (CinemachineComponentBase component in GetComponents<CinemachineComponentBase>())
            {
                if (component.Stage == stage) return component;
            }
            return null;
        }
    }

    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        public abstract CinemachineCore.Stage Stage { get; }
    }

    public class CinemachineThirdPersonFollow : CinemachineComponentBase
    {
        public float CameraDistance = 2f;

        public override CinemachineCore.Stage Stage => CinemachineCore.Stage.Body;
    }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public float AmplitudeGain = 1f;

        public override CinemachineCore.Stage Stage => CinemachineCore.Stage.Noise;
    }
}
