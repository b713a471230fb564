/*
 * Plays one-shot sound effects by clip name through a single AudioSource on this object. The first
 * instance becomes the static singleton and builds a case-insensitive name-to-clip table.
 * PlaySound finds that instance, initializing one found in the scene if its Awake has not run yet.
 * It then looks up the clip and plays it with PlayOneShot, so overlapping calls do not cut each
 * other off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Простой проигрыватель звуков без внешних зависимостей.
/// </summary>
[DefaultExecutionOrder(-100)]
[DisallowMultipleComponent]
[RequireComponent(typeof(AudioSource))]
public class SoundsManger : MonoBehaviour
{
    [Tooltip("Клипы для воспроизведения по имени файла. Имена должны быть уникальными.")]
    [SerializeField] private AudioClip[] sounds = Array.Empty<AudioClip>();

    private static SoundsManger instance;
    private readonly Dictionary<string, AudioClip> clipsByName =
        new(StringComparer.OrdinalIgnoreCase);

    private AudioSource audioSource;

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            // Only this component of a second manager is removed.
            Destroy(this);
            return;
        }

        Initialize();
    }

    private void Initialize()
    {
        instance = this;

        // Skips a second run when PlaySound already initialized this manager before its Awake.
        if (audioSource != null) return;

        audioSource = GetComponent<AudioSource>();
        audioSource.playOnAwake = false;

        // The first clip of each name wins; later duplicates are skipped with a warning.
        clipsByName.Clear();
        foreach (AudioClip clip in sounds)
        {
            if (clip == null) continue;

            if (clipsByName.ContainsKey(clip.name))
            {
                Debug.LogWarning($"{nameof(SoundsManger)}: duplicate sound name '{clip.name}'.", this);
                continue;
            }
            clipsByName.Add(clip.name, clip);
        }
    }

    public static void PlaySound(string fileName)
        => PlaySound(fileName, 1f);

    /// <summary>
    /// Разовое воспроизведение без прерывания других звуков.
    /// </summary>
    /// <param name="fileName">Имя клипа из списка звуков.</param>
    /// <param name="volumeScale">Множитель громкости от 0 до 1.</param>
    public static void PlaySound(string fileName, float volumeScale = 1f)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            Debug.LogWarning($"{nameof(SoundsManger)}: sound file name is empty.");
            return;
        }

        if (instance == null)
        {
            var foundManager = FindObjectOfType<SoundsManger>();
            if (foundManager == null)
            {
                Debug.LogWarning($"{nameof(SoundsManger)}: no manager in the active scenes.");
                return;
            }

            // Менеджер ещё не прошёл Awake; инициализируем его сразу.
            foundManager.Initialize();
        }

        // Tries the exact name first, then the name without folder and extension, so
        // "Sfx/Click.wav" falls back to "Click".
        if (!instance.clipsByName.TryGetValue(fileName, out AudioClip clip)
            && !instance.clipsByName.TryGetValue(Path.GetFileNameWithoutExtension(fileName), out clip))
        {
            Debug.LogWarning($"{nameof(SoundsManger)}: sound '{fileName}' is not registered.", instance);
            return;
        }
        // The scale is clamped to 0..1, so 1.5 plays at 1 and a negative value at 0.
        instance.audioSource.PlayOneShot(clip, Mathf.Clamp01(volumeScale));
    }

    private void Reset()
    {
        var source = GetComponent<AudioSource>();
        source.playOnAwake = false;
    }

    private void OnDestroy()
    {
        // Clears the singleton so the next PlaySound searches the scene again.
        if (instance == this) instance = null;
    }
}
