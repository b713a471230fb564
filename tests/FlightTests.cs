/*
 * Checks jetpack flight, thruster effects, camera bob and thruster role setup by scripted play:
 * each test loads a scene through Play, feeds keys or mouse motion, advances with Host.Run or
 * Host.Frame and asserts on the components. Assert.Equal with an integer third argument compares
 * after rounding to that many decimals, so a velocity of 3.996 passes against 4 at 2 places.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class FlightTests
{
    /// <summary>
    /// Sum of both Ballon values; the first test reads it before and after one second of forward
    /// flight and expects a drop between 9.8 and 10.2.
    /// </summary>
    static float Oxygen() => Play.Find<Ballon>("FirstBallon").GetValue() + Play.Find<Ballon>("SecondBallon").GetValue();

    [Fact]
    public void ShiftInTheAirFliesTheJetpackUntilItTouchesGround()
    {
        Play.Level();
        PlayerController player = Object.FindObjectOfType<PlayerController>();
        FlightController flight = player.GetComponent<FlightController>();
        // Space is held alone before Shift joins it, giving the in-air Shift case the test name
        // describes.
        Play.Hold(0f, KeyCode.Space);
        Play.Press(true, KeyCode.Space, KeyCode.LeftShift);
        Host.Run(1f);
        Assert.True(flight.IsFlying);
        Assert.Equal(4f, player.VerticalVelocity, 2);

        // With Space released and W held the flight should glide: forward speed 10, vertical -1,
        // camera pitch 3.5 to 4 degrees matching the camera's local x angle.
        Play.Press(false, KeyCode.Space);
        Play.Press(true, KeyCode.W);
        float oxygen = Oxygen();
        Host.Run(1f);
        Assert.InRange(oxygen - Oxygen(), 9.8f, 10.2f);
        Assert.Equal(10f, player.HorizontalVelocity.z, 2);
        Assert.Equal(-1f, player.VerticalVelocity, 2);
        Assert.InRange(flight.CameraPitch, 3.5f, 4f);
        Assert.Equal(flight.CameraPitch, player.playerCamera.localRotation.eulerAngles.x, 1);

        Play.Press(false, KeyCode.W);
        Play.Press(true, KeyCode.D, KeyCode.LeftControl);
        Host.Run(0.5f);
        Assert.Equal(-4f, player.VerticalVelocity, 2);
        Assert.True(flight.CameraRoll < -2f);
        // Shift stays held through this run and no Host call comes between the release and the
        // asserts, so the flight must have ended on reaching the ground.
        Host.Run(3f);
        Play.Press(false, KeyCode.D, KeyCode.LeftControl, KeyCode.LeftShift);
        Assert.False(flight.IsFlying);
        Assert.True(player.GetComponent<CharacterController>().isGrounded);
    }

    [Fact]
    public void ThrustersThatPushAlongTheFlightEmitAndTheRestStayDark()
    {
        Play.Level();
        Thruster[] thrusters = Object.FindObjectOfType<ThrusterController>().thrusters;
        // This role order is why index 0 is taken as the back thruster and 1 as the front.
        Assert.Equal(new[] { ThrusterRole.Back, ThrusterRole.Front, ThrusterRole.Left, ThrusterRole.Right, ThrusterRole.Bottom, ThrusterRole.Top },
            thrusters.Select(t => t.role));
        Thruster back = thrusters[0], front = thrusters[1];

        Play.Hold(1f, KeyCode.W);
        Assert.All(thrusters, t => Assert.Equal(0f, t.particles.emission.rateOverTimeMultiplier));

        Play.Hold(0f, KeyCode.Space);
        Play.Hold(0.5f, KeyCode.W, KeyCode.LeftShift);
        Assert.True(back.particles.emission.rateOverTimeMultiplier > 0f);
        Assert.InRange(back.audioSource.volume, 0.5f, 1f);
        Assert.Equal(0f, front.particles.emission.rateOverTimeMultiplier);
        Assert.Equal(0f, front.audioSource.volume);
    }

    [Fact]
    public void CameraBobsWhileWalkingAndDipsOnAHardLanding()
    {
        Play.Level();
        Transform pivot = GameObject.Find("CameraBobPivot").transform;
        // highest starts at 0 and keeps the largest absolute pivot height over 60 walking frames,
        // so the pivot must move more than 0.01 either way.
        float highest = 0f;
        Play.Press(true, KeyCode.S);
        for (int frame = 0; frame < 60; frame++)
        {
            Host.Frame();
            highest = Mathf.Max(highest, Mathf.Abs(pivot.localPosition.y));
        }
        Play.Press(false, KeyCode.S);
        Assert.True(highest > 0.01f);
        Assert.InRange(Play.Find<AudioSource>("Footsteps").volume, 0.25f, 0.27f);

        // Disposed when the method returns; it must record exactly one landing sound across the
        // settling run, the jump and the 400 frames after.
        using var log = new Log();
        Host.Run(1f);
        Play.Hold(0f, KeyCode.Space);
        float lowest = 0f;
        for (int frame = 0; frame < 400; frame++)
        {
            Host.Frame();
            lowest = Mathf.Min(lowest, pivot.localPosition.y);
        }
        Assert.Equal(1, log.Count("Landing plays Landing"));
        Assert.True(lowest < -0.02f);
    }

    [Fact]
    public void UnnamedEmittersTakeTheirRoleFromTheirPlace()
    {
        Play.Empty();
        var pack = new GameObject("Pack");
        // The pack stays inactive until all six nozzles and the controller exist, so the
        // controller is activated only once every child is present.
        pack.SetActive(false);
        // Every nozzle has the same name, so its local position is the only cue for its role,
        // listed in the order of the expected roles.
        foreach (Vector3 place in new[] { Vector3.back, Vector3.forward, Vector3.left, Vector3.right, Vector3.down, Vector3.up })
        {
            var nozzle = new GameObject("Nozzle");
            nozzle.transform.SetParent(pack.transform, false);
            nozzle.transform.localPosition = place;
            nozzle.AddComponent<ParticleSystem>();
        }
        ThrusterController thrusters = pack.AddComponent<ThrusterController>();
        pack.SetActive(true);
        Assert.Equal(new[] { ThrusterRole.Back, ThrusterRole.Front, ThrusterRole.Left, ThrusterRole.Right, ThrusterRole.Bottom, ThrusterRole.Top },
            thrusters.thrusters.Select(t => t.role));
    }

    [Fact]
    public void ASharpTurnInFlightFiresTheSideThrusterAndSpaceWinsOverControl()
    {
        Play.Level();
        PlayerController player = Object.FindObjectOfType<PlayerController>();
        Thruster[] thrusters = Object.FindObjectOfType<ThrusterController>().thrusters;
        Play.Hold(0f, KeyCode.Space);
        Play.Press(true, KeyCode.LeftShift);
        Host.Run(1.5f);
        Assert.Equal(0f, thrusters[2].particles.emission.rateOverTimeMultiplier);
        // No Host call comes between the mouse move and the assert, so the side thruster must
        // react to the turn at once.
        Play.Mouse(5f, 0f);
        Assert.True(thrusters[2].particles.emission.rateOverTimeMultiplier > 0f);
        Assert.Equal(0f, thrusters[3].particles.emission.rateOverTimeMultiplier);

        // Space and Control together must give the same upward 4 as Space alone, so Space takes
        // priority.
        Play.Press(true, KeyCode.Space, KeyCode.LeftControl);
        Host.Run(1f);
        Play.Press(false, KeyCode.Space, KeyCode.LeftControl, KeyCode.LeftShift);
        Assert.Equal(4f, player.VerticalVelocity, 2);
    }
}
