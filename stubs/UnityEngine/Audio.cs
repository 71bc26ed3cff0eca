// Stand-in for Unity's audio: there is no sound device. AudioSource keeps its settings and records each clip it
// plays (scheduled clips when the dsp clock reaches them); AudioSettings.dspTime follows game time; AudioMixer keeps
// its exposed values.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public static class AudioSettings
    {
        public static double dspTime => Engine.time;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        double playAt = -1;
        public void Play() { playAt = -1; Played(clip); }
        public void PlayScheduled(double time) { playAt = time; if (time <= Engine.time) Play(); }
        public void PlayOneShot(AudioClip c) => Played(c);
        public void Stop() { playAt = -1; }
        void Update() { if (playAt >= 0 && Engine.time >= playAt) Play(); }
        void Played(AudioClip c)
        {
            if (c != null && volume > 0) Engine.Record("sound: " + c.name + (volume < 1 ? " (vol " + volume.ToString("0.##") + ")" : ""));
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
    public class AudioMixer : Object
    {
        public readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
    }
}
