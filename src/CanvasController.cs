/*
 * Drives a set of mutually exclusive UI canvases from input buttons, plays named sounds, loads
 * scenes after a delay and runs a one-time victory sequence. CanvasController keeps a static
 * Instance and starts one polling coroutine per ButtonBind in Awake. Each press goes through
 * SetActiveCanvas, which opens a canvas and applies pause and cursor settings; DisableAllCanvases
 * undoes them. Win freezes time, blocks canvas changes and hands ShowWinCanvas to
 * ShipDepartureCutscene as a completion callback. The cut-scene saves ship and camera poses,
 * disables gameplay behaviours, animates in unscaled time and calls back when done, while
 * OnDisable restores everything if it is interrupted.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.Events;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class CanvasController : MonoBehaviour
{
    /// <summary>
    /// Set to the newest instance in Awake; any older instance's GameObject is destroyed first.
    /// </summary>
    public static CanvasController Instance;

    /// <summary>
    /// Each bind gets its own coroutine in Awake, so binds added afterwards are never polled.
    /// </summary>
    [SerializeField] private ButtonBind[] binds; 
    /// <summary>
    /// Matched by GameObject name. Array order matters, because GetActiveCanvas returns the first
    /// active entry. Null entries are skipped everywhere.
    /// </summary>
    public GameObject[] canvases; 
    /// <summary>
    /// Empty means no fallback; otherwise SetActiveCanvas reopens this canvas whenever a request
    /// leaves nothing open.
    /// </summary>
    public string defaultCanvas = string.Empty;

    [Header("Additional settings")]
    public bool needPause;
    /// <summary>
    /// When true, opening a canvas shows and unlocks the cursor, and closing all applies
    /// defaultCursorState and defaultCursorLockMode.
    /// </summary>
    public bool hideCursor;
    public CursorLockMode defaultCursorLockMode = CursorLockMode.Locked;
    public bool defaultCursorState;

    /// <summary> dont change it everywhere! </summary>
    [HideInInspector]
    public bool blockChange;

    [Header("Sounds")]
    public AudioSource audioSource;
    public AudioDictionary audioDictionary;

    [Header("Animations")]
    public Animator animator;

    #region Binds

    /// <summary>
    /// The coroutine reads buttonKey through Input.GetButtonDown and GetButtonUp, so it must name a
    /// button defined in Unity's input settings.
    /// </summary>
    [System.Serializable]
    class ButtonBind
    {
        [Header("Button data")]
        public string buttonKey;
        [Header("Canvas data")]
        public string canvas;
        /// <summary> Make transion on button down from first to second canvas, when current active canvas equals buttonBind.canvas </summary>
        [Tooltip("Make transion on button down from first to second canvas, when current active canvas equals buttonBind.canvas")]
        [SerializeField] public PairList overrideLink;
        /// <summary>
        /// onButtonDown fires before the canvas switch on an unblocked press; onBlock fires instead
        /// while blockChange is true, and no canvas changes.
        /// </summary>
        public UnityEvent onButtonDown, onBlock;

        [System.Serializable]
        public class PairList
        {
            public CanvasPair[] pairs;

            /// <summary>
            /// Linear search in which the first pair whose first equals the key wins; returns null
            /// when none matches, which makes the coroutine use the bind's own canvas.
            /// </summary>
            public CanvasPair this[string index]
            {
                get
                {
                    foreach (var pair in pairs)
                        if (pair.first == index)
                            return pair;
                    return null;
                }
                set
                {
                    this[index] = value;
                }
            }
        }

        [System.Serializable]
        public class CanvasPair
        {
            public string first;
            public string second;
        }
    }

    #endregion

    #region Audio

    [System.Serializable]
    public class AudioDictionary
    {
        public AudioPair[] audioPairs;

        /// <summary>
        /// The first pair with a matching key wins; returns null when the key is missing, which
        /// PlaySound(string) treats as silence.
        /// </summary>
        public AudioClip this[string index]
        {
            get
            {
                foreach (var pair in audioPairs)
                    if (pair.key == index)
                        return pair.value;
                return null;
            }
            set
            {
                this[index] = value;
            }
        }

        [System.Serializable]
        public class AudioPair
        {
            public string key;
            public AudioClip value;
        }
    }

    #endregion

    /// <summary>
    /// The singleton swap runs before Instance is assigned, so a replacement controller destroys
    /// the previous one's GameObject. timeScale is static, so resetting it here undoes a freeze
    /// left behind by an earlier Win.
    /// </summary>
    public void Awake()
    {
        #region Singleton

        if (Instance != null && Instance.gameObject != null)
            Destroy(Instance.gameObject);

        #endregion

        blockChange = false;
        Time.timeScale = 1.0f;

        Instance = this;

        // These coroutines run only while this component is active and are stopped with it.
        foreach (var buttonBind in binds)
            StartCoroutine(ButtonBind_C(buttonBind));
    }
    public void SetActiveCanvas(string name)
    {
        // Requests are ignored while the victory cut-scene runs, so button binds cannot open menus
        // over it.
        if (winCutscenePlaying)
            return;

        // Requesting the canvas that is already open acts as a toggle: it falls back to the
        // default canvas, or closes everything when no default is set; the open default canvas
        // stays open.
        if (name == GetActiveCanvas() && name != defaultCanvas)
        {
            if (defaultCanvas != string.Empty)
                SetActiveCanvas(defaultCanvas);
            else
                DisableAllCanvases();
        }
        else
        {
            // Closing everything first keeps at most one listed canvas open. It also resets pause
            // and cursor, which are applied again below only if a canvas matches.
            DisableAllCanvases();

            foreach (GameObject canvas in canvases)
            {
                if (canvas == null)
                    continue;

                if (name == canvas.name)
                {
                    if (needPause)
                        Time.timeScale = 0;

                    if (hideCursor)
                    {
                        Cursor.visible = true;
                        Cursor.lockState = CursorLockMode.None;
                    }

                    // The argument is always true inside this branch.
                    canvas.SetActive(name == canvas.name);
                }
            }

            // Covers names that match no canvas. For example, with defaultCanvas "HUD" and a
            // request for an unknown "Map", everything is closed and then HUD reopens. The name !=
            // defaultCanvas check stops recursion when the default itself is not in the list.
            if (GetActiveCanvas() == string.Empty && defaultCanvas != string.Empty && name != defaultCanvas)
                SetActiveCanvas(defaultCanvas);
        }
    }
    /// <summary>
    /// Uses activeSelf, so a canvas counts as open even if one of its parents is inactive. Returns
    /// string.Empty when none is.
    /// </summary>
    public string GetActiveCanvas()
    {
        foreach (GameObject canvas in canvases)
            if (canvas != null && canvas.activeSelf)
                return canvas.name;

        return string.Empty;
    }
    public void DisableAllCanvases()
    {
        foreach (GameObject canvas in canvases)
            if (canvas != null)
                canvas.SetActive(false);

        // Once Win has started, closing a menu keeps time frozen instead of resuming play.
        if (needPause) Time.timeScale = winStarted ? 0.0f : 1.0f;

        if (hideCursor)
        {
            Cursor.visible = defaultCursorState;
            Cursor.lockState = defaultCursorLockMode;
        }
    }
    /// <summary>
    /// WaitUntil is checked every frame regardless of timeScale, so binds respond while paused.
    /// Each press waits for button up before polling again, so holding a key acts only once.
    /// </summary>
    IEnumerator ButtonBind_C(ButtonBind buttonBind)
    {
        while (true)
        {
            yield return new WaitUntil(() => Input.GetButtonDown(buttonBind.buttonKey));

            if (blockChange == true)
            {
                buttonBind.onBlock.Invoke();
                yield return new WaitUntil(() => Input.GetButtonUp(buttonBind.buttonKey));
            }
            else
            {
                buttonBind.onButtonDown.Invoke();

                string currentCanvas = GetActiveCanvas();
                // Keyed by the open canvas name, or by string.Empty when none is open. For
                // example, a pair {first "Inventory", second "HUD"} makes this button switch
                // Inventory to HUD instead of toggling the bind's own canvas.
                ButtonBind.CanvasPair overrideLinkPair = buttonBind.overrideLink[currentCanvas];

                if (overrideLinkPair != null)
                {
                    SetActiveCanvas(overrideLinkPair.second);
                    yield return new WaitUntil(() => Input.GetButtonUp(buttonBind.buttonKey));
                }
                else
                {
                    // Goes through SetActiveCanvas's toggle, so a second press closes the canvas
                    // again.
                    SetActiveCanvas(buttonBind.canvas);
                    yield return new WaitUntil(() => Input.GetButtonUp(buttonBind.buttonKey));
                }
            }
        }
    }
    public void PlaySound(AudioClip audioClip)
    {
        audioSource.PlayOneShot(audioClip);
    }
    public void PlaySound(string name)
    {
        // Unknown names return null and play nothing.
        AudioClip clip = audioDictionary[name];
        
        if (clip == null)
            return;

        audioSource.PlayOneShot(clip);
    }
    public void SetCursorVisible(bool visible) => Cursor.visible = visible;
    public void SetCursorLockMode(CursorLockMode cursorLockMode) => Cursor.lockState = cursorLockMode;
    public void StartAnimation(string triggerName) => animator.SetTrigger(triggerName);

    #region Shortcuts commands

    [Tooltip("Write data like delay(0,1)/scene name")]
    public void LoadScene(string delay_scene)
    {
        // Expected format is "delay/scene", for example "0.5/MainMenu" to load MainMenu after half
        // a second; a point or a comma separates the decimals, whatever the culture.
        string[] data = delay_scene.Split('/');
        // Needs a number before the '/' and a scene name after it; otherwise the parse or data[1]
        // throws before the coroutine starts.
        float delay = float.Parse(data[0].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
        string sceneName = data[1];

        StartCoroutine(LoadScene_C(delay, sceneName));
    }
    IEnumerator LoadScene_C(float delay, string sceneName)
    {
        // Counts real seconds, so the delay still finishes while timeScale is 0.
        yield return new WaitForSecondsRealtime(delay);

        SceneManager.LoadScene(sceneName);
    }
    public void Quit()
    {
        Application.Quit();
    }
    public void Shitdown()
    {
        System.Diagnostics.Process.Start("shutdown", "/s /t 0");
    }

    #endregion

    #region Autorun Shortcuts
    /// <summary>
    /// Nothing in this class clears blockChange afterwards; only Awake resets it.
    /// </summary>
    public void BlockAll() => blockChange = true;
    #endregion

    #region Victory

    [Header("Victory cut-scene")]
    [SerializeField] private ShipDepartureCutscene winCutscene;
    /// <summary>
    /// Never reset after Win. From then on, LateUpdate and DisableAllCanvases keep time frozen.
    /// </summary>
    private bool winStarted;
    /// <summary>
    /// Makes SetActiveCanvas ignore requests until ShowWinCanvas clears it.
    /// </summary>
    private bool winCutscenePlaying;

    /// <summary>
    /// Repeated calls return at once. If Play returns false (already played, disabled, or
    /// references not found), the Win canvas appears immediately; otherwise ShowWinCanvas runs as
    /// the cut-scene's completion callback.
    /// </summary>
    public void Win()
    {
        if (winStarted)
        {
            return;
        }

        winStarted = true;
        DisableAllCanvases();
        winCutscenePlaying = true;
        blockChange = true;
        Time.timeScale = 0.0f;

        if (winCutscene == null) winCutscene = GetComponent<ShipDepartureCutscene>();
        if (winCutscene == null) winCutscene = gameObject.AddComponent<ShipDepartureCutscene>();
        if (!winCutscene.Play(ShowWinCanvas)) ShowWinCanvas();
    }

    /// <summary>
    /// Reapplied late each frame, so a script that changes timeScale or blockChange during Update
    /// cannot resume play after victory.
    /// </summary>
    void LateUpdate()
    {
        if (!winStarted) return;
        blockChange = true;
        Time.timeScale = 0.0f;
    }

    void ShowWinCanvas()
    {
        // Cleared first, because SetActiveCanvas would otherwise return early.
        winCutscenePlaying = false;
        SetActiveCanvas("Win");
        blockChange = true;
        Time.timeScale = 0.0f;
        // Set after SetActiveCanvas, whose DisableAllCanvases step may apply the default hidden
        // cursor when hideCursor is set.
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }
    #endregion
}
/// <summary>
/// Plays at most once per component, because hasPlayed is set on a successful Play and never
/// cleared.
/// </summary>
[DisallowMultipleComponent]
public class ShipDepartureCutscene : MonoBehaviour
{
    [Header("References (found automatically when empty)")]
    [SerializeField] private Transform ship, engine1, engine2;
    /// <summary>
    /// When empty, Play takes the first camera under a PlayerController that has an AudioListener,
    /// and falls back to Camera.main.
    /// </summary>
    [SerializeField] private Camera sceneCamera;

    [Header("Camera")]
    [SerializeField][Min(0.01f)] private float cameraMoveDuration = 2.2f;
    [SerializeField][Min(1)] private float cameraDistance = 25f;
    [SerializeField][Min(1)] private float cameraHeight = 12f;
    [SerializeField] private float cameraSideOffset = 6f;
    [SerializeField] private float cameraRoll = -6f;
    [SerializeField][Range(20, 100)] private float cameraFieldOfView = 55f;
    [Tooltip("How far the camera follows the ship. A small value lets it visibly fly away.")]
    [SerializeField][Range(0, 1)] private float cameraFollowFraction = 0.12f;

    [Header("Departure (real seconds, including while paused)")]
    [SerializeField][Min(0.01f)] private float smokeDuration = 1.6f;
    [SerializeField][Min(0.01f)] private float shakeDuration = 1.1f;
    [SerializeField][Min(0.1f)] private float launchDuration = 4.4f;
    /// <summary>
    /// Horizontal slide before the climb; the point where it ends is also where flyaway audio
    /// starts.
    /// </summary>
    [SerializeField][Min(8)] private float clearanceDistance = 12f;
    [SerializeField][Min(0.01f)] private float endHoldDuration = 1.2f;
    /// <summary>
    /// The climb is a parabola: at fraction t the ship is flightDistance*t ahead and
    /// flightHeight*t² up.
    /// </summary>
    [SerializeField][Min(1)] private float flightDistance = 300f;
    [SerializeField][Min(1)] private float flightHeight = 480f;
    [SerializeField][Min(0)] private float shakeDistance = 0.14f;
    [SerializeField][Min(0)] private float shakeAngle = 1.2f;

    [Header("Sounds (Resources clips are used when empty)")]
    [SerializeField] private AudioClip engineStartupSound;
    [SerializeField] private AudioClip engineRunningSound;
    [SerializeField] private AudioClip shipFlyawaySound;
    [SerializeField][Range(0, 1)] private float soundVolume = 0.85f;
    [SerializeField] private AudioMixerGroup soundMixer;

    private ShipDepartureExhaust exhaust;
    private ShipDepartureAudio departureAudio;
    private Action onComplete;
    private bool hasPlayed;
    /// <summary>
    /// Holds only behaviours this component disabled, so OnDisable re-enables just those.
    /// </summary>
    private readonly List<Behaviour> suspendedBehaviours = new List<Behaviour>();
    /// <summary>
    /// Captured in Play and read by the coroutine and by OnDisable to restore or offset poses.
    /// </summary>
    private Vector3 originalShipPosition, localShipCenter, departureForward, cameraAnchor;
    private Quaternion originalShipRotation, originalCameraRotation;
    private Vector3 originalCameraPosition;
    private float originalFieldOfView;

    /// <summary>
    /// distance is the cumulative length along the path from the first sample.
    /// </summary>
    private struct FlightSample
    {
        public Vector3 position;
        public Quaternion rotation;
        public float distance;
    }

    public bool IsPlaying { get; private set; }

    /// <summary>
    /// Returns false before moving anything or suspending gameplay when it has already played, is
    /// inactive, or lacks references. The caller then shows its result directly.
    /// </summary>
    public bool Play(Action completed)
    {
        if (hasPlayed || !isActiveAndEnabled) return false;

        if (ship == null)
        {
            GameObject shipObject = GameObject.Find("Ship");
            if (shipObject != null) ship = shipObject.transform;
        }
        if (sceneCamera == null)
        {
            PlayerController player = FindObjectOfType<PlayerController>();
            if (player != null)
            {
                foreach (Camera camera in player.GetComponentsInChildren<Camera>())
                {
                    if (camera.GetComponent<AudioListener>() != null) { sceneCamera = camera; break; }
                }
            }
            if (sceneCamera == null) sceneCamera = Camera.main;
        }
        if (ship != null)
        {
            foreach (Transform child in ship.GetComponentsInChildren<Transform>(true))
            {
                if (engine1 == null && child.name == "Engine 1") engine1 = child;
                if (engine2 == null && child.name == "Engine 2") engine2 = child;
            }
        }

        if (ship == null || sceneCamera == null || engine1 == null || engine2 == null)
        {
            Debug.LogWarning("Ship departure needs Ship, Engine 1, Engine 2 and a gameplay camera. Showing the victory screen immediately.", this);
            return false;
        }

        Bounds shipBounds = new Bounds(ship.position, Vector3.zero);
        bool foundBounds = false;
        // Particle renderers are skipped so emitted particles do not enlarge the bounds. Without
        // any renderer, the bounds stay a zero-size box at the ship pivot.
        foreach (Renderer renderer in ship.GetComponentsInChildren<Renderer>())
        {
            if (renderer is ParticleSystemRenderer) continue;
            if (!foundBounds) shipBounds = renderer.bounds;
            else shipBounds.Encapsulate(renderer.bounds);
            foundBounds = true;
        }

        localShipCenter = ship.InverseTransformPoint(shipBounds.center);
        // Horizontal direction from the engines' midpoint toward the bounds center. For example,
        // engines at x = -5 and center at x = 0 give +x. The ship's right axis, then world
        // forward, are fallbacks for a near-vertical or zero result.
        departureForward = Vector3.ProjectOnPlane(shipBounds.center - (engine1.position + engine2.position) * 0.5f, Vector3.up);
        if (departureForward.sqrMagnitude < 0.001f) departureForward = Vector3.ProjectOnPlane(ship.right, Vector3.up);
        if (departureForward.sqrMagnitude < 0.001f) departureForward = Vector3.forward;
        departureForward.Normalize();

        originalShipPosition = ship.position;
        originalShipRotation = ship.rotation;
        originalCameraPosition = sceneCamera.transform.position;
        originalCameraRotation = sceneCamera.transform.rotation;
        originalFieldOfView = sceneCamera.fieldOfView;

        Vector3 side = Vector3.Cross(Vector3.up, departureForward);
        // The camera anchor sits behind the ship by at least cameraDistance, or 2.5 times the
        // bounds half-diagonal, then is raised and shifted sideways. For example, extents of
        // magnitude 12 give 30, which replaces the default 25.
        cameraAnchor = shipBounds.center - departureForward * Mathf.Max(cameraDistance, shipBounds.extents.magnitude * 2.5f)
            + Vector3.up * cameraHeight + side * cameraSideOffset;
        hasPlayed = true;
        IsPlaying = true;
        onComplete = completed;
        SuspendGameplay();
        // All cut-scene timing uses unscaled time, so it keeps running at timeScale 0.
        Time.timeScale = 0;
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;

        var canvases = GetComponent<CanvasController>();
        AudioMixerGroup mixer = soundMixer;
        // Falls back to the mixer group of the CanvasController's audio source.
        if (mixer == null && canvases != null && canvases.audioSource != null) mixer = canvases.audioSource.outputAudioMixerGroup;
        departureAudio = new ShipDepartureAudio(ship, engine1, engine2,
            engineStartupSound, engineRunningSound, shipFlyawaySound, mixer, soundVolume);
        StartCoroutine(Departure());
        return true;
    }

    /// <summary>
    /// Releases held objects and ends look targets before disabling each interactor. Screen-space
    /// canvases are switched off, while world-space ones stay visible.
    /// </summary>
    private void SuspendGameplay()
    {
        PlayerController[] players = FindObjectsOfType<PlayerController>();
        foreach (PlayerController player in players)
        {
            Suspend(player);
            Suspend(player.GetComponent<FlightController>());
            Suspend(player.GetComponent<CameraBob>());
            Suspend(player.GetComponent<ThrusterController>());
        }

        PlayerInteractor[] interactors = FindObjectsOfType<PlayerInteractor>();
        foreach (PlayerInteractor interactor in interactors)
        {
            if (interactor.Held != null) interactor.Held.LMBRelease();
            if (interactor.Target != null) interactor.Target.LookEnd();
            Suspend(interactor);
        }

        Canvas[] playerCanvases = FindObjectsOfType<Canvas>();
        foreach (Canvas canvas in playerCanvases)
        {
            if (canvas.renderMode != RenderMode.WorldSpace) Suspend(canvas);
        }
    }

    private void Suspend(Behaviour behaviour)
    {
        // Already-disabled behaviours are skipped, so OnDisable does not switch on anything that
        // was off before.
        if (behaviour == null || !behaviour.enabled) return;
        suspendedBehaviours.Add(behaviour);
        behaviour.enabled = false;
    }

    /// <summary>
    /// Runs four phases in sequence: camera move, smoke build-up with exhaust power rising from
    /// 0.15 to 0.6, shake with power rising from 0.6 to 1, then flight plus an end hold.
    /// </summary>
    private IEnumerator Departure()
    {
        yield return Animate(cameraMoveDuration, t =>
        {
            float eased = Mathf.SmoothStep(0, 1, t);
            sceneCamera.transform.position = Vector3.Lerp(originalCameraPosition, cameraAnchor, eased);
            sceneCamera.transform.rotation = Quaternion.Slerp(originalCameraRotation, LookAtShip(cameraAnchor), eased);
            sceneCamera.fieldOfView = Mathf.Lerp(originalFieldOfView, cameraFieldOfView, eased);
        });

        exhaust = new ShipDepartureExhaust(engine1, engine2, departureForward);
        departureAudio.Ignite();

        yield return Animate(smokeDuration, t =>
        {
            SetExhaustPower(Mathf.Lerp(0.15f, 0.6f, t));
        });

        yield return Animate(shakeDuration, t =>
        {
            // Strength sin(tπ) rises from 0 to 1 and back to 0, so the shake fades in and out.
            ApplyShake(t * shakeDuration, Mathf.Sin(t * Mathf.PI));
            SetExhaustPower(Mathf.Lerp(0.6f, 1f, t));
            TrackShip(Vector3.zero);
        });

        float escapeStartDistance;
        FlightSample[] path = BuildFlightPath(out escapeStartDistance);
        float pathLength = path[path.Length - 1].distance;
        float duration = Mathf.Max(0.1f, launchDuration);
        float holdDuration = Mathf.Max(0.01f, endHoldDuration);
        float totalDuration = duration + holdDuration;
        FlightSample end = path[path.Length - 1];
        // Direction of the last segment, used to keep the ship going straight once the path runs
        // out.
        Vector3 exitDirection = (end.position - path[path.Length - 2].position).normalized;
        bool flyawayStarted = false;
        SetExhaustPower(1f, true);
        yield return Animate(totalDuration, t =>
        {
            float elapsed = t * totalDuration;
            float takeoffT = elapsed / duration;
            // Quadratic in time, so the ship accelerates. For example, with duration 4.4 and hold
            // 1.2: at 2.2 s the ship has covered a quarter of the path; at 5.6 s takeoffT is about
            // 1.27 and distance is about 1.62 path lengths, which is past the end.
            float distance = pathLength * takeoffT * takeoffT;
            if (distance <= pathLength)
            {
                ApplyFlightPose(path, distance);
            }
            else
            {
                Vector3 position = end.position + exitDirection * (distance - pathLength);
                ship.SetPositionAndRotation(position, end.rotation);
                TrackShip(position - originalShipPosition);
            }

            if (!flyawayStarted && distance >= escapeStartDistance)
            {
                flyawayStarted = true;
                departureAudio.FlyAway();
            }

            if (elapsed > duration)
            {
                // During the hold, the fade fraction runs from 0 to 1.
                departureAudio.FadeOut((elapsed - duration) / holdDuration);
            }
            else if (flyawayStarted)
            {
                departureAudio.SetFlyawayProgress(Mathf.InverseLerp(escapeStartDistance, pathLength, distance));
            }
        });
        exhaust.StopEmitting();
        departureAudio.Dispose();
        departureAudio = null;

        IsPlaying = false;
        // onComplete is cleared before the call, so an OnDisable triggered by the callback does
        // not invoke it a second time.
        Action completedAction = onComplete;
        onComplete = null;
        completedAction?.Invoke();
    }

    /// <summary>
    /// Calls update(0) at once and always ends with update(1), because elapsed is clamped to
    /// duration. For example, a duration of 2 with 0.5 s frames gives 0, 0.25, 0.5, 0.75 and 1.
    /// </summary>
    private static IEnumerator Animate(float duration, Action<float> update)
    {
        duration = Mathf.Max(0.01f, duration);
        float elapsed = 0;
        update(0);
        while (elapsed < duration)
        {
            yield return null;
            elapsed = Mathf.Min(duration, elapsed + Time.unscaledDeltaTime);
            update(elapsed / duration);
        }
    }

    private Quaternion LookAtShip(Vector3 cameraPosition)
    {
        Vector3 direction = ShipCenter - cameraPosition;
        if (direction.sqrMagnitude < 0.001f) return sceneCamera.transform.rotation;
        // Roll is applied about the camera's own forward axis after aiming. When the camera is at
        // the ship center, the current rotation is kept.
        return Quaternion.LookRotation(direction, Vector3.up) * Quaternion.Euler(0, 0, cameraRoll);
    }

    private Vector3 ShipCenter => ship.TransformPoint(localShipCenter);

    /// <summary>
    /// Builds 162 samples: the start point, the end of the straight slide, and 160 parabola points.
    /// escapeStartDistance becomes the slide length, equal to clearanceDistance. Each rotation
    /// tilts the ship's original orientation toward the curve's tangent.
    /// </summary>
    private FlightSample[] BuildFlightPath(out float escapeStartDistance)
    {
        List<FlightSample> path = new List<FlightSample>(162);
        AddFlightSample(path, originalShipPosition, originalShipRotation);

        Vector3 launchStart = originalShipPosition + departureForward * clearanceDistance;
        AddFlightSample(path, launchStart, originalShipRotation);
        escapeStartDistance = path[path.Count - 1].distance;

        for (int i = 1; i <= 160; i++)
        {
            float t = i / 160f;
            Vector3 position = launchStart + departureForward * (flightDistance * t) + Vector3.up * (flightHeight * t * t);
            Vector3 tangent = departureForward * flightDistance + Vector3.up * (2f * flightHeight * t);
            Quaternion rotation = Quaternion.FromToRotation(departureForward, tangent.normalized) * originalShipRotation;
            AddFlightSample(path, position, rotation);
        }

        return path.ToArray();
    }

    private static void AddFlightSample(List<FlightSample> path, Vector3 position, Quaternion rotation)
    {
        float distance = 0;
        // The first sample gets distance 0; each later one adds the straight-line gap to its
        // predecessor.
        if (path.Count > 0) distance = path[path.Count - 1].distance + Vector3.Distance(path[path.Count - 1].position, position);
        path.Add(new FlightSample { position = position, rotation = rotation, distance = distance });
    }

    /// <summary>
    /// Binary search for the first index from 1 whose cumulative distance is at least the target,
    /// so previous always exists. A distance of 0 yields the start pose, and larger values clamp to
    /// the last segment.
    /// </summary>
    private void ApplyFlightPose(FlightSample[] path, float distance)
    {
        int low = 1;
        int high = path.Length - 1;
        while (low < high)
        {
            int middle = (low + high) / 2;
            if (path[middle].distance < distance) low = middle + 1;
            else high = middle;
        }

        FlightSample previous = path[low - 1];
        FlightSample next = path[low];
        float t = Mathf.InverseLerp(previous.distance, next.distance, distance);
        Vector3 position = Vector3.Lerp(previous.position, next.position, t);
        ship.SetPositionAndRotation(position, Quaternion.Slerp(previous.rotation, next.rotation, t));
        TrackShip(position - originalShipPosition);
    }

    private void TrackShip(Vector3 travel)
    {
        // Only a fraction of the ship's travel moves the camera, so the ship visibly recedes while
        // staying centered.
        sceneCamera.transform.position = cameraAnchor + travel * cameraFollowFraction;
        sceneCamera.transform.rotation = LookAtShip(sceneCamera.transform.position);
    }

    private static Vector3 ShakeOffset(float seconds)
    {
        return new Vector3(Mathf.Sin(seconds * 79), Mathf.Sin(seconds * 97), Mathf.Sin(seconds * 67));
    }

    private void ApplyShake(float seconds, float strength)
    {
        Vector3 offset = ShakeOffset(seconds);
        // The ship moves only horizontally and turns only around the vertical axis, with yaw
        // scaled down by 0.35.
        Vector3 horizontal = new Vector3(offset.x, 0, offset.z) * (shakeDistance * strength);
        ship.SetPositionAndRotation(originalShipPosition + horizontal,
            Quaternion.AngleAxis(offset.y * shakeAngle * strength * 0.35f, Vector3.up) * originalShipRotation);
    }

    private void SetExhaustPower(float power, bool flying = false)
    {
        // Null-conditional, because the exhaust only exists after the camera phase and the audio
        // is disposed at the end.
        exhaust?.SetPower(power, flying);
        departureAudio?.SetPower(power);
    }

    /// <summary>
    /// Returns the ship and camera to their saved poses only if it is interrupted mid-play. It
    /// always re-enables suspended behaviours and releases exhaust and audio. The callback still
    /// runs, so the victory screen appears, but only while this object's scene is loaded.
    /// </summary>
    private void OnDisable()
    {
        if (!hasPlayed) return;

        StopAllCoroutines();
        if (IsPlaying)
        {
            if (ship != null) ship.SetPositionAndRotation(originalShipPosition, originalShipRotation);
            if (sceneCamera != null)
            {
                sceneCamera.transform.SetPositionAndRotation(originalCameraPosition, originalCameraRotation);
                sceneCamera.fieldOfView = originalFieldOfView;
            }
        }
        foreach (Behaviour behaviour in suspendedBehaviours)
        {
            if (behaviour != null) behaviour.enabled = true;
        }
        suspendedBehaviours.Clear();
        exhaust?.Dispose();
        exhaust = null;
        departureAudio?.Dispose();
        departureAudio = null;
        IsPlaying = false;

        Action completedAction = onComplete;
        onComplete = null;
        if (gameObject.scene.isLoaded) completedAction?.Invoke();
    }
}
