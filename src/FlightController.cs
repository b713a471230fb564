/*
 * Computes free-flight movement and a flight camera tilt for a caller that owns the velocities.
 * UpdateState decides whether flight is active. Apply rewrites the passed horizontal and vertical
 * velocities by ref. UpdateCameraTilt turns the resulting horizontal velocity into smoothed roll
 * and pitch angles, which are read back through CameraRoll and CameraPitch.
 */
using UnityEngine;

public class FlightController : MonoBehaviour
{
    [Header("Полёт")]
    public float flySpeedCoefficient = 2f;
    public float flyVerticalSpeed = 4f;
    public float flyVerticalAcceleration = 8f;
    public float flyHorizontalAcceleration = 20f;
    public float flyIdleSinkSpeed = 1f;

    [Header("Камера")]
    public bool rollOnlyWhileFlying = true;
    public float flyRollMaxAngle = 4f;
    public float flyRollPerLateralSpeed = 0.6f;
    public float flyRollSmoothing = 8f;

    public float flyPitchMaxAngle = 5f;
    public float flyPitchPerForwardSpeed = 0.4f;
    public float flyPitchSmoothing = 8f;

    public bool IsFlying { get; private set; }
    public float CameraRoll { get; private set; }
    public float CameraPitch { get; private set; }

    public void UpdateState(bool grounded, bool actionPressed)
    {
        // Recomputed on every call, so landing or releasing the action ends flight at once.
        IsFlying = !grounded && actionPressed;
    }

    public void Apply(Vector2 input, float baseSpeed, bool jumpGrace, float gravity,
        ref Vector3 horizontalVelocity, ref float verticalVelocity)
    {
        float dt = Time.deltaTime;
        float flySpeed = baseSpeed * flySpeedCoefficient;

        Vector3 target = transform.forward * (input.y * flySpeed) + transform.right * (input.x * flySpeed);
        // Velocity moves toward the local-axis target at a fixed rate: with acceleration 20, going
        // from rest to 10 m/s takes 0.5 s.
        horizontalVelocity = Vector3.MoveTowards(horizontalVelocity, target, flyHorizontalAcceleration * dt);

        // During jump grace, gravity is added unchanged and vertical flight control is skipped for
        // that frame.
        if (jumpGrace)
        {
            verticalVelocity += gravity * dt;
            return;
        }

        // Keys are read directly here: Space takes priority over LeftControl, and with neither
        // held the body sinks at flyIdleSinkSpeed.
        float targetVertical = Input.GetKey(KeyCode.Space) ? flyVerticalSpeed :
                               Input.GetKey(KeyCode.LeftControl) ? -flyVerticalSpeed : -flyIdleSinkSpeed;
        verticalVelocity = Mathf.MoveTowards(verticalVelocity, targetVertical, flyVerticalAcceleration * dt);
    }

    public void UpdateCameraTilt(bool grounded, Vector3 horizontalVelocity)
    {
        float targetRoll = 0f;
        float targetPitch = 0f;

        if (!grounded && (!rollOnlyWhileFlying || IsFlying))
        {
            float lateral = Vector3.Dot(horizontalVelocity, transform.right);
            float forward = Vector3.Dot(horizontalVelocity, transform.forward);
            // Roll opposes sideways speed: 5 m/s to the right gives -3 degrees, inside the ±4
            // limit; 10 m/s forward gives 4 degrees of pitch.
            targetRoll = Mathf.Clamp(-lateral * flyRollPerLateralSpeed, -flyRollMaxAngle, flyRollMaxAngle);
            targetPitch = Mathf.Clamp(forward * flyPitchPerForwardSpeed, -flyPitchMaxAngle, flyPitchMaxAngle);
        }

        float dt = Time.deltaTime;
        // Outside flight both targets are zero, so the angles ease back to level; the exp factor
        // keeps the easing rate independent of frame time.
        CameraRoll = Mathf.Lerp(CameraRoll, targetRoll, 1f - Mathf.Exp(-flyRollSmoothing * dt));
        CameraPitch = Mathf.Lerp(CameraPitch, targetPitch, 1f - Mathf.Exp(-flyPitchSmoothing * dt));
    }
}
