/*
 * Layers walking bob, a landing dip and a decaying shake onto the player's camera by moving an
 * inserted parent pivot instead of the camera itself. Start builds the pivot once. LateUpdate
 * rebuilds the pivot's local pose every frame from horizontal speed, a damped spring and a shake
 * strength; AddLandingImpact feeds the spring and shake, and OnDisable returns the pivot to rest.
 */
using UnityEngine;

// Подключить к камере игрока.
[DefaultExecutionOrder(100)]
public class CameraBob : MonoBehaviour
{
    public PlayerController player;
    public CharacterController controller;

    // Сколько метров проходит игрок за один полный цикл покачивания (два шага)
    [Tooltip("Сколько метров проходит игрок за один полный цикл покачивания (два шага)")]
    public float cycleLength = 6f;

    public float amplitudeY = 0.04f;

    public float amplitudeX = 0.02f;

    public float sprintMultiplier = 1.4f;
    public float crouchMultiplier = 0.5f;
    public float smoothing = 12f;

    Transform pivot;
    Vector3 offset;
    float phase;
    float landingOffset, landingVelocity, shakeStrength, shakePhase;

    void Start()
    {
        if (player == null) player = GetComponentInParent<PlayerController>();
        if (controller == null) controller = GetComponentInParent<CharacterController>();

        Transform camera = player.playerCamera;
        if (camera == null) camera = player.GetComponentInChildren<Camera>().transform;
        // The pivot takes the camera's hierarchy slot with an identity local pose, and the camera
        // keeps its local values under it, so the view does not jump when the pivot is inserted.
        pivot = new GameObject("CameraBobPivot").transform;
        pivot.SetParent(camera.parent, false);
        pivot.SetSiblingIndex(camera.GetSiblingIndex());
        camera.SetParent(pivot, false);
    }

    void LateUpdate()
    {
        if (Time.timeScale == 0f || pivot == null) return;
        float dt = Time.deltaTime;

        Vector3 horizontalVelocity = controller.velocity;
        horizontalVelocity.y = 0f;
        float speed = horizontalVelocity.magnitude;

        Vector3 target = Vector3.zero;
        if (controller.isGrounded && speed > 0.1f)
        {
            // The phase gains 2π per cycleLength metres walked: 3 m/s with length 6 adds π rad per
            // second. Y runs at twice the phase, giving one dip per step and one sideways sway per
            // cycle.
            phase += (speed / Mathf.Max(0.1f, cycleLength)) * Mathf.PI * 2f * dt;
            float mult = player.IsSprinting ? sprintMultiplier : player.IsCrouching ? crouchMultiplier : 1f;
            target = new Vector3(
                Mathf.Sin(phase) * amplitudeX,
                Mathf.Sin(phase * 2f) * amplitudeY,
                0f) * mult;
        }

        // Frame-rate independent easing: smoothing 12 at 60 fps moves about 18% of the way per
        // frame, and a zero target eases the bob out when stopped or airborne.
        offset = Vector3.Lerp(offset, target, 1f - Mathf.Exp(-smoothing * dt));

        // Second-order spring (a strong initial dip, damped return) with a fixed-size
        // integration step, so very large frame times cannot create instability.
        int springSteps = Mathf.Max(1, Mathf.CeilToInt(dt / 0.02f));
        // A 0.05 s frame runs three steps of about 0.0167 s. Damping 17 is below critical damping
        // (about 21 for stiffness 110), so the dip rebounds with a small overshoot.
        float stepDt = dt / springSteps;
        for (int i = 0; i < springSteps; i++)
        {
            landingVelocity += (-landingOffset * 110f - landingVelocity * 17f) * stepDt;
            landingOffset = Mathf.Clamp(landingOffset + landingVelocity * stepDt, -0.2f, 0.06f);
        }
        shakeStrength *= Mathf.Exp(-12f * dt);
        shakePhase += dt * 45f;

        pivot.localPosition = offset + new Vector3(
            Mathf.Sin(shakePhase) * shakeStrength * 0.12f,
            landingOffset + Mathf.Sin(shakePhase * 1.7f) * shakeStrength * 0.1f,
            0f);
        pivot.localRotation = Quaternion.Euler(
            -landingOffset * 20f + Mathf.Sin(shakePhase * 1.3f) * shakeStrength * 2f, 0f,
            Mathf.Sin(shakePhase) * shakeStrength);
    }

    // Called once per landing impact. A "kind" landing gives a small downward dip
    // with a quick decaying vibration afterwards; a harsh one quickly intensifies
    // that dip and its following shake.
    public void AddLandingImpact(float fallSpeed)
    {
        // Falls at 2.5 m/s or less give 0; 10 m/s gives 0.09, which lowers the spring velocity by
        // 1.08; the 0.16 cap is reached near 15.8 m/s.
        float strength = Mathf.Clamp((fallSpeed - 2.5f) * 0.012f, 0f, 0.16f);
        landingVelocity -= strength * 12f;
        shakeStrength = Mathf.Max(shakeStrength, strength);
    }

    void OnDisable()
    {
        offset = Vector3.zero;
        landingOffset = landingVelocity = shakeStrength = 0f;
        if (pivot != null)
        {
            pivot.localPosition = Vector3.zero;
            pivot.localRotation = Quaternion.identity;
        }
    }
}
