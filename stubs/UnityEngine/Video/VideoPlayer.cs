// Stand-in for Unity's UnityEngine.Video.VideoPlayer: Prepare completes at once and Play starts, raising their events; no video is decoded.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event ErrorEventHandler errorReceived;

        public bool isPrepared { get; private set; }
        private bool _playing;

        public void Prepare()
        {
            if (isPrepared) return;
            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            if (_playing) return;
            Prepare();
            _playing = true;
            started?.Invoke(this);
        }

        public void Stop()
        {
            _playing = false;
            isPrepared = false;
        }
    }
}
