using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    [Fact]
    public void EscapeTogglesThePauseMenuAndTheOtherCanvasCommandsWork()
    {
        Play.Level();
        CanvasController canvases = CanvasController.Instance;
        AudioSource footsteps = Play.Find<AudioSource>("Footsteps");
        // The music object has several sources. Only the one with a clip is checked.
        AudioSource music = Array.Find(Play.Find<MusicManager>("Music").GetComponents<AudioSource>(), s => s.clip != null);
        Play.Hold(0f, KeyCode.Escape);
        Host.Frame();
        Assert.Equal("Pause", canvases.GetActiveCanvas());
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        Assert.False(footsteps.isPlaying);
        Assert.False(music.isPlaying);

        using var log = new Log();
        GameObject.Find("Pause").transform.Find("Settings").GetComponent<Button>().onClick.Invoke();
        Assert.Equal("Settings", canvases.GetActiveCanvas());
        Assert.Equal(1, log.Count("Canvas Controller plays Click"));
        // Escape in Settings steps back to Pause rather than closing everything.
        Play.Hold(0f, KeyCode.Escape);
        Host.Frame();
        Assert.Equal("Pause", canvases.GetActiveCanvas());

        // Escape in Pause closes it and restores time, cursor lock and the sounds paused with it.
        Play.Hold(0f, KeyCode.Escape);
        Host.Frame();
        Assert.Equal("", canvases.GetActiveCanvas());
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        Assert.True(footsteps.isPlaying);
        Assert.True(music.isPlaying);

        bool blocked = false;
        // Reflection reaches the first entry of the private binds array and listens to its onBlock
        // event.
        Play.Get<UnityEvent>(Play.Get<Array>(canvases, "binds").GetValue(0), "onBlock").AddListener(() => blocked = true);
        canvases.BlockAll();
        Host.Frame();
        // After BlockAll, Escape fires onBlock and opens no canvas.
        Play.Hold(0f, KeyCode.Escape);
        Assert.True(blocked);
        Assert.Equal("", canvases.GetActiveCanvas());

        canvases.SetCursorVisible(false);
        canvases.SetCursorLockMode(CursorLockMode.Confined);
        Assert.False(Cursor.visible);
        Assert.Equal(CursorLockMode.Confined, Cursor.lockState);

        bool quit = false;
        Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        canvases.Quit();
        // Unsubscribed straight away so the handler does not outlive this test.
        Application.quitting -= onQuit;
        Assert.True(quit);

        PlayerController player = UnityEngine.Object.FindObjectOfType<PlayerController>();
        CultureInfo culture = CultureInfo.CurrentCulture;
        // A culture with a comma decimal separator. "0.5/Level" must still be read as a 0.5 second
        // delay before loading Level.
        var commaCulture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        commaCulture.NumberFormat.NumberDecimalSeparator = ",";
        CultureInfo.CurrentCulture = commaCulture;
        canvases.LoadScene("0.5/Level");
        // Restored right after the call, so only the parsing inside LoadScene sees the comma
        // culture.
        CultureInfo.CurrentCulture = culture;
        // The old player survives 0.45 seconds and is gone by 0.55 seconds.
        Host.Run(0.45f);
        Assert.True(player != null);
        Host.Run(0.1f);
        Assert.True(player == null);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<PlayerController>());
    }

    [Fact]
    public void SlidersStoreTheirDefaultRestoreSavedValuesAndSetTheMixerInDecibels()
    {
        Play.Level();
        AudioController music = Play.Find<AudioController>("Music Setting");
        music.scrollbar.value = 0f;
        Assert.True(music.audioMixer.GetFloat("Music", out float decibels));
        // A slider at 0 gives -80 dB, and the raw 0 is saved.
        Assert.Equal(-80f, decibels, 3);
        Assert.Equal(0f, PlayerPrefs.GetFloat("Music"));

        // Reloading restores the saved 0 into the slider.
        Play.Level();
        music = Play.Find<AudioController>("Music Setting");
        Assert.Equal(0f, music.scrollbar.value);
        music.scrollbar.value = 1f;
        Assert.True(music.audioMixer.GetFloat("Music", out decibels));
        Assert.Equal(0f, decibels, 3);

        var voice = new GameObject("Voice").AddComponent<AudioController>();
        voice.soundGroupName = "Voice";
        voice.scrollbar = voice.gameObject.AddComponent<Scrollbar>();
        voice.audioMixer = new AudioMixer();
        Host.Frame();
        // With nothing saved the default is 0.5, which is stored at once. 20·log10(0.5) gives
        // about -6.02 dB.
        Assert.Equal(0.5f, voice.scrollbar.value);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("Voice"));
        Assert.True(voice.audioMixer.GetFloat("Voice", out decibels));
        Assert.Equal(-6.02f, decibels, 2);

        AudioController sensitivity = Play.Find<AudioController>("Sensative Setting");
        PlayerController player = UnityEngine.Object.FindObjectOfType<PlayerController>();
        sensitivity.scrollbar.value = 0.25f;
        // Sensitivity is twice the slider value: 0.25 gives 0.5 and 0.5 gives 1. The raw value is
        // what gets saved.
        Assert.Equal(0.5f, player.mouseSensitivity);
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("Sensative"));
        sensitivity.scrollbar.value = 0.5f;
        Assert.Equal(1f, player.mouseSensitivity);
    }

    [Fact]
    public void MusicCrossfadesToANewTrackKeepsTheSameOneAndPausesWithTheGame()
    {
        Play.Level();
        AudioSource[] sources = Play.Find<MusicManager>("Music").GetComponents<AudioSource>();
        using var log = new Log();
        MusicManager.PlayMusic("Storm Theme", 2f);
        AudioSource storm = Array.Find(sources, s => s.clip.name == "Storm Theme");
        AudioSource main = Array.Find(sources, s => s.clip.name == "Main Theme");
        float mainVolume = main.volume;
        Host.Run(1f);
        // Halfway through a 2 second crossfade, the new track is at half volume and the old one at
        // half its start volume.
        Assert.Equal(0.5f, storm.volume, 1);
        Assert.Equal(mainVolume / 2f, main.volume, 1);
        Host.Run(1.1f);
        Assert.Equal(1f, storm.volume);
        // The old track stops once the fade ends.
        Assert.False(main.isPlaying);

        // Requesting the current track again does not restart it. An unknown name is logged and
        // leaves the current track playing.
        MusicManager.PlayMusic("Storm Theme", 2f);
        MusicManager.PlayMusic("No Such Track", 2f);
        Host.Run(0.5f);
        Assert.Equal(1, log.Count("plays Storm Theme"));
        Assert.Equal(1, log.Count("music 'No Such Track' is not registered"));
        Assert.Equal(1f, storm.volume);

        // Music pauses while timeScale is 0 and resumes when it is back to 1.
        Time.timeScale = 0f;
        Host.Frame();
        Assert.False(storm.isPlaying);
        Time.timeScale = 1f;
        Host.Frame();
        Assert.True(storm.isPlaying);
    }

    [Fact]
    public void SoundsPlayByNameAndUnknownNamesWarn()
    {
        Play.Level();
        using var log = new Log();
        SoundsManger.PlaySound("Oxygen_Cylinder_Swap");
        // A folder path with an extension resolves to the same sound as its bare name.
        SoundsManger.PlaySound("Sounds/Oxygen_Cylinder_Swap.wav", 0.5f);
        SoundsManger.PlaySound("Nope");
        // A name of only whitespace is treated as empty.
        SoundsManger.PlaySound(" ");
        Assert.Equal(1, log.Count("Sounds plays Oxygen_Cylinder_Swap at volume 1.00"));
        Assert.Equal(1, log.Count("Sounds plays Oxygen_Cylinder_Swap at volume 0.50"));
        Assert.Equal(1, log.Count("sound 'Nope' is not registered"));
        Assert.Equal(1, log.Count("sound file name is empty"));
    }

    [Fact]
    public void OpeningTheOpenCanvasClosesItAndNoneOpensDuringTheDeparture()
    {
        Play.Level();
        CanvasController canvases = CanvasController.Instance;
        canvases.SetActiveCanvas("Settings");
        Assert.Equal("Settings", canvases.GetActiveCanvas());
        // Opening the canvas that is already open closes it. An unknown name leaves none open.
        canvases.SetActiveCanvas("Settings");
        Assert.Equal("", canvases.GetActiveCanvas());
        Assert.Equal(1f, Time.timeScale);
        canvases.SetActiveCanvas("Nowhere");
        Assert.Equal("", canvases.GetActiveCanvas());
        // The default canvas stays open when it is requested again. A default that does not exist
        // still leaves none open.
        canvases.defaultCanvas = "Pause";
        canvases.SetActiveCanvas("Pause");
        canvases.SetActiveCanvas("Pause");
        Assert.Equal("Pause", canvases.GetActiveCanvas());
        canvases.defaultCanvas = "Nowhere";
        canvases.SetActiveCanvas("Nowhere");
        Assert.Equal("", canvases.GetActiveCanvas());
        canvases.defaultCanvas = string.Empty;

        // Once the departure has started, no canvas opens and timeScale stays 0.
        canvases.Win();
        canvases.SetActiveCanvas("Pause");
        Play.Hold(0f, KeyCode.Escape);
        Assert.Equal("", canvases.GetActiveCanvas());
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void AZeroFadeSwitchesTracksAtOnceAndANegativeOneTakesTheDefault()
    {
        Play.Level();
        AudioSource[] sources = Play.Find<MusicManager>("Music").GetComponents<AudioSource>();
        // A fade of 0 switches at once, leaving only one source playing.
        MusicManager.PlayMusic("Storm Theme", 0f);
        AudioSource storm = Array.Find(sources, s => s.clip.name == "Storm Theme");
        Assert.Equal(1f, storm.volume);
        Assert.Single(sources, s => s.isPlaying);

        // A negative fade takes the default. The old track is at half volume after 0.5 seconds and
        // stopped by 1.1, which fits a fade of about one second.
        MusicManager.PlayMusic("Main Theme", -1f);
        Host.Run(0.5f);
        Assert.Equal(0.5f, storm.volume, 1);
        Host.Run(0.6f);
        Assert.False(storm.isPlaying);
    }
}
