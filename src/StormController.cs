/*
 * Runs one scene-wide sand storm. StartStorm records the fog, ambient volume and directional light
 * intensity, then forces fog on. Update ramps each of them toward storm values on its own clock,
 * drains player hp and fades the warning overlay. LateUpdate keeps the generated particle rig on
 * the tracked centre. StopStorm, also run from OnDisable, restores only what was recorded and
 * clears the particles. WindVelocity is nonzero only during an active storm on an enabled
 * component, while ItemWindAcceleration always returns its field.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

// Автономный контроллер песчаной бури. Центр визуальных эффектов следует
// за игроком или, если его нет, за камерой.

[DisallowMultipleComponent]
public class StormController : MonoBehaviour
{
    /// <summary>
    /// Set by the first controller to wake; any later one logs a warning and disables itself.
    /// </summary>
    public static StormController Instance { get; private set; }
    public bool IsStormActive { get; private set; }
    /// <summary>
    /// Wind runs along world X only: with windSpeedX 0.6 this is (0.6, 0, 0) during a storm and
    /// zero otherwise.
    /// </summary>
    public Vector3 WindVelocity => IsStormActive && isActiveAndEnabled
        ? Vector3.right * windSpeedX
        : Vector3.zero;
    public float ItemWindAcceleration => itemWindAcceleration;

    [Header("Ссылки")]
    [SerializeField] Camera playerCamera;
    [SerializeField] AudioSource embient;
    [Header("Предупреждение о буре")]
    [SerializeField] CanvasGroup stormWarning;
    /// <summary>
    /// The warning stays fully opaque for this many seconds and then fades over
    /// warningFadeDuration.
    /// </summary>
    [SerializeField, Min(0f)] float warningHoldDuration = 2f;
    [SerializeField, Min(0.01f)] float warningFadeDuration = 3f;
    [Header("Урон и ветер")]
    [SerializeField, Min(0f)] float damagePerSecond = 0.3f;
    [Tooltip("Скорость по мировой оси X. Отрицательное значение меняет направление.")]
    [SerializeField] float windSpeedX = 0.6f;
    [Tooltip("Ускорение свободных предметов в воздухе до скорости ветра, м/с².")]
    [SerializeField, Min(0f)] float itemWindAcceleration = 2f;
    [Header("Звук")]
    [SerializeField, Range(0f, 1f)] float embientStormVolume = 0.25f;
    [SerializeField, Min(0.01f)] float audioFadeDuration = 5f;
    [Header("Туман")]
    [SerializeField, Min(0f)] float fogStartDensity = 0.01f;
    [SerializeField, Min(0f)] float fogStormDensity = 0.03f;
    [Tooltip("Цвет тумана во время бури. Переход от исходного цвета занимает Fog Fade Duration секунд.")]
    [SerializeField] Color fogStormColor = new Color(0.32f, 0.20f, 0.12f, 1f);
    [SerializeField, Min(0.01f)] float fogFadeDuration = 10f;
    [Header("Освещение во время бури")]
    [SerializeField] Light directionalLight;
    [Tooltip("Интенсивность Directional Light во время бури.")]
    [SerializeField, Min(0f)] float stormLightIntensity = 0.5f;
    [Tooltip("Время плавного затемнения света в секундах.")]
    [SerializeField, Min(0.01f)] float lightFadeDuration = 10f;

    /// <summary>
    /// Each value here is valid only while its capture flag is set, or, for the light, while
    /// capturedLight is non-null. StopStorm uses these flags so that it restores only what
    /// StartStorm really recorded.
    /// </summary>
    float originalVolume;
    float audioElapsed;
    float warningElapsed;
    bool warningVisible;
    float fogElapsed;
    float originalFogDensity;
    Color originalFogColor;
    bool originalFogEnabled;
    bool fogCaptured;
    bool volumeCaptured;
    Light capturedLight;
    float originalLightIntensity;
    float lightElapsed;
    /// <summary>
    /// The visuals are built on the first StartStorm that has a camera. Later storms reuse them,
    /// and StopStorm hides them rather than destroying them.
    /// </summary>
    GameObject visualRoot;
    Transform stormCenter;
    ParticleSystem dust, sandStreaks, dustClouds;
    Material dustMaterial;
    Texture2D dustTexture;

    [Header("События")]
    public UnityEvent onStormStarted = new UnityEvent();

    void Awake()
    {
        // The Unity bool check treats a destroyed earlier instance as absent, so it does not block
        // a new controller.
        if (Instance && Instance != this)
        {
            Debug.LogWarning("StormController: another controller already exists.", this);
            enabled = false;
            return;
        }
        Instance = this;
        // Sets the overlay's alpha to 0 before any storm starts.
        HideWarning();
    }

    public void StartStorm()
    {
        // Repeat calls are ignored so the recorded originals are not overwritten with storm
        // values, which StopStorm would then "restore".
        if (IsStormActive || !isActiveAndEnabled) return;

        if (!playerCamera) playerCamera = Camera.main;
        if (!embient)
        {
            // This fallback looks the source up by object name, and only when nothing is assigned
            // in the inspector.
            GameObject embientObject = GameObject.Find("Embient");
            if (embientObject) embient = embientObject.GetComponent<AudioSource>();
        }
        if (embient)
        {
            originalVolume = embient.volume;
            volumeCaptured = true;
        }
        else Debug.LogWarning("StormController: assign the Embient AudioSource.", this);
        audioElapsed = 0f;
        fogElapsed = 0f;
        // These are recorded before the overrides below so that StopStorm can put the scene back.
        originalFogDensity = RenderSettings.fogDensity;
        originalFogColor = RenderSettings.fogColor;
        originalFogEnabled = RenderSettings.fog;
        fogCaptured = true;
        RenderSettings.fog = true;
        // Density starts from fogStartDensity rather than the scene's own value, while the colour
        // ramp starts from the recorded original colour.
        RenderSettings.fogDensity = fogStartDensity;
        BeginLightFade();

        IsStormActive = true;
        // Without a camera no particle rig is built, but the fog, audio, light and damage still
        // run.
        if (!visualRoot && playerCamera) CreateVisuals();
        UpdateVisualPosition();
        if (visualRoot) visualRoot.SetActive(true);
        // With the default curve, progress 0 gives strength 0, so the layers start playing with no
        // emission and thicken as fog progress grows.
        UpdateDustEmission(0f);
        if (dust) dust.Play();
        if (sandStreaks) sandStreaks.Play();
        if (dustClouds) dustClouds.Play();
        ShowWarning();
        onStormStarted.Invoke();
    }

    public void StopStorm()
    {
        // This can run when no storm was ever started, for example from OnDisable, so every
        // restore below is guarded by its flag.
        IsStormActive = false;
        HideWarning();
        fogElapsed = 0f;
        if (dust) dust.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        if (sandStreaks) sandStreaks.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        if (dustClouds) dustClouds.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        if (visualRoot) visualRoot.SetActive(false);
        if (fogCaptured)
        {
            RenderSettings.fogDensity = originalFogDensity;
            RenderSettings.fogColor = originalFogColor;
            RenderSettings.fog = originalFogEnabled;
            fogCaptured = false;
        }
        if (volumeCaptured && embient) embient.volume = originalVolume;
        volumeCaptured = false;
        if (capturedLight) capturedLight.intensity = originalLightIntensity;
        capturedLight = null;
        lightElapsed = 0f;
    }

    void Update()
    {
        // While the game is paused, the ramps, damage and warning fade all freeze.
        if (!IsStormActive || Time.timeScale == 0f) return;
        float dt = Time.deltaTime;
        UpdateWarning(dt);
        OxygenHpController oxygen = OxygenHpController.Instance;
        // hp loses damagePerSecond each second but is clamped to a floor of 10. At 0.3 per second,
        // hp 10.2 after one second becomes max(10, 9.9) = 10, and a value already below 10 is
        // raised to 10.
        if (oxygen && oxygen.isActiveAndEnabled && oxygen.hp != null)
            oxygen.hp.Value = Mathf.Max(10f, oxygen.hp.Value - damagePerSecond * dt);

        audioElapsed += dt;
        // Example: original volume 1, storm volume 0.25, fade 5 s. After 2 s the ratio is 0.4, so
        // the volume is 1 − 0.75·0.4 = 0.7.
        if (volumeCaptured && embient)
            embient.volume = Mathf.Lerp(originalVolume, embientStormVolume,
                Mathf.Clamp01(audioElapsed / Mathf.Max(0.01f, audioFadeDuration)));

        UpdateFogAndDust(dt);
        UpdateStormLight(dt);
    }

    void BeginLightFade()
    {
        if (!directionalLight)
        {
            // The scene's sun is preferred when it belongs to this controller's scene. Otherwise
            // the first directional light found in this scene is used.
            if (RenderSettings.sun && RenderSettings.sun.gameObject.scene == gameObject.scene)
                directionalLight = RenderSettings.sun;
            else
            {
                foreach (Light candidate in Object.FindObjectsOfType<Light>())
                    if (candidate.type == LightType.Directional && candidate.gameObject.scene == gameObject.scene)
                    { directionalLight = candidate; break; }
            }
        }
        // A light assigned in the inspector that is not directional is left untouched, and no
        // light fade runs.
        if (!directionalLight || directionalLight.type != LightType.Directional) return;
        capturedLight = directionalLight;
        originalLightIntensity = capturedLight.intensity;
        lightElapsed = 0f;
    }

    void UpdateStormLight(float dt)
    {
        if (!capturedLight) return;
        lightElapsed += dt;
        // Example: intensity 1, storm intensity 0.5, fade 10 s. At 4 s this gives 1 − 0.5·0.4 =
        // 0.8.
        float progress = Mathf.Clamp01(lightElapsed / Mathf.Max(0.01f, lightFadeDuration));
        capturedLight.intensity = Mathf.Lerp(originalLightIntensity, stormLightIntensity, progress);
    }

    void LateUpdate()
    {
        // This runs in LateUpdate so the rig follows the player after the player has moved this
        // frame.
        if (IsStormActive && Time.timeScale > 0f)
        {
            UpdateVisualPosition();
        }
    }

    void UpdateVisualPosition()
    {
        if (visualRoot && stormCenter) visualRoot.transform.position = stormCenter.position;
    }

    void ShowWarning()
    {
        if (!stormWarning) return;
        warningElapsed = 0f;
        warningVisible = true;
        stormWarning.gameObject.SetActive(true);
        // The overlay is display-only and never takes clicks or raycasts.
        stormWarning.interactable = false;
        stormWarning.blocksRaycasts = false;
        stormWarning.alpha = 1f;
    }

    void UpdateWarning(float dt)
    {
        if (!warningVisible || !stormWarning) return;
        warningElapsed += dt;
        // With a 2 s hold and a 3 s fade, any time before 2 s clamps to 0, which gives alpha 1. At
        // 3.5 s the progress is 0.5, and SmoothStep gives alpha 0.5.
        float fadeProgress = Mathf.Clamp01((warningElapsed - warningHoldDuration) / Mathf.Max(0.01f, warningFadeDuration));
        stormWarning.alpha = 1f - Mathf.SmoothStep(0f, 1f, fadeProgress);
        // Hiding only zeroes the alpha; the overlay's GameObject stays active.
        if (fadeProgress >= 1f) HideWarning();
    }

    void HideWarning()
    {
        warningVisible = false;
        warningElapsed = 0f;
        if (stormWarning) stormWarning.alpha = 0f;
    }

    void UpdateFogAndDust(float dt)
    {
        fogElapsed += dt;
        // This one progress value drives the fog density, the fog colour and the dust emission, so
        // all three reach storm level together.
        float progress = Mathf.Clamp01(fogElapsed / Mathf.Max(0.01f, fogFadeDuration));
        RenderSettings.fogDensity = Mathf.Lerp(fogStartDensity, fogStormDensity, progress);
        RenderSettings.fogColor = Color.Lerp(originalFogColor, fogStormColor, progress);
        UpdateDustEmission(progress);
    }

    void UpdateDustEmission(float progress)
    {
        // A null curve falls back to linear progress, and negative curve output is clamped to 0.
        float strength = Mathf.Max(0f, dustEmissionCurve != null ? dustEmissionCurve.Evaluate(progress) : progress);
        // fogElapsed drives the noise, so gusts change over the storm's time. Perlin output of
        // about 0..1 maps to −0.5..1.5, and with gustStrength 0.65 the gust factor spans roughly
        // 0.675 to 1.975.
        float gust = 1f + (Mathf.PerlinNoise(fogElapsed * 0.6f, 7.3f) * 2f - 0.5f) * gustStrength;
        SetDustLayerIntensity(dust, dustRate * strength * gust, gust);
        SetDustLayerIntensity(sandStreaks, sandStreakRate * strength * gust, gust);
        SetDustLayerIntensity(dustClouds, dustCloudRate * strength * gust, gust);
    }

    void SetDustLayerIntensity(ParticleSystem layer, float rate, float gust)
    {
        if (!layer) return;
        var emission = layer.emission;
        emission.rateOverTime = rate;
        var velocity = layer.velocityOverLifetime;
        // The gust also scales the velocity-over-lifetime speeds, so a gust makes particles both
        // denser and faster.
        velocity.speedModifier = gust;
    }

    void CreateVisuals()
    {
        visualRoot = new GameObject("Storm Visuals");
        // A new GameObject lands in the active scene, so it is moved into this controller's scene.
        UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(visualRoot, gameObject.scene);
        PlayerController player = playerCamera.GetComponentInParent<PlayerController>();
        // The rig follows the PlayerController above the camera if there is one, otherwise the
        // camera itself.
        stormCenter = player ? player.transform : playerCamera.transform;
        visualRoot.transform.SetPositionAndRotation(stormCenter.position, Quaternion.identity);

        dustMaterial = new Material(Resources.Load<Shader>("shaders/StormDust"));
        // Builds a 64×64 soft round sprite. Alpha falls smoothly from the centre to 0 at radius 1
        // in the −1..1 space, so the corners are transparent. Perlin grain scales the alpha
        // between 0.35 and 1.
        dustTexture = new Texture2D(64, 64, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
        Color[] texels = new Color[64 * 64];
        for (int y = 0; y < 64; y++)
            for (int x = 0; x < 64; x++)
            {
                float nx = x / 63f, ny = y / 63f;
                float radius = new Vector2(nx * 2f - 1f, ny * 2f - 1f).magnitude;
                float round = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(1f - radius));
                float grain = Mathf.PerlinNoise(nx * 5f + 4.1f, ny * 5f + 8.7f);
                texels[y * 64 + x] = new Color(1f, 1f, 1f, round * Mathf.Lerp(0.35f, 1f, grain));
            }
        dustTexture.SetPixels(texels);
        // Uploads the texture without mipmaps and marks it non-readable, so its pixels cannot be
        // read or rewritten afterwards.
        dustTexture.Apply(false, true);
        dustMaterial.mainTexture = dustTexture;

        // The arguments are: name, size range, opacity, lifetime range, speed, particle cap and
        // emitter radius.
        dust = CreateDustLayer("Fine Blowing Dust", 0.10f, 0.34f, 0.65f, 1.1f, 1.9f, 18f, 6500, dustRadius);
        sandStreaks = CreateDustLayer("Fast Sand Streaks", 0.065f, 0.19f, 0.9f, 0.55f, 1.25f, 28f, 2200, dustRadius);
        dustClouds = CreateDustLayer("Rolling Dust Clouds", 3f, 9f, 0.38f, 1.8f, 3.2f, 10f, 340, dustCloudRadius);

        // Streak particles are stretched along their velocity so they render as fast lines.
        var streakRenderer = sandStreaks.GetComponent<ParticleSystemRenderer>();
        streakRenderer.renderMode = ParticleSystemRenderMode.Stretch;
        streakRenderer.velocityScale = 0.025f;
        streakRenderer.lengthScale = 2.5f;
        var cloudSize = dustClouds.sizeOverLifetime;
        cloudSize.enabled = true;
        // Each cloud grows from 0.55 to 1.3 times its start size over its life.
        cloudSize.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.55f, 1f, 1.3f));
    }

    ParticleSystem CreateDustLayer(string layerName, float minSize, float maxSize, float opacity, float minLifetime, float maxLifetime, float speed, int maxParticles, float radius)
    {
        GameObject layerObject = new GameObject(layerName);
        layerObject.transform.SetParent(visualRoot.transform, false);
        float directionSign = windSpeedX < 0f ? -1f : 1f;
        // Each emitter is placed upwind so its particles drift across the centre. For fine dust
        // with speed 18, lifetimes summing to 3 and positive wind, the local X is −18·3·0.18 =
        // −9.72.
        layerObject.transform.localPosition = Vector3.left * directionSign * speed * (minLifetime + maxLifetime) * 0.18f;
        ParticleSystem layer = layerObject.AddComponent<ParticleSystem>();
        // The system is stopped and cleared at once so it stays idle until StartStorm plays it.
        layer.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        var main = layer.main;
        main.playOnAwake = false;
        main.loop = true;
        // World simulation leaves particles in place as the rig moves with the player.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.startLifetime = new ParticleSystem.MinMaxCurve(minLifetime, maxLifetime);
        // Start speed is 0 because all motion comes from the velocity-over-lifetime module below.
        main.startSpeed = 0f;
        main.startSize = new ParticleSystem.MinMaxCurve(minSize, maxSize);
        main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
        Color shadow = Color.Lerp(dustColor, new Color(0.12f, 0.08f, 0.04f), 0.25f);
        Color sunlit = Color.Lerp(dustColor, new Color(0.82f, 0.68f, 0.44f), 0.6f);
        // Both tints share the alpha dustColor.a·opacity. For fine dust that is 0.78·0.65 ≈ 0.51.
        shadow.a = dustColor.a * opacity; sunlit.a = dustColor.a * opacity;
        main.startColor = new ParticleSystem.MinMaxGradient(shadow, sunlit);
        main.maxParticles = maxParticles;
        main.useUnscaledTime = false; main.cullingMode = ParticleSystemCullingMode.AlwaysSimulate;
        var shape = layer.shape;
        shape.shapeType = ParticleSystemShapeType.Sphere; shape.radius = radius; shape.radiusThickness = 1f;
        var motion = layer.velocityOverLifetime;
        motion.enabled = true; motion.space = ParticleSystemSimulationSpace.World;
        float streamwiseA = speed * 0.65f * directionSign, streamwiseB = speed * 1.25f * directionSign;
        // The range runs from 0.65 to 1.25 times the layer speed, and only the sign of windSpeedX
        // is used. Min/Max keep the bounds ordered when the sign flips: speed 18 with sign −1
        // gives −22.5..−11.7.
        motion.x = new ParticleSystem.MinMaxCurve(Mathf.Min(streamwiseA, streamwiseB), Mathf.Max(streamwiseA, streamwiseB));
        // The vertical drift is biased downward, from −2.2 to 0.8.
        motion.y = new ParticleSystem.MinMaxCurve(-2.2f, 0.8f);
        motion.z = new ParticleSystem.MinMaxCurve(-speed * 0.15f, speed * 0.15f);
        var noise = layer.noise;
        noise.enabled = true; noise.quality = ParticleSystemNoiseQuality.Medium;
        noise.strength = speed * 0.08f; noise.frequency = 0.35f; noise.scrollSpeed = 0.65f; noise.damping = true;
        var turbulence = layer.rotationOverLifetime;
        turbulence.enabled = true; turbulence.z = new ParticleSystem.MinMaxCurve(-1.3f, 1.3f);
        // Emission stays at zero until UpdateDustEmission sets the rate each frame.
        var emission = layer.emission; emission.rateOverTime = 0f;
        var appearance = layer.colorOverLifetime;
        // Particles fade in over the first 15% of their life and fade out over the last 35%.
        appearance.enabled = true; appearance.color = new ParticleSystem.MinMaxGradient(new Gradient
        {
            colorKeys = new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
            alphaKeys = new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.15f), new GradientAlphaKey(1f, 0.65f), new GradientAlphaKey(0f, 1f) }
        });
        var renderer = layer.GetComponent<ParticleSystemRenderer>();
        // Caps the on-screen size of each particle, which also limits the large cloud sprites.
        renderer.sharedMaterial = dustMaterial; renderer.maxParticleSize = 0.35f;
        return layer;
    }

    /// <summary>
    /// Disabling the component ends the storm and restores the recorded scene settings.
    /// </summary>
    void OnDisable() => StopStorm();
    void OnDestroy()
    {
        if (Instance == this) Instance = null;
        // The rig, material and texture are all created at runtime, so they are destroyed here
        // explicitly.
        if (visualRoot) Destroy(visualRoot);
        if (dustMaterial) Destroy(dustMaterial);
        if (dustTexture) Destroy(dustTexture);
    }

    [Header("Частицы пыли")]
    [SerializeField] Color dustColor = new Color(0.55f, 0.43f, 0.26f, 0.78f);
    /// <summary>
    /// These base rates are multiplied by the curve strength and the gust factor each frame.
    /// </summary>
    [SerializeField, Min(0f)] float dustRate = 1600f;
    [SerializeField, Min(0f)] float sandStreakRate = 500f;
    [SerializeField, Min(0f)] float dustCloudRate = 50f;
    /// <summary>
    /// 0 gives steady emission; 1 gives the widest gust swing.
    /// </summary>
    [SerializeField, Range(0f, 1f)] float gustStrength = 0.65f;
    /// <summary>
    /// This radius is used for both the fine dust and the sand streak emitters.
    /// </summary>
    [Tooltip("Радиус мелкой пыли вокруг игрока во всех направлениях.")]
    [SerializeField, Min(1f)] float dustRadius = 14f;
    /// <summary>
    /// The clouds use a larger sphere so they surround the player at a distance.
    /// </summary>
    [Tooltip("Радиус крупных клубов пыли в мировом пространстве.")]
    [SerializeField, Min(1f)] float dustCloudRadius = 28f;
    // X: 0–1 на протяжении Fog Fade Duration. Y: множитель Dust Rate.
    [Tooltip("X: начало бури от 0 до 1 за Fog Fade Duration секунд. Y: множитель Dust Rate.")]
    [SerializeField] AnimationCurve dustEmissionCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
}
