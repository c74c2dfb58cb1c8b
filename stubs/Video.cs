// A plain stand-in for the Unity engine that lets the game's scripts run here: video. Nothing is
// shown; the clocks are kept (Prepare is done the next frame, a clip ends when its length has
// passed, Stop releases the prepared clip, and a player whose object is inactive neither prepares
// nor plays), and each clip that starts prints one line such as "[video] VideoPlayer: play OP".
using System;

namespace UnityEngine.Video
{
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

    /// <summary>A placeholder video: a name and a length in seconds.</summary>
    public class VideoClip : Object
    {
        public double length { get; }
        public VideoClip(string name, double length) { this.name = name; this.length = length; }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        private VideoClip currentClip;
        public bool isLooping;
        public RenderTexture targetTexture;
        public VideoAudioOutputMode audioOutputMode;

        [NonSerialized] private int preparedAtFrame = -1;
        [NonSerialized] private double startedAt, pausedTime;

        public bool isPlaying { get; private set; }
        public bool isPrepared { get; private set; }

        public VideoClip clip
        {
            get => currentClip;
            set
            {
                if (currentClip == value) return;
                currentClip = value;
                isPlaying = isPrepared = false;
                preparedAtFrame = -1;
                pausedTime = 0;
            }
        }

        public double time
        {
            get => isPlaying ? EngineHost.realTime - startedAt : pausedTime;
            set { pausedTime = value; startedAt = EngineHost.realTime - value; }
        }

        public void Prepare()
        {
            if (currentClip == null || isPrepared || !gameObject.activeInHierarchy) return;
            preparedAtFrame = EngineHost.frame;
            Track();
        }

        public void Play()
        {
            if (currentClip == null || !gameObject.activeInHierarchy) return;
            isPrepared = true;
            isPlaying = true;
            startedAt = EngineHost.realTime - pausedTime;
            Console.WriteLine($"[video] {name}: play {currentClip.name}");
            Track();
        }

        public void Stop()
        {
            isPlaying = isPrepared = false;
            pausedTime = 0;
        }

        void Track()
        {
            if (!EngineHost.videoPlayers.Contains(this)) EngineHost.videoPlayers.Add(this);
        }

        internal void Tick()
        {
            if (preparedAtFrame >= 0 && EngineHost.frame > preparedAtFrame)
            {
                preparedAtFrame = -1;
                isPrepared = true;
                prepareCompleted?.Invoke(this);
            }
            if (isPlaying && currentClip != null && EngineHost.realTime - startedAt >= currentClip.length)
            {
                if (isLooping) startedAt += currentClip.length;
                else { isPlaying = false; pausedTime = 0; }
                loopPointReached?.Invoke(this);
            }
        }
    }
}
