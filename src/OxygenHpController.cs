/*
 * Drains oxygen from two tanks each frame at a rate set by the player's movement state and current
 * health, invokes onDead while both are empty, and swaps a tank's contents with a picked-up one.
 * LateUpdate then runs three effects in order: underwater audio driven by a count of water trigger
 * entries, underwater post-processing blended in while the camera is inside a registered
 * DeadTrigger volume, and a pulsing red screen edge, message and siren when combined oxygen is
 * low. Audio sources, the post-processing volume and profile, and the warning canvas are built
 * lazily on first need and reused; OnDisable and OnDestroy hand the camera settings back and stop
 * or remove them. AddDeadTimer feeds a counter that, while nonzero, drains health and fills the
 * death warning.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using TMPro;

public class OxygenHpController : MonoBehaviour
{
    /// <summary>
    /// Update divides the spend rate by hp.Value / 100, so lower health burns oxygen faster.
    /// </summary>
    [SerializeField] public FillableVar hp = new FillableVar(100, 100);
    /// <summary>
    /// Set in Start; the last instance to run Start is the one stored.
    /// </summary>
    public static OxygenHpController Instance;

    public float needToSpend = 1;
    public float MultiplierRun = 2;
    public float MultiplierFly = 10;

    /// <summary>
    /// Copied from pc.GetCondition() every frame; index 1 selects the run rate and index 2 the fly
    /// rate, and GetCondition must return at least three entries.
    /// </summary>
    private bool[] Condition = new bool[3];

    public CanvasGroup deadWarning;
    public float deadDelay = 1;
    public UnityEvent onDead;
    private PlayerController pc;
    private Ballon First;
    private Ballon Second;
    private float deadDelayTimer;
    /// <summary>
    /// Sum of the values passed to AddDeadTimer; any nonzero total drains health and fills the
    /// death warning in LateUpdate.
    /// </summary>
    private int deadDamaged;

    [Header("Звуки погружения")]
    [SerializeField, Range(0f, 1f)] private float splashVolume = 0.75f;
    [SerializeField, Range(0f, 1f)] private float underwaterVolume = 0.32f;
    [SerializeField, Min(0.01f)] private float waterFadeDuration = 0.35f;
    private AudioSource splashAudio;
    private AudioSource underwaterAudio;
    /// <summary>
    /// Counts overlapping water trigger entries, so the splash starts only on the first entry and
    /// the ambience stays up until every entry has been exited.
    /// </summary>
    private int waterTriggerCount;

    [Header("Визуальный эффект погружения")]
    [SerializeField] private Color waterTint = new Color(0.82f, 0.88f, 0.63f);
    [SerializeField, Min(0.01f)] private float immersionFadeDuration = 0.45f;
    /// <summary>
    /// A set, so registering the same volume twice has no extra effect and one Unregister removes
    /// it.
    /// </summary>
    private readonly HashSet<DeadTrigger> waterVolumes = new HashSet<DeadTrigger>();
    private Camera immersionCamera;
    private UniversalAdditionalCameraData immersionCameraData;
    private Volume immersionVolume;
    private VolumeProfile immersionProfile;
    private LensDistortion waterDistortion;
    /// <summary>
    /// 0 is dry and 1 is fully submerged; it is written straight into the post-processing volume
    /// weight.
    /// </summary>
    private float immersionBlend;
    private float immersionPhase;
    /// <summary>
    /// True between capture and restore, so the camera's originals are saved once per dive and
    /// never restored from unset fields.
    /// </summary>
    private bool cameraSettingsCaptured;
    private bool originalPostProcessing;
    private CameraOverrideOption originalDepthOption;
    private LayerMask originalVolumeMask;

    [Header("Предупреждение о малом запасе кислорода")]
    [SerializeField, Min(0f)] private float lowOxygenThreshold = 60f;
    [SerializeField] private AudioClip lowOxygenSiren;
    [SerializeField, Range(0f, 1f)] private float sirenVolume = 0.20f;
    [SerializeField] private AudioMixerGroup warningMixer;
    private AudioSource sirenAudio;
    private GameObject oxygenWarningCanvas;
    private RawImage oxygenVignette;
    private Texture2D oxygenVignetteTexture;
    private float oxygenWarningBlend;
    private float oxygenWarningPhase;
    /// <summary>
    /// Previous frame's low state, used to catch the frame on which oxygen first falls to the
    /// threshold.
    /// </summary>
    private bool lowOxygenActive;
    /// <summary>
    /// If left empty, a canvas named GUI is searched for when the warning is first built.
    /// </summary>
    [SerializeField] private Canvas warningGuiCanvas;
    private TMP_Text criticalOxygenLabel;

    void Start()
    {
        Instance = this;
        pc = GetComponent<PlayerController>();
        // Both tanks must exist under these child paths; Update uses them without null checks.
        First = transform.Find("BallonsContainer/FirstBallon").GetComponent<Ballon>();
        Second = transform.Find("BallonsContainer/SecondBallon").GetComponent<Ballon>();
    }

    // Update is called once per frame
    void Update()
    {
        // With time scale zero nothing is spent and the death warning alpha is not touched.
        if (Time.timeScale == 0) return;

        // Holding End sets both tanks to 180 on every frame it is held.
        if (Input.GetKey(KeyCode.End))
        {
            First.SetValue(180);
            Second.SetValue(180);
        }

        // Reset each frame so the rate falls back to 1 when neither condition is set.
        needToSpend = 1;


        for (int i = 0; i < Condition.Length; i++)
        {
            Condition[i] = pc.GetCondition()[i];
        }

        if (Condition[1]) needToSpend = MultiplierRun;
        // Checked after running, so flying overrides running when both are set.
        if (Condition[2]) needToSpend = MultiplierFly;

        // Per-frame cost is rate times frame time divided by health as a fraction of 100. Example:
        // running (2) at hp 50 with a 0.02 s frame costs 2 × 0.02 / 0.5 = 0.08, double the cost at
        // full health. LateUpdate holds hp near a floor of 10, so the cost stays around ten times
        // the full-health value at most.
        needToSpend = needToSpend * Time.deltaTime / (hp.Value / 100);

        // onDead is invoked on every frame both tanks stay empty, not just once.
        if (First.IsEmpty() && Second.IsEmpty())
        {
            Dead();
        }
        else if (Second.IsEmpty() && !First.IsEmpty())
        {
            // Only the first tank has oxygen left, so it pays the whole cost.
            First.Spend(needToSpend);
        }
        else if (!Second.IsEmpty() && First.IsEmpty())
        {
            Second.Spend(needToSpend);
        }
        else if (!First.IsEmpty() && !Second.IsEmpty())
        {
            // With both tanks holding oxygen the cost is split evenly, so they drain together.
            float split = needToSpend * 0.5f;
            First.Spend(split);
            Second.Spend(split);
        }

        // Death warning opacity follows deadDelayTimer as a fraction of deadDelay.
        deadWarning.alpha = deadDelayTimer / deadDelay;
    }

    public void LateUpdate()
    {
        if (Time.timeScale == 0) return;

        // These run after Update, so the low-oxygen check sees this frame's spent values.
        UpdateWaterAudio(Time.deltaTime);
        UpdateWaterVisuals(Time.deltaTime);
        UpdateLowOxygenWarning(Time.deltaTime);

        // The floor of 10 keeps the health divisor in Update well above zero; the drain below can
        // push hp slightly under it until the next frame's clamp.
        hp.Value = Mathf.Clamp(hp.Value, 10, hp.maxValue);

        // With nothing counted, the timer winds down at one unit per second, clamped to
        // 0..deadDelay, so the warning fades out.
        if (deadDamaged == 0)
        {
            deadDelayTimer = Mathf.Clamp(deadDelayTimer - Time.deltaTime, 0, deadDelay);
        }
        else
        {
            // While damage is counted, health falls 5 per second and the timer climbs with no
            // upper clamp here.
            hp.Value -= Time.deltaTime * 5;
            deadDelayTimer += Time.deltaTime;
        }
    }

    public void Dead()
    {
        onDead.Invoke();
    }

    /// <summary>
    /// Swaps contents, not objects, so the player's tank takes the target's amount. Example: target
    /// 150, first 40, second 100 gives first 150 and leaves the target with 40. With equal tanks of
    /// 50 and a target of 100, the first two branches fail and the third fills the first tank. Any
    /// other case, including a target holding less than both tanks, swaps with the second tank.
    /// </summary>
    public void ChangeBallon(Ballon Target)
    {
        float targetValue = Target.GetValue();
        float firstValue = First.GetValue();
        float secondValue = Second.GetValue();

        // The first tank is replaced when the target beats it and it is the emptier of the two.
        if (targetValue > firstValue && firstValue < secondValue)
        {
            First.SetValue(targetValue);
            Target.SetValue(firstValue);
        }
        else if (targetValue > secondValue && secondValue < firstValue)
        {
            Second.SetValue(targetValue);
            Target.SetValue(secondValue);
        }
        else if (secondValue == firstValue && firstValue < targetValue)
        {
            First.SetValue(targetValue);
            Target.SetValue(firstValue);
        }
        else
        {
            Second.SetValue(targetValue);
            Target.SetValue(secondValue);
        }

        SoundsManger.PlaySound("Oxygen_Cylinder_Swap", 0.65f);
    }
    /// <summary>
    /// Called per water trigger entry; only the first of overlapping entries does anything, later
    /// ones just raise the count.
    /// </summary>
    public void EnterWaterAudio(AudioClip splash, AudioClip loop, AudioMixerGroup mixer)
    {
        waterTriggerCount++;
        if (waterTriggerCount != 1) return;

        // Each source is created once and reused; a null clip leaves its source absent and the
        // matching steps below are skipped.
        if (splashAudio == null && splash != null)
        {
            splashAudio = CreateEffectAudio("Water Entry Splash", splash, mixer, false, 3800f);
        }

        if (underwaterAudio == null && loop != null)
        {
            underwaterAudio = CreateEffectAudio("Underwater Ambience", loop, mixer, true, 800f);
        }

        // The splash plays at its full set volume at once, while the ambience starts at 0 and is
        // faded in by UpdateWaterAudio.
        if (splashAudio != null)
        {
            splashAudio.volume = splashVolume;
            splashAudio.Play();
        }

        if (underwaterAudio != null && !underwaterAudio.isPlaying)
        {
            underwaterAudio.Play();
        }
    }

    public void ExitWaterAudio()
    {
        // Floors at 0 so an extra exit cannot make the count negative and block the next entry.
        waterTriggerCount = Mathf.Max(0, waterTriggerCount - 1);
    }

    /// <summary>
    /// Builds a child 2D source (no spatial blend, no Doppler) that starts silent and does not play
    /// on awake, behind a low-pass filter at the given cutoff in hertz so the sound is muffled;
    /// callers set the volume and call Play.
    /// </summary>
    private AudioSource CreateEffectAudio(string name, AudioClip clip, AudioMixerGroup mixer,
        bool loop, float cutoff)
    {
        GameObject effectObject = new GameObject(name);
        effectObject.transform.SetParent(transform, false);

        AudioSource audioSource = effectObject.AddComponent<AudioSource>();
        audioSource.clip = clip;
        audioSource.loop = loop;
        audioSource.playOnAwake = false;
        audioSource.volume = 0f;
        audioSource.spatialBlend = 0f;
        audioSource.dopplerLevel = 0f;
        audioSource.priority = 70;
        audioSource.outputAudioMixerGroup = mixer;

        AudioLowPassFilter filter = effectObject.AddComponent<AudioLowPassFilter>();
        filter.cutoffFrequency = cutoff;
        filter.lowpassResonanceQ = 1f;
        effectObject.AddComponent<Pauser>();

        return audioSource;
    }

    private void UpdateWaterAudio(float dt)
    {
        if (underwaterAudio == null) return;

        // Fade speed is underwaterVolume per waterFadeDuration, so a full fade in either direction
        // lasts waterFadeDuration: with defaults, 0.32 over 0.35 s is about 0.91 per second.
        float target = waterTriggerCount > 0 ? underwaterVolume : 0f;
        underwaterAudio.volume = Mathf.MoveTowards(
            underwaterAudio.volume,
            target,
            dt * underwaterVolume / Mathf.Max(0.01f, waterFadeDuration));

        // Stopped only after fading fully out, so leaving water does not cut the loop abruptly.
        if (waterTriggerCount == 0 && underwaterAudio.volume <= 0f)
        {
            underwaterAudio.Stop();
        }
    }
    public void RegisterWaterVolume(DeadTrigger volume)
    {
        // Only registered volumes are tested against the camera position.
        waterVolumes.Add(volume);
    }

    public void UnregisterWaterVolume(DeadTrigger volume)
    {
        waterVolumes.Remove(volume);
    }

    private void UpdateWaterVisuals(float dt)
    {
        // Keeps running after the last volume unregisters while the effect exists, so the fade-out
        // and camera restore still finish.
        if (waterVolumes.Count == 0 && immersionVolume == null) return;

        if (immersionCamera == null)
        {
            // The camera is looked up lazily: the player controller's camera first, otherwise any
            // child camera.
            immersionCamera = pc != null && pc.playerCamera != null
                ? pc.playerCamera.GetComponent<Camera>()
                : GetComponentInChildren<Camera>();
        }

        if (immersionCamera == null) return;

        bool insideWater = false;
        Vector3 cameraPosition = immersionCamera.transform.position;
        // The camera is underwater if it lies inside any registered volume; destroyed entries are
        // skipped.
        foreach (DeadTrigger volume in waterVolumes)
        {
            if (volume != null && volume.ContainsPoint(cameraPosition))
            {
                insideWater = true;
                break;
            }
        }

        // Built on first submersion; if the camera lacks URP camera data nothing is built and
        // creation is retried each frame while underwater.
        if (insideWater && immersionVolume == null)
        {
            CreateWaterVisuals();
        }

        if (immersionVolume == null) return;

        // Capture happens on each new dive after a restore, before the blend makes the effect
        // visible.
        if (insideWater && !cameraSettingsCaptured)
        {
            CaptureWaterCameraSettings();
        }

        // The blend moves at 1 / immersionFadeDuration per second, so with the default 0.45 s the
        // effect goes from none to full in 0.45 s.
        immersionBlend = Mathf.MoveTowards(
            immersionBlend,
            insideWater ? 1f : 0f,
            dt / Mathf.Max(0.01f, immersionFadeDuration));
        immersionVolume.weight = immersionBlend;

        // Distortion wobbles between 0.01 and 0.04 around 0.025, one cycle about every 7.9 s (2π /
        // 0.8).
        immersionPhase += dt;
        waterDistortion.intensity.value =
            0.025f + Mathf.Sin(immersionPhase * 0.8f) * 0.015f;

        // Once fully faded out the camera gets its original settings back; the volume is kept for
        // the next dive.
        if (immersionBlend == 0f)
        {
            RestoreWaterCameraSettings();
        }
    }

    /// <summary>
    /// Makes a global volume with priority 1000, ranking it above volumes of lower priority,
    /// starting at weight 0. The profile exists only in memory and is hidden, so OnDestroy destroys
    /// it and its components. Each effect is added with overrides off, so only parameters given
    /// Override apply.
    /// </summary>
    private void CreateWaterVisuals()
    {
        immersionCameraData = immersionCamera.GetComponent<UniversalAdditionalCameraData>();
        // Without URP camera data nothing is built and immersionVolume stays null.
        if (immersionCameraData == null) return;

        GameObject volumeObject = new GameObject("Immersion Post Processing");
        volumeObject.transform.SetParent(immersionCamera.transform, false);
        // The volume takes the camera's layer so CaptureWaterCameraSettings can add that layer to
        // the camera's volume mask.
        volumeObject.layer = immersionCamera.gameObject.layer;

        immersionVolume = volumeObject.AddComponent<Volume>();
        immersionVolume.isGlobal = true;
        immersionVolume.priority = 1000f;
        immersionVolume.weight = 0f;

        immersionProfile = ScriptableObject.CreateInstance<VolumeProfile>();
        immersionProfile.name = "Runtime Titan Immersion";
        immersionProfile.hideFlags = HideFlags.HideAndDontSave;
        immersionVolume.profile = immersionProfile;

        ColorAdjustments color = immersionProfile.Add<ColorAdjustments>(false);
        color.colorFilter.Override(waterTint);
        color.saturation.Override(-35f);
        color.contrast.Override(-8f);
        color.postExposure.Override(-0.4f);

        Vignette vignette = immersionProfile.Add<Vignette>(false);
        vignette.intensity.Override(0.38f);
        vignette.smoothness.Override(0.85f);
        vignette.color.Override(new Color(0.08f, 0.12f, 0.05f));

        DepthOfField focus = immersionProfile.Add<DepthOfField>(false);
        focus.mode.Override(DepthOfFieldMode.Gaussian);
        focus.gaussianStart.Override(0.5f);
        focus.gaussianEnd.Override(12f);
        focus.gaussianMaxRadius.Override(0.6f);

        ChromaticAberration chromatic = immersionProfile.Add<ChromaticAberration>(false);
        chromatic.intensity.Override(0.1f);

        waterDistortion = immersionProfile.Add<LensDistortion>(false);
        waterDistortion.intensity.Override(0.025f);
        waterDistortion.scale.Override(1.01f);
    }

    /// <summary>
    /// Saves the camera's post-processing flag, depth option and volume mask, then forces
    /// post-processing and the depth texture on for these effects.
    /// </summary>
    private void CaptureWaterCameraSettings()
    {
        originalPostProcessing = immersionCameraData.renderPostProcessing;
        originalDepthOption = immersionCameraData.requiresDepthOption;
        originalVolumeMask = immersionCameraData.volumeLayerMask;

        immersionCameraData.renderPostProcessing = true;
        immersionCameraData.requiresDepthOption = CameraOverrideOption.On;
        // ORs in the volume's layer bit; for layer 8 that adds 1 << 8 = 256.
        immersionCameraData.volumeLayerMask =
            originalVolumeMask.value | (1 << immersionVolume.gameObject.layer);
        cameraSettingsCaptured = true;
    }

    /// <summary>
    /// Can be called repeatedly: it writes back only after a capture, then clears the flag.
    /// </summary>
    private void RestoreWaterCameraSettings()
    {
        if (!cameraSettingsCaptured) return;

        if (immersionCameraData != null)
        {
            immersionCameraData.renderPostProcessing = originalPostProcessing;
            immersionCameraData.requiresDepthOption = originalDepthOption;
            immersionCameraData.volumeLayerMask = originalVolumeMask;
        }

        cameraSettingsCaptured = false;
    }
    private void UpdateLowOxygenWarning(float dt)
    {
        // Both tanks come from Start; before then the warning is skipped.
        if (First == null || Second == null) return;

        // Low when combined oxygen is at or under the threshold, e.g. 35 + 20 = 55 ≤ 60.
        bool low = First.GetValue() + Second.GetValue() <= lowOxygenThreshold;
        if (low && oxygenWarningCanvas == null)
        {
            CreateOxygenWarning();
        }

        // On the first low frame the phase restarts, so the pulse begins at its dimmest (cosine of
        // 0 gives pulse 0).
        if (low && !lowOxygenActive)
        {
            oxygenWarningPhase = 0f;
        }
        lowOxygenActive = low;

        // Затухание существенно короче медленного пульса предупреждения.
        oxygenWarningBlend = Mathf.MoveTowards(
            oxygenWarningBlend, low ? 1f : 0f, dt / 0.4f);
        oxygenWarningPhase += dt;
        // The pulse runs from 0 to 1 and back every 3 seconds.
        float pulse = 0.5f - 0.5f * Mathf.Cos(oxygenWarningPhase * Mathf.PI * 2f / 3f);

        if (oxygenVignette != null)
        {
            // Vignette alpha swings between 0.18 and 0.38 with the pulse, scaled by the fade
            // blend.
            oxygenVignette.color = new Color(
                0.80f, 0.015f, 0.020f,
                oxygenWarningBlend * (0.18f + pulse * 0.20f));
        }

        if (criticalOxygenLabel != null)
        {
            // Label alpha swings between 0.75 and 1, scaled by the blend.
            criticalOxygenLabel.alpha = oxygenWarningBlend * (0.75f + pulse * 0.25f);
        }

        if (sirenAudio != null)
        {
            sirenAudio.volume = sirenVolume * oxygenWarningBlend;
            if (low && !sirenAudio.isPlaying) sirenAudio.Play();
            // The siren keeps playing during the fade-out and stops only once the blend reaches 0.
            if (!low && oxygenWarningBlend == 0f) sirenAudio.Stop();
        }
    }

    /// <summary>
    /// Built once, on the first low frame: an overlay canvas at sorting order 10 with a full-screen
    /// image using a generated edge texture, plus the siren and the message label.
    /// </summary>
    private void CreateOxygenWarning()
    {
        oxygenWarningCanvas = new GameObject(
            "Low Oxygen Warning", typeof(RectTransform), typeof(Canvas));
        oxygenWarningCanvas.transform.SetParent(transform, false);

        Canvas canvas = oxygenWarningCanvas.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 10;

        GameObject imageObject = new GameObject(
            "Red Vignette", typeof(RectTransform), typeof(RawImage));
        imageObject.transform.SetParent(canvas.transform, false);

        RectTransform rect = imageObject.GetComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        // Stretched anchors with zero offsets make the image fill the whole canvas.
        rect.offsetMin = rect.offsetMax = Vector2.zero;

        oxygenVignette = imageObject.GetComponent<RawImage>();
        // Not a raycast target, so it does not block clicks on UI below.
        oxygenVignette.raycastTarget = false;
        oxygenVignette.color = Color.clear;

        const int size = 256;
        oxygenVignetteTexture = new Texture2D(
            size, size, TextureFormat.RGBA32, false);
        oxygenVignetteTexture.name = "Runtime Oxygen Vignette";
        oxygenVignetteTexture.hideFlags = HideFlags.HideAndDontSave;
        oxygenVignetteTexture.wrapMode = TextureWrapMode.Clamp;

        Color32[] vignettePixels = new Color32[size * size];
        // Alpha grows with distance from the texture center: r is 0 at the center, 1 at edge
        // midpoints and about 1.41 at corners. It stays 0 up to r 0.45 and is full from 1.35,
        // eased by SmoothStep; r 0.9 maps to 0.5.
        for (int x = 0; x < size; x++)
        {
            for (int y = 0; y < size; y++)
            {
                float ny = y * 2f / (size - 1) - 1f;
                float nx = x * 2f / (size - 1) - 1f;
                float r = Mathf.Sqrt(ny * ny + nx * nx);
                float alpha = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.45f, 1.35f, r));

                // The pattern depends only on distance, so swapping x and y in this index gives
                // the same texture.
                vignettePixels[x * size + y] = new Color32(
                    255, 255, 255, (byte)(alpha * 255f));
            }
        }

        oxygenVignetteTexture.SetPixels32(vignettePixels);
        // Uploads the pixels and drops the CPU-side copy, so the texture can no longer be read or
        // edited.
        oxygenVignetteTexture.Apply(false, true);
        oxygenVignette.texture = oxygenVignetteTexture;

        // Without a siren clip sirenAudio stays null and the warning is silent.
        if (lowOxygenSiren != null)
        {
            sirenAudio = CreateEffectAudio(
                "Low Oxygen Siren", lowOxygenSiren, warningMixer, true, 1600f);
        }

        CreateOxygenWarningLabel();
    }

    private void CreateOxygenWarningLabel()
    {
        // Searched including inactive canvases; the first one named GUI is kept.
        if (warningGuiCanvas == null)
        {
            Canvas[] canvases = FindObjectsOfType<Canvas>(true);
            foreach (Canvas canvas in canvases)
            {
                if (canvas.name == "GUI")
                {
                    warningGuiCanvas = canvas;
                    break;
                }
            }
        }
        // Without a GUI canvas no label is made; the warning code checks for a null label.
        if (warningGuiCanvas == null) return;

        GameObject labelObject = new GameObject(
            "Critical Oxygen Message", typeof(RectTransform), typeof(TextMeshProUGUI));
        labelObject.transform.SetParent(warningGuiCanvas.transform, false);

        RectTransform labelRect = labelObject.GetComponent<RectTransform>();
        labelRect.anchorMin = new Vector2(0.1f, 0.5f);
        labelRect.anchorMax = new Vector2(0.9f, 0.5f);
        labelRect.pivot = new Vector2(0.5f, 0.5f);
        labelRect.anchoredPosition = Vector2.zero;
        labelRect.sizeDelta = new Vector2(0f, 90f);

        criticalOxygenLabel = labelObject.GetComponent<TextMeshProUGUI>();
        // Borrows the font of the first other text on that canvas that has one; otherwise the
        // default font stays.
        foreach (TMP_Text existing in warningGuiCanvas.GetComponentsInChildren<TMP_Text>(true))
        {
            if (existing != criticalOxygenLabel && existing.font != null)
            {
                criticalOxygenLabel.font = existing.font;
                break;
            }
        }

        criticalOxygenLabel.text = "Критический уровень кислорода";
        criticalOxygenLabel.alignment = TextAlignmentOptions.Center;
        criticalOxygenLabel.fontStyle = FontStyles.Bold;
        criticalOxygenLabel.fontSize = 34f;
        criticalOxygenLabel.enableAutoSizing = true;
        criticalOxygenLabel.fontSizeMin = 22f;
        criticalOxygenLabel.fontSizeMax = 40f;
        // Starts fully transparent; UpdateLowOxygenWarning sets alpha each frame.
        criticalOxygenLabel.color = new Color(0.95f, 0.18f, 0.15f, 0f);
        criticalOxygenLabel.raycastTarget = false;
    }

    /// <summary>
    /// Silences and hides every effect and hands the camera settings back; waterTriggerCount and
    /// the built objects are kept so OnEnable can resume.
    /// </summary>
    private void OnDisable()
    {
        if (splashAudio != null) splashAudio.Stop();
        if (underwaterAudio != null) underwaterAudio.Stop();
        immersionBlend = 0f;
        if (immersionVolume != null) immersionVolume.weight = 0f;
        RestoreWaterCameraSettings();
        if (sirenAudio != null) sirenAudio.Stop();
        if (oxygenWarningCanvas != null) oxygenWarningCanvas.SetActive(false);
        if (oxygenVignette != null) oxygenVignette.color = Color.clear;
        if (criticalOxygenLabel != null) criticalOxygenLabel.alpha = 0f;
        oxygenWarningBlend = 0f;
        lowOxygenActive = false;
    }

    private void OnEnable()
    {
        // Resumes the ambience if still inside water, at the volume it had when stopped.
        if (waterTriggerCount > 0 && underwaterAudio != null)
        {
            underwaterAudio.Play();
        }
        if (oxygenWarningCanvas != null) oxygenWarningCanvas.SetActive(true);
    }

    /// <summary>
    /// Destroys what was built at runtime; the components added to the profile are destroyed one by
    /// one before the profile itself.
    /// </summary>
    private void OnDestroy()
    {
        RestoreWaterCameraSettings();
        if (oxygenWarningCanvas != null) CoreUtils.Destroy(oxygenWarningCanvas);
        if (oxygenVignetteTexture != null) CoreUtils.Destroy(oxygenVignetteTexture);
        if (criticalOxygenLabel != null) CoreUtils.Destroy(criticalOxygenLabel.gameObject);
        if (immersionVolume != null)
        {
            CoreUtils.Destroy(immersionVolume.gameObject);
        }

        if (immersionProfile != null)
        {
            foreach (VolumeComponent component in immersionProfile.components)
            {
                CoreUtils.Destroy(component);
            }

            CoreUtils.Destroy(immersionProfile);
        }
    }

    public void AddDeadTimer(int i)
    {
        // Callers add and subtract amounts; the health drain stops only once the total returns to
        // 0.
        deadDamaged += i;
    }
}
