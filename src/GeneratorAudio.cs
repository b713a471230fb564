using UnityEngine;

/// <summary>
/// Запускает уже существующие звуковые источники в конкретных генераторах при активации.
/// Источники добавляются на конкретные генераторы в Unity и не создаются глобально.
/// </summary>
[DisallowMultipleComponent, RequireComponent(typeof(Generator))]
public class GeneratorAudio : MonoBehaviour
{
    [SerializeField] private AudioSource activationSource;
    [SerializeField] private AudioSource runningSource;

    private Generator generator;

    private void Awake() => generator = GetComponent<Generator>();

    private void OnEnable()
    {
        // The listener is added on each enable and removed in OnDisable, so it is never registered
        // twice.
        generator.onActivated.AddListener(PlayActivation);

        // Уже работающий генератор после включения сразу продолжает рабочий звук.
        if (generator.IsActive && runningSource != null)
            runningSource.Play();
    }

    private void OnDisable()
    {
        if (generator != null) generator.onActivated.RemoveListener(PlayActivation);

        // Остановка обеих проигрывателей исключает наложения при быстром включении/выключении.
        if (activationSource != null) activationSource.Stop();
        if (runningSource != null) runningSource.Stop();
    }

    private void PlayActivation()
    {
        // Небольшая задержка позволяет запланировать оба звука точно друг за другом.
        double start = AudioSettings.dspTime + 0.05;
        double activationDuration = 0.0;

        // Without an activation clip the duration stays 0, and the running loop is scheduled at
        // the same start time.
        if (activationSource != null && activationSource.clip != null)
        {
            activationSource.PlayScheduled(start);
            // Real playback length depends on pitch. A clip of 2 s at pitch 2 lasts 1 s. The 0.01
            // floor avoids dividing by zero.
            activationDuration = activationSource.clip.length /
                Mathf.Max(0.01f, Mathf.Abs(activationSource.pitch));
        }

        // Рабочий звук стартует сразу после окончания звука активации.
        if (runningSource != null && runningSource.clip != null)
            runningSource.PlayScheduled(start + activationDuration);
    }
}
