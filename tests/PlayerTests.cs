using UnityEngine;
using Xunit;

public class PlayerTests
{
    static float Stamina(PlayerController player) => Play.Get<FillableVar>(player, "currentStamina").Value;

    [Fact]
    public void WalksSprintsCrouchesJumpsAndLooks()
    {
        Play.Level();
        PlayerController player = Object.FindObjectOfType<PlayerController>();
        var body = player.GetComponent<CharacterController>();

        Play.Hold(1f, KeyCode.S);
        Assert.InRange(player.transform.position.z, -5.2f, -4.8f);

        float z = player.transform.position.z;
        Play.Hold(1f, KeyCode.S, KeyCode.LeftShift);
        Assert.InRange(z - player.transform.position.z, 8.3f, 8.7f);
        Assert.InRange(Stamina(player), 84f, 86f);

        z = player.transform.position.z;
        Play.Hold(1f, KeyCode.W, KeyCode.LeftControl);
        Assert.Equal(1f, body.height);
        Assert.InRange(player.transform.position.z - z, 2f, 2.6f);
        Host.Run(0.5f);
        Assert.Equal(2f, body.height);

        // The spare tank stops the player, stays where it lies and does not keep them from jumping.
        Transform spare = GameObject.Find("Spare Ballon").transform;
        Vector3 lying = spare.position;
        Play.Hold(3f, KeyCode.W);
        Assert.InRange(player.transform.position.z, 1.8f, 1.9f);
        Assert.Equal(lying, spare.position);
        Play.Hold(0.3f, KeyCode.Space);
        Assert.True(player.transform.position.y > 1.5f);
        Assert.InRange(Stamina(player), 79f, 82f);

        Play.Mouse(90f, -100f);
        Assert.InRange(player.transform.forward.x, 0.99f, 1.01f);
        Assert.Equal(85f, player.playerCamera.localRotation.eulerAngles.x, 1);

        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Play.Hold(0f, KeyCode.Escape);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
    }

    [Fact]
    public void SprintAndJumpNeedEnoughStaminaWhichRefillsAfterADelay()
    {
        Play.Level();
        PlayerController player = Object.FindObjectOfType<PlayerController>();
        FillableVar stamina = Play.Get<FillableVar>(player, "currentStamina");
        stamina.Value = 15f;
        Play.Hold(0.5f, KeyCode.Space);
        Assert.Equal(1f, player.transform.position.y, 2);

        stamina.Value = 5f;
        Play.Press(true, KeyCode.S, KeyCode.LeftShift);
        Host.Frame();
        Assert.False(player.IsSprinting);
        Host.Run(0.25f);
        Assert.True(player.IsSprinting);
        Host.Run(1f);
        Assert.False(player.IsSprinting);
        Assert.Equal(0f, stamina.Value);
        Play.Press(false, KeyCode.S, KeyCode.LeftShift);
        Host.Run(0.6f);
        Assert.Equal(0f, stamina.Value);
        Host.Run(1f);
        Assert.InRange(stamina.Value, 20f, 25f);
    }

    [Fact]
    public void CrouchIsKeptUnderALowCeiling()
    {
        Play.Level();
        PlayerController player = Object.FindObjectOfType<PlayerController>();
        var body = player.GetComponent<CharacterController>();
        player.transform.position = new Vector3(-10f, 1f, 5f);
        Play.Hold(2f, KeyCode.W, KeyCode.LeftControl);
        Host.Run(1f);
        Assert.True(player.IsCrouching);
        Assert.Equal(1f, body.height);
        Play.Hold(0.3f, KeyCode.Space);
        Assert.Equal(1f, player.transform.position.y, 1);

        Play.Hold(2f, KeyCode.S);
        Host.Run(1f);
        Assert.False(player.IsCrouching);
        Assert.Equal(2f, body.height);
    }
}
