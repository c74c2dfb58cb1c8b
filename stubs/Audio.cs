// A plain stand-in for the Unity engine that lets the game's scripts run here: sound. Nothing is
// heard; the clocks are kept, and each sound that starts prints one line such as
// "[audio] GameManager: play Stage1Song".
using System;

namespace UnityEngine
{
    /// <summary>A placeholder sound: a name and a length in seconds.</summary>
    public class AudioClip : Object
    {
        public float length { get; }
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AudioSource : Behaviour
    {
        private AudioClip currentClip;
        [NonSerialized] private bool playing;
        [NonSerialized] private double startedAt;

        public float volume = 1f;
        public bool loop;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        /// <summary>Changing the clip stops the source, as in the engine.</summary>
        public AudioClip clip
        {
            get => currentClip;
            set { if (currentClip != value) playing = false; currentClip = value; }
        }

        /// <summary>True from the start until the clip's length has passed, unless it loops.</summary>
        public bool isPlaying => playing && currentClip != null && (loop || AudioSettings.dspTime < startedAt + currentClip.length);

        public void Play() => PlayScheduled(AudioSettings.dspTime);

        public void PlayScheduled(double time)
        {
            if (currentClip == null) return;
            playing = true;
            startedAt = time;
            double delay = time - AudioSettings.dspTime;
            Console.WriteLine($"[audio] {name}: play {currentClip.name}" + (delay > 0 ? $" in {delay:0.###} s" : ""));
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            if (oneShot != null) Console.WriteLine($"[audio] {name}: play {oneShot.name}");
        }

        public void Stop() => playing = false;
    }

    public static class AudioSettings
    {
        /// <summary>The sound clock: unscaled play time in seconds.</summary>
        public static double dspTime => EngineHost.realTime;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public AudioMixer(string name) { this.name = name; }

        public bool SetFloat(string name, float value)
        {
            Console.WriteLine($"[audio] {this.name}: {name} = {value:0.00} dB");
            return true;
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixerGroup(string name) { this.name = name; }
    }
}
