// Stand-in for Unity's UnityEngine.ParticleSystem: keeps play/emit state over time (duration, looping, particle lifetime); no particles are drawn.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public enum ParticleSystemCullingMode { Automatic, PauseAndCatchup, Pause, AlwaysSimulate }

    public class ParticleSystem : Component
    {
        private bool _loop = true;
        private float _duration = 5f;
        private float _startLifetime = 5f;
        private ParticleSystemCullingMode _cullingMode;
        private bool _externalForcesEnabled;
        private float _externalForcesMultiplier = 1f;
        private LayerMask _influenceMask = ~0;
        private bool _started;
        private float _playTime;
        private float _stopTime = float.PositiveInfinity;

        public MainModule main => new MainModule(this);
        public ExternalForcesModule externalForces => new ExternalForcesModule(this);

        // Emitting from Play until Stop, or until the duration ends when not looping.
        public bool isEmitting => _started && Time.time < Mathf.Min(_stopTime, _loop ? float.PositiveInfinity : _playTime + _duration);

        // Playing while emitting and while the last particles live.
        public bool isPlaying => _started && Time.time < Mathf.Min(_stopTime, _loop ? float.PositiveInfinity : _playTime + _duration) + _startLifetime;

        public bool IsAlive() => isPlaying;

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (system.isEmitting) continue;
                system._started = true;
                system._playTime = Time.time;
                system._stopTime = float.PositiveInfinity;
            }
        }

        public void Stop() => Stop(true);

        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) system._started = false;
                else if (system.isEmitting) system._stopTime = Time.time;
            }
        }

        private ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system) => _system = system;

            public bool loop { get => _system._loop; set => _system._loop = value; }
            public float duration { get => _system._duration; set => _system._duration = value; }
            public ParticleSystemCullingMode cullingMode { get => _system._cullingMode; set => _system._cullingMode = value; }
        }

        public struct ExternalForcesModule
        {
            private readonly ParticleSystem _system;

            internal ExternalForcesModule(ParticleSystem system) => _system = system;

            public bool enabled { get => _system._externalForcesEnabled; set => _system._externalForcesEnabled = value; }
            public float multiplier { get => _system._externalForcesMultiplier; set => _system._externalForcesMultiplier = value; }
            public LayerMask influenceMask { get => _system._influenceMask; set => _system._influenceMask = value; }
        }
    }
}
