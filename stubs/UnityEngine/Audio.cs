// Stand-in for the Unity engine: audio. There is no speaker here, so every Play, PlayOneShot and
// scheduled start writes one log line naming the object, the clip and the volume.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };

        internal static AudioClip FromWav(string name, byte[] wav)
        {
            int channels = BitConverter.ToInt16(wav, 22), rate = BitConverter.ToInt32(wav, 24), bits = BitConverter.ToInt16(wav, 34);
            int offset = 12;
            while (offset + 8 <= wav.Length && System.Text.Encoding.ASCII.GetString(wav, offset, 4) != "data")
                offset += 8 + BitConverter.ToInt32(wav, offset + 4);
            int bytes = offset + 8 <= wav.Length ? BitConverter.ToInt32(wav, offset + 4) : 0;
            return Create(name, bytes / (channels * bits / 8), channels, rate, false);
        }
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioSource : Behaviour
    {
        bool playing, paused;
        double scheduled = -1;
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, time, spatialBlend, dopplerLevel = 1f, minDistance = 1f, maxDistance = 500f;
        public bool loop, playOnAwake = true, ignoreListenerPause;
        public int priority = 128;
        public AudioRolloffMode rolloffMode;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        public bool isPlaying => playing && !paused;

        public void Play()
        {
            playing = true;
            paused = false;
            scheduled = -1;
            Log(clip, volume);
        }

        public void PlayScheduled(double time) => scheduled = time;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => Log(clip, volume * volumeScale);

        public void Stop()
        {
            playing = paused = false;
            scheduled = -1;
            time = 0f;
        }

        public void Pause() => paused = playing;
        public void UnPause() => paused = false;

        void Log(AudioClip played, float level) =>
            Debug.Log($"[audio] {name} plays {(played != null ? played.name : "nothing")} at volume {level:0.00}");

        internal override void OnEngineEnable()
        {
            if (playOnAwake && clip != null) Play();
        }

        internal override void OnEngineDisable() => Stop();

        // A scheduled clip starts when dspTime reaches its time. Playback runs in real time; a clip
        // that is not looped ends after its length.
        internal static void Advance(float dt)
        {
            foreach (AudioSource source in Object.FindObjectsOfType<AudioSource>().Where(s => s.scheduled >= 0 && AudioSettings.dspTime >= s.scheduled))
                source.Play();
            foreach (AudioSource source in Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.clip != null))
            {
                source.time += dt * Mathf.Abs(source.pitch);
                if (source.time < source.clip.length) continue;
                if (source.loop) source.time %= Mathf.Max(source.clip.length, 0.001f);
                else source.Stop();
            }
        }
    }

    public sealed class AudioListener : Behaviour { }

    public sealed class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f, lowpassResonanceQ = 1f;
    }

    public static class AudioSettings
    {
        /// <summary>
        /// This uses unscaled game time, unlike Unity, where dspTime is the audio system's own
        /// clock.
        /// </summary>
        public static double dspTime => Time.unscaledTime;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        /// <summary>
        /// Any name is stored and true is returned, unlike Unity, which returns false for a
        /// parameter the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object { }
}
