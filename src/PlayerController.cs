/*
 * Drives a first-person character through a CharacterController. Each unpaused Update reads input
 * and settles the crouch height, using a ceiling check before standing. It then decides sprinting
 * from stamina and builds the velocity from one of three sources: ground input,
 * FlightController.Apply, or free fall. Storm wind is added, the character is moved, and the
 * camera is placed and rotated with a landing spring and flight tilt. LateUpdate then uses the
 * controller's actual velocity to drive the movement sounds and landing impact. The velocity and
 * yaw speed stay exposed for ThrusterController.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController), typeof(FlightController))]
public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Twice standard gravity, 19.62. It is used directly for the jump launch speed and, divided by
    /// the coefficient, for falling.
    /// </summary>
    private const float BaseGravity = 9.81f * 2f;

    /// <summary>
    /// A small constant downward push while grounded keeps the capsule touching the floor, so
    /// isGrounded stays true on the next Move.
    /// </summary>
    private const float GroundStickVelocity = -2f;

    public Transform playerCamera;
    [Header("Передвижение")]
    public float moveSpeed = 5f;
    public float gravitationalCoefficient = 7f;
    public float jumpHeight = 1.33f;
    public float jumpGraceDuration = 0.15f;
    public float runSpeedMultiplier = 1.7f;

    [Header("Стамина")]
    public float maxStamina = 100f;
    public float staminaRunCostPerSecond = 15f;
    public float staminaJumpCost = 20f;
    public float staminaRegenRate = 25f;
    public float staminaRegenDelay = 1f;
    public float staminaToStartSprint = 10f;

    [Header("Приседание")]
    public float standHeight = 2f;
    public float crouchHeight = 1f;
    public float crouchSpeedMultiplier = 0.5f;
    public float crouchTransitionSpeed = 12f;
    public float crouchCameraFollow = 0.9f;

    [Header("Приземление")]
    public float landingImpactFactor = 0.04f;
    public float landingSpringStiffness = 90f;
    public float landingSpringDamping = 15f;

    [Header("Мышь")]
    public float mouseSensitivity = 1f;
    public float lookXLimit = 85f;

    [Header("Звуки движения")]
    [SerializeField]
    private AudioClip footstepsClip;

    [SerializeField]
    private AudioClip speedWindClip;

    [SerializeField]
    private AudioClip landingClip;

    [SerializeField]
    private UnityEngine.Audio.AudioMixerGroup movementMixer;

    [SerializeField]
    [Min(0f)]
    private float windStartSpeed = 8f;

    private AudioSource footstepsAudio;

    private AudioSource windAudio;

    private AudioSource landingAudio;

    private GameObject movementAudioRoot;

    private CameraBob cameraBob;

    private bool audioWasGrounded;

    private float previousFallVelocity;

    /// <summary>
    /// With the default coefficient 7, this gives -19.62 / 7 ≈ -2.80 units/s², which is applied
    /// only during free fall.
    /// </summary>
    private float Gravity => -BaseGravity / gravitationalCoefficient;

    private CharacterController characterController;
    private FlightController flightController;
    /// <summary>
    /// This is set only while grounded or by flight. In the air without flight it keeps its last
    /// value, so the character carries momentum from the jump.
    /// </summary>
    private Vector3 horizontalVelocity = Vector3.zero;
    private float verticalVelocity = 0f;
    [SerializeField]
    private FillableVar currentStamina = new FillableVar(100f, 100f);
    private readonly Collider[] overlapBuffer = new Collider[8];
    // Скорость поворота по горизонтали (градусов в секунду); её читает
    // контроллер двигателей, чтобы включать боковые потоки при резком развороте.
    private float yawSpeed;

    public Vector3 HorizontalVelocity => horizontalVelocity;

    public float VerticalVelocity => verticalVelocity;

    public float YawSpeed => yawSpeed;
    private float rotationX = 0f;
    private float cameraBaseLocalY;
    private float cameraDipOffset;
    private float cameraDipVelocity;
    private float staminaRegenTimer;
    private float jumpGraceTimer;

    public bool IsSprinting { get; private set; }

    public bool IsCrouching { get; private set; }
    void Start()
    {
        AudioController.onScrollChange += UpdateMouseSensitivity;
        characterController = GetComponent<CharacterController>();
        flightController = GetComponent<FlightController>();
        playerCamera = GetComponentInChildren<Camera>().transform;
        cameraBob = GetComponent<CameraBob>();
        InitializeMovementAudio();

        characterController.height = standHeight;
        characterController.center = Vector3.zero;
        cameraBaseLocalY = playerCamera.localPosition.y;
        
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    private bool CanStandUp()
    {
        // A capsule that is already at or near full height needs no check.
        if (characterController.height >= standHeight - 0.05f)
            return true;
        float radius = characterController.radius;
        // p0 is the bottom of the current capsule. Both standing sphere centres are measured from
        // it: the lower one is lifted radius + 0.1 so it does not hit the floor, and the upper one
        // ends the capsule 0.05 below standing height.
        Vector3 p0 = transform.position + characterController.center - Vector3.up * (characterController.height / 2f);
        Vector3 bottom = p0 + Vector3.up * (radius + 0.1f);
        Vector3 top = p0 + Vector3.up * (standHeight - radius - 0.05f);
        // Triggers are ignored, as are the character's own controller and any colliders on its
        // children. Only the first 8 hits are inspected.
        int count = Physics.OverlapCapsuleNonAlloc(bottom, top, radius, overlapBuffer, ~0, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < count; i++)
        {
            Collider col = overlapBuffer[i];
            if (col == null || col == characterController)
                continue;
            if (col.transform.IsChildOf(transform))
                continue;
            return false;
        }
        return true;
    }

    void Update()
    {
        if (Time.timeScale == 0f)
        {
            return;
        }
        // These flags are cleared each unpaused frame and set below: 1 while sprinting, 2 while
        // flying.
        Condition[0] = false;
        Condition[1] = false;
        Condition[2] = false;

        float dt = Time.deltaTime;

        bool grounded = characterController.isGrounded;

        bool shiftInput = Input.GetKey(KeyCode.LeftShift);

        // This stays true even in the air while something blocks standing up, whereas voluntary
        // crouching needs ground contact.
        bool forceCrouch = characterController.height < standHeight - 0.05f && !CanStandUp();
        IsCrouching = (Input.GetKey(KeyCode.LeftControl) && grounded) || forceCrouch;

        float targetHeight = IsCrouching ? crouchHeight : standHeight;
        // The height lerps a fixed fraction each frame (12 × 1/60 = 0.2 at 60 fps) and snaps to
        // the target once it is within 0.01.
        float newHeight = Mathf.Lerp(characterController.height, targetHeight, crouchTransitionSpeed * dt);
        if (Mathf.Abs(newHeight - targetHeight) < 0.01f)
            newHeight = targetHeight;
        characterController.height = newHeight;
        // Shifting the centre keeps the feet in place. Standing, the bottom is 0 − 2/2 = −1.
        // Crouched, the centre is −0.5 and the bottom is −0.5 − 1/2 = −1.
        characterController.center = new Vector3(0f, -(standHeight - newHeight) / 2f, 0f);

        Vector2 moveInput = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
        bool isMoving = Mathf.Abs(moveInput.x) > 0.01f || Mathf.Abs(moveInput.y) > 0.01f;
        // Sprinting needs 10 stamina to start but continues until stamina is nearly empty, so it
        // does not flicker at the threshold.
        bool hasStaminaForSprint = currentStamina.Value >= staminaToStartSprint || (IsSprinting && currentStamina.Value > 0.01f);
        IsSprinting = grounded && shiftInput && !IsCrouching && isMoving && hasStaminaForSprint;

        // The flight state is updated before IsFlying is read in the branch below.
        flightController.UpdateState(grounded, shiftInput);

        if (jumpGraceTimer > 0f)
            jumpGraceTimer -= dt;

        if (grounded)
        {
            float speed = moveSpeed;
            if (IsCrouching)
                speed *= crouchSpeedMultiplier;
            else if (IsSprinting)
                speed *= runSpeedMultiplier;

            horizontalVelocity = transform.forward * (moveInput.y * speed)
                               + transform.right * (moveInput.x * speed);

            if (Input.GetButtonDown("Jump") && !forceCrouch && currentStamina.Value >= staminaJumpCost)
            {
                // With the defaults, this is sqrt(2 × 1.33 × 19.62) ≈ 7.22 units/s upward. The
                // grace timer starts here and is passed to flight as a flag while it is still
                // positive.
                verticalVelocity = Mathf.Sqrt(2f * jumpHeight * BaseGravity);
                currentStamina.Value -= staminaJumpCost;
                staminaRegenTimer = staminaRegenDelay;
                jumpGraceTimer = jumpGraceDuration;
            }
            else
            {
                verticalVelocity = GroundStickVelocity;
            }
        }
        else if (flightController.IsFlying)
        {
            Condition[2] = true;
            flightController.Apply(moveInput, moveSpeed, jumpGraceTimer > 0f,
                                   Gravity, ref horizontalVelocity, ref verticalVelocity);
        }
        else
        {
            verticalVelocity += Gravity * dt;
        }

        if (IsSprinting)
        {
            Condition[1] = true;
            // Draining 15 per second and resetting the regen delay each frame, a full 100 lasts
            // about 6.7 s. Regeneration of 25 per second begins 1 s after the last sprint or jump.
            currentStamina.Value = Mathf.Max(0f, currentStamina.Value - staminaRunCostPerSecond * dt);
            staminaRegenTimer = staminaRegenDelay;
        }
        else if (staminaRegenTimer > 0f)
        {
            staminaRegenTimer -= dt;
        }
        else
        {
            currentStamina.Value = Mathf.Min(maxStamina, currentStamina.Value + staminaRegenRate * dt);
        }

        //Вычисление полного вектора скорости
        Vector3 totalVelocity = horizontalVelocity;
        totalVelocity.y = verticalVelocity;
        if (StormController.Instance != null)
        {
            // Wind is added only to this frame's move, not to the stored velocities, so it never
            // accumulates.
            totalVelocity += StormController.Instance.WindVelocity;
        }

        //Перемещени
        characterController.Move(totalVelocity * dt);

        //Камера
        cameraDipVelocity += (-cameraDipOffset * landingSpringStiffness - cameraDipVelocity * landingSpringDamping) * dt;
        cameraDipOffset += cameraDipVelocity * dt;

        float cameraDrop = standHeight - characterController.height;

        Vector3 camPos = playerCamera.localPosition;
        // Crouched with the defaults, the drop is 1 and the camera sinks 0.9 below its base
        // height, plus the spring offset.
        camPos.y = cameraBaseLocalY - cameraDrop * crouchCameraFollow + cameraDipOffset;
        playerCamera.localPosition = camPos;

        //Вращение
        rotationX -= Input.GetAxis("Mouse Y") * mouseSensitivity;
        rotationX = Mathf.Clamp(rotationX, -lookXLimit, lookXLimit);

        float yawDelta = Input.GetAxis("Mouse X") * mouseSensitivity;
        transform.rotation *= Quaternion.Euler(0f, yawDelta, 0f);
        // Converts this frame's yaw into degrees per second; it is zero on a zero-length frame to
        // avoid dividing by zero.
        yawSpeed = dt > 0f ? yawDelta / dt : 0f;

        // The tilt is updated before CameraPitch and CameraRoll are read below. The combined pitch
        // is clamped to ±89 so the view cannot flip over.
        flightController.UpdateCameraTilt(grounded, horizontalVelocity);

        float flightPitch = Mathf.Clamp(rotationX + flightController.CameraPitch, -89f, 89f);
        playerCamera.localRotation = Quaternion.Euler(flightPitch, 0f, flightController.CameraRoll);

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Only Start locks the cursor again.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    private void InitializeMovementAudio()
    {
        movementAudioRoot = new GameObject("Movement Audio");
        movementAudioRoot.transform.SetParent(transform, false);
        footstepsAudio = CreateMovementAudio(
            "Footsteps",
            footstepsClip,
            true,
            2800f,
            80);
        windAudio = CreateMovementAudio(
            "Speed Wind",
            speedWindClip,
            true,
            1800f,
            80);
        landingAudio = CreateMovementAudio(
            "Landing",
            landingClip,
            false,
            2600f,
            65);
    }

    private AudioSource CreateMovementAudio(string name, AudioClip clip,
                                            bool loop, float cutoff, int priority)
    {
        // A missing clip yields null, which every user of these sources checks before using them.
        if (clip == null)
        {
            return null;
        }

        GameObject child = new GameObject(name);
        child.transform.SetParent(movementAudioRoot.transform, false);
        AudioSource source = child.AddComponent<AudioSource>();
        source.clip = clip;
        source.loop = loop;
        // Looping sources start immediately at volume 0, and UpdateMovementEffects raises their
        // volume when needed. The landing source plays only on demand.
        source.playOnAwake = loop;
        source.volume = 0f;
        // A spatial blend of 0 makes the sound 2D, so it is heard the same way however the camera
        // turns.
        source.spatialBlend = 0f;
        source.dopplerLevel = 0f;
        source.priority = priority;
        source.outputAudioMixerGroup = movementMixer;
        AudioLowPassFilter filter = child.AddComponent<AudioLowPassFilter>();
        filter.cutoffFrequency = cutoff;
        filter.lowpassResonanceQ = 1f;
        child.AddComponent<Pauser>();
        if (loop)
        {
            source.Play();
        }
        return source;
    }

    void LateUpdate()
    {
        if (Time.timeScale == 0f || characterController == null)
        {
            return;
        }
        // The controller's velocity reflects the real movement after collisions and wind, unlike
        // the horizontalVelocity field.
        UpdateMovementEffects(characterController.velocity,
                              characterController.isGrounded,
                              Time.deltaTime);
    }

    private void UpdateMovementEffects(Vector3 velocity, bool grounded,
                                       float dt)
    {
        float horizontalSpeed = new Vector2(velocity.x, velocity.z).magnitude;

        if (footstepsAudio != null)
        {
            // At a speed of 5 this gives 0.14 + 0.20 × 5/8.5 ≈ 0.26 volume and a pitch of sqrt(1)
            // = 1.
            footstepsAudio.volume = grounded && horizontalSpeed > 0.15f
                ? 0.14f + 0.20f * Mathf.Min(1f, horizontalSpeed / 8.5f)
                : 0f;
            footstepsAudio.pitch = Mathf.Clamp(
                Mathf.Sqrt(horizontalSpeed / 5f), 0.65f, 1.55f);
        }

        if (windAudio != null)
        {
            // At a speed of 15 this gives ((15 − 8) / 14) × 0.55 ≈ 0.275. The volume then
            // approaches that target at a rate of about 3 per second.
            float targetVolume = Mathf.Clamp01(
                (velocity.magnitude - windStartSpeed) / 14f) * 0.55f;
            windAudio.volume = Mathf.Lerp(windAudio.volume, targetVolume,
                                          Mathf.Clamp01(dt * 3f));
            windAudio.pitch = 0.75f + Mathf.Min(0.4f, velocity.magnitude / 50f);
        }

        // A landing fires only on the frame that changes from airborne to grounded. It uses the
        // vertical speed of the last airborne frame.
        if (grounded && !audioWasGrounded && previousFallVelocity < -1.5f)
        {
            float impactSpeed = -previousFallVelocity;
            if (landingAudio != null)
            {
                // An impact of 10 gives a volume of 0.12 + 8.5 × 0.045 ≈ 0.50 and a pitch of 1.05
                // − 0.102 ≈ 0.95.
                landingAudio.volume = Mathf.Min(
                    0.85f, 0.12f + (impactSpeed - 1.5f) * 0.045f);
                landingAudio.pitch = 1.05f - Mathf.Min(
                    0.22f, (impactSpeed - 1.5f) * 0.012f);
                landingAudio.Play();
            }
            if (cameraBob != null)
            {
                cameraBob.AddLandingImpact(impactSpeed);
            }
        }

        previousFallVelocity = grounded ? 0f : velocity.y;
        audioWasGrounded = grounded;
    }

    void OnDisable()
    {
        if (movementAudioRoot != null)
        {
            movementAudioRoot.SetActive(false);
        }
        // Clearing these values prevents a stale fall from playing a landing sound when the
        // component is enabled again.
        previousFallVelocity = 0f;
        audioWasGrounded = false;
    }

    void OnEnable()
    {
        if (movementAudioRoot != null)
        {
            movementAudioRoot.SetActive(true);
        }
    }

    void UpdateMouseSensitivity()
    {
        // The stored value is doubled. This runs only when AudioController raises onScrollChange;
        // Start subscribes and OnDestroy unsubscribes.
        mouseSensitivity = PlayerPrefs.GetFloat("Sensative") * 2;
    }

    void OnDestroy()
    {
        AudioController.onScrollChange -= UpdateMouseSensitivity;
        if (movementAudioRoot != null)
        {
            Destroy(movementAudioRoot);
        }
    }

    private bool[] Condition = new bool[3];
    /// <summary>
    /// Returns the live array rather than a copy, so callers see each frame's updated flags.
    /// </summary>
    public bool[] GetCondition() => Condition;
}
