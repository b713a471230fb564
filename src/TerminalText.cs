/*
 * Types a list of lines into a TextMeshPro field one character at a time, with rate-limited click
 * sounds, and then invokes onFinish. Start pauses the game with Time.timeScale 0, blocks canvas
 * changes and launches the PlayText coroutine. FinishPlayback undoes the pause and block. It is
 * reached at the end of the text, when output is missing, or on OnDisable. The isPlaying flag lets
 * it run only once per playback.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class TerminalText : MonoBehaviour
{
    [System.Serializable]
    public class TerminalLine
    {
        [TextArea(1, 5)]
        public string text;

        [Min(0f)]
        public float delayAfter = 0.6f;
    }

    [Header("Text")]
    [SerializeField]
    TMP_Text output;

    [SerializeField]
    TerminalLine[] lines = new TerminalLine[0];

    [SerializeField, Min(0f)]
    float characterDelay = 0.04f;

    [Header("Terminal sound")]
    [SerializeField]
    AudioSource audioSource;

    [SerializeField]
    AudioClip typingSound;

    [SerializeField, Range(0f, 1f)]
    float soundVolume = 0.5f;

    [Tooltip("Minimum interval between typing clicks, in seconds. Spaces are silent.")]
    [SerializeField, Min(0f)]
    float soundInterval = 0.075f;

    public UnityEvent onFinish;

    CanvasController canvasController;
    bool isPlaying;
    /// <summary>
    /// The unscaled time before which no further click may play.
    /// </summary>
    float nextSoundTime;

    void Start()
    {
        // Returning here leaves isPlaying false, so neither the pause nor onFinish ever happens.
        if (CanvasController.Instance == null)
        {
            Debug.LogError("TerminalText requires a CanvasController in the scene.", this);
            return;
        }

        // The pause and block are set before the output check so that FinishPlayback has real
        // state to undo and still fires onFinish.
        CanvasController.Instance.blockChange = true;
        Time.timeScale = 0f;
        canvasController = CanvasController.Instance;
        isPlaying = true;

        if (output == null)
        {
            Debug.LogError("Assign the TMP output field on TerminalText.", this);
            FinishPlayback();
            return;
        }

        StartCoroutine(PlayText());
    }

    IEnumerator PlayText()
    {
        output.text = string.Empty;
        output.maxVisibleCharacters = 0;
        output.ForceMeshUpdate(true);
        nextSoundTime = 0f;

        for (int lineIndex = 0; lines != null && lineIndex < lines.Length; lineIndex++)
        {
            TerminalLine line = lines[lineIndex];
            // The character count is taken before the new line is appended, and ForceMeshUpdate
            // refreshes textInfo, so the loop reveals only the newly added characters.
            int firstNewCharacter = output.textInfo.characterCount;
            output.text += (lineIndex > 0 ? "\n" : string.Empty) + (line?.text ?? string.Empty);
            output.ForceMeshUpdate(true);

            int characterCount = output.textInfo.characterCount;
            for (int visibleCount = firstNewCharacter; visibleCount < characterCount; visibleCount++)
            {
                output.maxVisibleCharacters = visibleCount + 1;

                char character = output.textInfo.characterInfo[visibleCount].character;
                if (char.IsWhiteSpace(character))
                {
                    // Line breaks skip both the sound and the delay, so they appear at once.
                    // Spaces are silent but still take a character delay.
                    if (character == '\n' || character == '\r')
                        continue;
                }
                else if (audioSource != null && typingSound != null && Time.unscaledTime >= nextSoundTime)
                {
                    audioSource.PlayOneShot(typingSound, soundVolume);
                    nextSoundTime = Time.unscaledTime + soundInterval;
                }
                // Realtime waits are used because scaled waits would never finish while timeScale
                // is 0.
                if (characterDelay > 0f)
                    yield return new WaitForSecondsRealtime(characterDelay);
            }

            if (line != null && line.delayAfter > 0f)
                yield return new WaitForSecondsRealtime(line.delayAfter);
        }

        FinishPlayback();
    }

    void OnDisable()
    {
        // If the object is disabled mid-typing, the coroutine is stopped and the pause is still
        // released and onFinish still fires. After a normal finish, the isPlaying guard makes this
        // call do nothing.
        StopAllCoroutines();
        FinishPlayback();
    }

    void FinishPlayback()
    {
        if (!isPlaying)
            return;

        if (canvasController != null)
            canvasController.blockChange = false;

        Time.timeScale = 1f;
        isPlaying = false;
        onFinish.Invoke();
    }
}
