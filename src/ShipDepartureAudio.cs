/*
 * Builds and drives the sound of a departing ship. The constructor creates four silent
 * AudioSources on new child GameObjects: ignition and flyaway sources on the ship, and a looping
 * source on each engine. It loads a clip from Resources for any clip argument that is null. A
 * caller drives playback through Ignite, SetPower, FlyAway, SetFlyawayProgress and FadeOut, all
 * scaled by the constructor's volume, and Dispose stops and destroys every created object.
 */
using UnityEngine;
using UnityEngine.Audio;
using System;
using System.Collections.Generic;

public sealed class ShipDepartureAudio : IDisposable
{
    private readonly AudioSource startup, leftEngine, rightEngine, flyaway;
    private readonly float volume;
    private readonly List<AudioSource> sources = new List<AudioSource>();

    public ShipDepartureAudio(Transform ship, Transform engine1, Transform engine2,
        AudioClip startClip, AudioClip loopClip, AudioClip flyawayClip,
        AudioMixerGroup mixer, float volume)
    {
        this.volume = volume;
        if (startClip == null) startClip = Resources.Load<AudioClip>("Audio/ShipDeparture/Engine_Start");
        if (loopClip == null) loopClip = Resources.Load<AudioClip>("Audio/ShipDeparture/Engine_Loop");
        if (flyawayClip == null) flyawayClip = Resources.Load<AudioClip>("Audio/ShipDeparture/Ship_Flyaway");
        startup = CreateSource("Ship engine ignition", ship, startClip, mixer, false, .4f);
        leftEngine = CreateSource("Ship engine loop", engine1, loopClip, mixer, true, .9f);
        rightEngine = CreateSource("Ship engine loop", engine2, loopClip, mixer, true, .9f);
        flyaway = CreateSource("Ship flyaway", ship, flyawayClip, mixer, false, .15f);
    }

    private AudioSource CreateSource(string name, Transform parent, AudioClip clip, AudioMixerGroup mixer,
        bool loop, float spatialBlend)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.playOnAwake = false;
        source.loop = loop;
        // Keeps these sources audible while AudioListener.pause is set.
        source.ignoreListenerPause = true;
        source.spatialBlend = spatialBlend;
        source.dopplerLevel = 0f;
        source.rolloffMode = AudioRolloffMode.Linear;
        source.minDistance = 18f;
        source.maxDistance = 650f;
        source.outputAudioMixerGroup = mixer;
        source.volume = 0f;
        sources.Add(source);
        if (clip == null) Debug.LogWarning($"Missing cut-scene audio clip for {name}.");
        return source;
    }

    public void Ignite()
    {
        startup.volume = volume * .85f;
        if (startup.clip != null) startup.Play();
        if (leftEngine.clip != null) leftEngine.Play();
        if (rightEngine.clip != null)
        {
            // Starts the second copy of the same loop slightly later so the engines are out of
            // phase: a 1.5 s clip starts at 0.15 s, a 4 s clip at 0.23 s.
            rightEngine.time = Mathf.Min(.23f, rightEngine.clip.length * .1f);
            rightEngine.Play();
        }
        SetPower(.15f);
    }

    public void SetPower(float power)
    {
        // Example: power 0.15, as set by Ignite, gives engine volume 0.1175 × volume and pitch
        // 0.755; power 1 gives 0.5 × volume and pitch 1.18.
        leftEngine.volume = rightEngine.volume = volume * Mathf.Lerp(.05f, .5f, power);
        leftEngine.pitch  = Mathf.Lerp(.68f, 1.18f, power);
        rightEngine.pitch = leftEngine.pitch * 1.015f;
    }

    public void FlyAway()
    {
        flyaway.volume = volume;
        if (flyaway.clip != null) flyaway.Play();
    }

    public void SetFlyawayProgress(float progress)
    {
        // SmoothStep eases the engine fade. At progress 0.5 the engines sit at 0.25 × volume with
        // pitch 0.95, and the flyaway at 0.64 × volume.
        float fade = 1f - Mathf.SmoothStep(0f, 1f, progress);
        leftEngine.volume = rightEngine.volume = volume * .5f * fade;
        leftEngine.pitch  = Mathf.Lerp(1.18f, .72f, progress);
        rightEngine.pitch = leftEngine.pitch * 1.015f;
        flyaway.volume    = volume * Mathf.Lerp(1f, .28f, progress);
    }

    public void FadeOut(float progress)
    {
        leftEngine.volume = rightEngine.volume = 0f;
        // Starts from 0.28 × volume, the flyaway level that SetFlyawayProgress leaves at progress
        // 1, and reaches silence at progress 1.
        flyaway.volume = volume * .28f * (1f - progress);
    }

    public void Dispose()
    {
        foreach (AudioSource source in sources)
        {
            if (source == null) continue;
            source.Stop();
            UnityEngine.Object.Destroy(source.gameObject);
        }
        sources.Clear();
    }
}
