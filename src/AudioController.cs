/*
 * Binds one audio mixer parameter, named by soundGroupName, to a scrollbar. Start restores the
 * saved value, or stores the default on first run. SetSoundLevel writes the decibel level to the
 * mixer and saves the value.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

public class AudioController : MonoBehaviour
{

    public static System.Action onScrollChange;
    public string soundGroupName;
    public Scrollbar scrollbar;
    public AudioMixer audioMixer;

    [SerializeField]
    private float defaultValue = 0.5f;


    public void Start()
    {
        if (PlayerPrefs.GetInt(soundGroupName + "_isChanged") != 1)
        {
            PlayerPrefs.SetInt(soundGroupName + "_isChanged", 1);
            PlayerPrefs.SetFloat(soundGroupName, defaultValue);
            scrollbar.value = defaultValue;
        }
        else
        {
            scrollbar.value = PlayerPrefs.GetFloat(soundGroupName);
        }

        SetSoundLevel();
        onScrollChange?.Invoke();
    }
    public void SetSoundLevel()
    {
        audioMixer.SetFloat(soundGroupName, GetRealSoundLevel(scrollbar.value));
        PlayerPrefs.SetFloat(soundGroupName, scrollbar.value);
        onScrollChange?.Invoke();
    }

    /// <summary>
    /// Converts 0..1 to decibels: 0.5 gives about -6 dB and 1 gives 0 dB, while 0 is clamped to
    /// 0.0001 and gives -80 dB.
    /// </summary>
    public float GetRealSoundLevel(float scrollbarValue)
        => Mathf.Log10(Mathf.Max(scrollbarValue, 0.0001f)) * 20;
} 
