/*
 * Plays looping background music by clip name, crossfading between two AudioSources on the same
 * object. The first instance becomes the static singleton. Its second source is reused from the
 * object or added, and it copies the first source's mixer, spatial, pitch and priority settings.
 * PlayMusic looks the clip up, stops any running fade and calls BeginTransition, which picks the
 * source for the new clip. Crossfade then moves one source toward the target volume and the other
 * to silence, and Update pauses both while Time.timeScale is 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Простой проигрыватель фоновой музыки без внешних зависимостей.
/// Создайте GameObject в начальной сцене, добавьте компонент и зовите MusicManager.PlayMusic("Track Name").
/// Volume следует делать 1 на AudioSource: итоговую громкость задаёт этот параметр.
/// </summary>
[DefaultExecutionOrder(-100)]
[DisallowMultipleComponent]
[RequireComponent(typeof(AudioSource))]
public class MusicManager : MonoBehaviour
{
    [Tooltip("Музыка для воспроизведения по имени файла. Имена должны быть уникальными.")]
    [SerializeField] private AudioClip[] music = Array.Empty<AudioClip>();

    [Tooltip("Длительность одновременного затухания старой музыки и появления новой.")]
    [SerializeField, Min(0f)] private float defaultFadeDuration = 1f;

    private static MusicManager instance;
    /// <summary>
    /// The lookup ignores case, so "Theme" and "theme" find the same clip; the first clip of a name
    /// wins.
    /// </summary>
    private readonly Dictionary<string, AudioClip> clipsByName =
        new(StringComparer.OrdinalIgnoreCase);

    private AudioSource audioSource;
    /// <summary>
    /// The source currently fading out; the two references are swapped rather than the clips moved.
    /// </summary>
    private AudioSource fadingSource;
    private Coroutine transition;

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            // Removes only this component from a second manager, leaving its GameObject and
            // AudioSources in place.
            Destroy(this);
            return;
        }

        Initialize();
    }

    private void Initialize()
    {
        instance = this;

        // Guards against running twice, since PlayMusic can initialize a manager before its own
        // Awake.
        if (audioSource != null) return;

        audioSource = GetComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.loop = true;

        AudioSource[] sources = GetComponents<AudioSource>();
        fadingSource = sources.Length > 1 ? sources[1] : gameObject.AddComponent<AudioSource>();
        fadingSource.playOnAwake = false;
        fadingSource.loop = true;
        fadingSource.outputAudioMixerGroup = audioSource.outputAudioMixerGroup;
        fadingSource.spatialBlend = audioSource.spatialBlend;
        fadingSource.pitch = audioSource.pitch;
        fadingSource.priority = audioSource.priority;
        fadingSource.volume = 0f;
        fadingSource.Stop();

        foreach (AudioClip clip in music)
        {
            if (clip == null) continue;

            if (clipsByName.ContainsKey(clip.name))
            {
                Debug.LogWarning($"{nameof(MusicManager)}: duplicate music name '{clip.name}'.", this);
                continue;
            }
            clipsByName.Add(clip.name, clip);
        }
    }

    /// <summary>
    /// Запускает музыку с мягким кроссфейдом длительностью 10 секунд.
    /// </summary>
    /// <param name="fileName">Имя клипа из списка музыки.</param>
    public static void PlayMusic(string fileName)
        => PlayMusic(fileName, 10f, 1f);

    /// <summary>
    /// Запускает музыку с кроссфейдом; при совпадении имени продолжает
    /// воспроизведение.
    /// </summary>
    /// <param name="fileName">Имя клипа из списка музыки.</param>
    /// <param name="fadeDuration">Положительное значение — секунды, 0 — мгновенно, отрицательное
    /// использует настройку по умолчанию.</param>
    /// <param name="volumeScale">Множитель громкости от 0 до 1.</param>
    public static void PlayMusic(string fileName, float fadeDuration, float volumeScale = 1f)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            Debug.LogWarning($"{nameof(MusicManager)}: music file name is empty.");
            return;
        }

        if (instance == null)
        {
            var foundManager = FindObjectOfType<MusicManager>();
            if (foundManager == null)
            {
                Debug.LogWarning($"{nameof(MusicManager)}: no manager in the active scenes.");
                return;
            }

            // Менеджер ещё не прошёл Awake; инициализируем его сразу.
            foundManager.Initialize();
        }

        if (!instance.isActiveAndEnabled)
        {
            Debug.LogWarning($"{nameof(MusicManager)}: manager is disabled.", instance);
            return;
        }

        // Tries the exact name first, then the name without folder and extension, so
        // "Music/Theme.ogg" falls back to "Theme".
        if (!instance.clipsByName.TryGetValue(fileName, out AudioClip clip)
            && !instance.clipsByName.TryGetValue(Path.GetFileNameWithoutExtension(fileName), out clip))
        {
            Debug.LogWarning($"{nameof(MusicManager)}: music '{fileName}' is not registered.", instance);
            return;
        }

        if (instance.transition != null)
            instance.StopCoroutine(instance.transition);

        // A negative duration selects defaultFadeDuration. The result is then clamped to 0 or
        // more, and the volume to 0..1.
        float duration = fadeDuration < 0f ? instance.defaultFadeDuration : fadeDuration;

        instance.BeginTransition(clip, Mathf.Max(0f, duration), Mathf.Clamp01(volumeScale));
    }

    private void BeginTransition(AudioClip clip, float duration, float targetVolume)
    {
        transition = null;

        // Повтор той же музыки не перезапускает её.
        if (fadingSource.clip == clip && fadingSource.isPlaying)
        {
            // The requested clip is fading out. Swapping makes it the incoming source again, so it
            // fades back up from its current volume without restarting.
            SwapSources();
        }
        else if (audioSource.clip != clip || !audioSource.isPlaying)
        {
            // Новая мелодия занимает свободный или более тихий источник.
            if (!fadingSource.isPlaying || audioSource.volume >= fadingSource.volume)
            {
                // Keeps the louder source as the outgoing one. For example, with the current
                // source at 0.8 and the fading one at 0.3, they swap: the 0.8 track fades out and
                // the 0.3 source is restarted with the new clip.
                SwapSources();
            }

            audioSource.Stop();
            audioSource.clip = clip;
            audioSource.volume = 0f;
            audioSource.Play();
        }

        // Zero duration skips the coroutine: the new source jumps to the target volume and the old
        // one stops at once.
        if (duration <= 0f)
        {
            audioSource.volume = targetVolume;
            fadingSource.volume = 0f;
            fadingSource.Stop();
            return;
        }

        transition = StartCoroutine(Crossfade(duration, targetVolume));
    }

    private void SwapSources()
    {
        AudioSource incoming = audioSource;
        audioSource = fadingSource;
        fadingSource = incoming;
    }

    private IEnumerator Crossfade(float duration, float targetVolume)
    {
        // Fades start from the volumes present now, so an interrupted fade continues without a
        // jump.
        float incomingVolume = audioSource.volume;
        float outgoingVolume = fadingSource.volume;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            // Время может быть остановлено игровым меню. Ждём возобновления,
            // чтобы переход не оборвался наполовину.
            if (Time.timeScale == 0f)
            {
                yield return null;
                continue;
            }

            // Unscaled time keeps the fade length in real seconds. Example: with duration 2,
            // incoming 0 to 1 and outgoing 0.6, after 0.5 s t is 0.25, so the volumes are 0.25 and
            // 0.45.
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            audioSource.volume = Mathf.Lerp(incomingVolume, targetVolume, t);
            fadingSource.volume = Mathf.Lerp(outgoingVolume, 0f, t);
            yield return null;
        }

        audioSource.volume = targetVolume;
        fadingSource.volume = 0f;
        fadingSource.Stop();
        transition = null;
    }

    /// <summary>
    /// Ставит музыку на паузу, пока Time.timeScale равен 0, и возобновляет её после.
    /// </summary>
    private void Update()
    {
        // Both sources are assigned only by Initialize, so nothing runs before it.
        if (audioSource == null || fadingSource == null) return;

        if (Time.timeScale == 0f)
        {
            audioSource.Pause();
            fadingSource.Pause();
        }
        else
        {
            audioSource.UnPause();
            fadingSource.UnPause();
        }
    }

    private void Reset()
    {
        var source = GetComponent<AudioSource>();
        source.playOnAwake = false;
        source.loop = true;
        source.spatialBlend = 0f;
    }

    private void OnDisable()
    {
        // Stopping the coroutine and both sources leaves no half-finished fade; after re-enabling,
        // the next PlayMusic starts from stopped sources.
        if (transition != null) StopCoroutine(transition);
        transition = null;

        if (audioSource != null) audioSource.Stop();
        if (fadingSource != null) fadingSource.Stop();
    }

    private void OnDestroy()
    {
        // Clears the singleton so a later PlayMusic searches the scene for another manager.
        if (instance == this) instance = null;
    }
}
