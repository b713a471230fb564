using UnityEngine;
using Xunit;

public class ItemTests
{
    [Fact]
    public void LookedAtItemShowsItsHintAndIsCarriedWhileTheButtonIsHeld()
    {
        Play.Level();
        PlayerInteractor interactor = Object.FindObjectOfType<PlayerInteractor>();
        Ballon spare = Play.Find<Ballon>("Spare Ballon");
        // From spawn a pitch of -22 aims at the spare. Backing off for 0.3 seconds keeps it
        // targeted but out of reach, with the hint dimmed to alpha 0.2 to 0.4.
        Play.Mouse(0f, -22f);
        Play.Hold(0.3f, KeyCode.S);
        Host.Run(0.5f);
        Assert.Same(spare, interactor.Target);
        Assert.False(interactor.TargetInReach);
        TextMesh hint = Play.Find<TextMesh>("Spare Ballon_Hint");
        Assert.InRange(hint.color.a, 0.2f, 0.4f);

        Play.Hold(0.3f, KeyCode.W);
        Host.Run(0.5f);
        Assert.True(interactor.TargetInReach);
        Assert.Equal("O₂ - [100%]\nПоменять - [E]", hint.text);
        Assert.Equal(1f, hint.color.a, 2);
        Assert.True(Play.Find<MeshRenderer>("Outline").enabled);

        using var log = new Log();
        Vector3 standing = interactor.transform.position;
        Input.SetMouseButton(0, true);
        Host.Frame();
        Assert.Same(spare, interactor.Held);
        Assert.Equal(1, log.Count("Spare Ballon plays Metal_Handle"));
        Play.Mouse(0f, 30f);
        Host.Run(1f);
        // A held item follows a point 2.5 in front of the ray origin. Carrying it must not move
        // the player.
        Vector3 inFront = interactor.RayOrigin.position + interactor.RayOrigin.forward * 2.5f;
        Assert.True(Vector3.Distance(spare.transform.position, inFront) < 0.5f);
        Assert.True(Vector3.Distance(standing, interactor.transform.position) < 0.01f);

        Input.SetMouseButton(0, false);
        Host.Run(1f);
        Assert.Null(interactor.Held);
        // Once released it falls and rests at a height of about 0.3.
        Assert.InRange(spare.transform.position.y, 0.29f, 0.31f);
    }

    /// <summary>
    /// The small lift plus a downward speed of 3 makes a hit fast enough to be heard.
    /// </summary>
    static void Drop(Rigidbody body)
    {
        body.transform.position += Vector3.up * 0.1f;
        body.velocity = Vector3.down * 3f;
        Host.Run(0.1f);
    }

    [Fact]
    public void ItemsHittingASurfacePlayTheirImpactClipsAtMostOncePerCooldown()
    {
        Play.Level();
        using var log = new Log();
        Rigidbody canister = Play.Find<Rigidbody>("Fuel Canister 1");
        canister.transform.position += Vector3.up * 2f;
        Play.Find<Rigidbody>("Spare Ballon").transform.position += Vector3.up * 2f;
        Host.Run(1f);
        Assert.Equal(1, log.Count("Fuel Canister 1 plays Generic_Impact_"));
        Assert.Equal(1, log.Count("Spare Ballon plays Metal_Impact_"));

        Drop(canister);
        // The second drop lands within 0.1 seconds of the first and is muted. Together with the
        // first fall that gives 2.
        Drop(canister);
        Assert.Equal(2, log.Count("plays Generic_Impact_"));
        // Drops 0.3 seconds apart all play, 8 clips in total, so the cooldown lies between 0.1 and
        // 0.3 seconds.
        for (int i = 0; i < 6; i++)
        {
            Host.Run(0.2f);
            Drop(canister);
        }
        var clips = log.Lines.FindAll(line => line.Contains("plays Generic_Impact_"));
        Assert.Equal(8, clips.Count);
        // Whole log lines differ, so the same impact clip never plays twice in a row.
        for (int i = 1; i < clips.Count; i++) Assert.NotEqual(clips[i - 1], clips[i]);
    }

    [Fact]
    public void SlowTouchesAreSilentAndOnlyItemsInReachArePickedUp()
    {
        Play.Level();
        using var log = new Log();
        // A 0.01 drop is too slow to make a sound.
        Play.Find<Rigidbody>("Fuel Canister 1").transform.position += Vector3.up * 0.01f;
        Host.Run(0.5f);
        Assert.Equal(0, log.Count("plays Generic_Impact_"));

        PlayerInteractor interactor = Object.FindObjectOfType<PlayerInteractor>();
        Play.Mouse(0f, -22f);
        Play.Hold(0.3f, KeyCode.S);
        Assert.False(interactor.TargetInReach);
        Input.SetMouseButton(0, true);
        Host.Frame();
        Input.SetMouseButton(0, false);
        // The button press out of reach picks nothing up.
        Assert.Null(interactor.Held);
        Assert.False(interactor.Target.IsHeld);

        var button = GameObject.Find("Generator 1").transform.Find("Green Button").GetComponent<InteractiveButton>();
        // Buttons take a press but are never carried.
        button.LookStart(interactor);
        button.LMB();
        Assert.False(button.IsHeld);
    }
}
