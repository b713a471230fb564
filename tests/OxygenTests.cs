using UnityEngine;
using Xunit;

public class OxygenTests
{
    static Ballon First => Play.Find<Ballon>("FirstBallon");
    static Ballon Second => Play.Find<Ballon>("SecondBallon");

    [Fact]
    public void TanksDrainWarnAtLowOxygenAndRaiseDeathWhenEmpty()
    {
        Play.Level();
        OxygenHpController oxygen = OxygenHpController.Instance;
        First.SetValue(100);
        Second.SetValue(100);
        // At rest each tank loses about 0.5 per second, 100 down to 99 in two seconds.
        Host.Run(2f);
        Assert.InRange(First.GetValue(), 98.9f, 99.1f);
        Assert.InRange(Second.GetValue(), 98.9f, 99.1f);

        // Running with Shift doubles that, about 1 per tank in one second.
        Play.Hold(1f, KeyCode.S, KeyCode.LeftShift);
        Assert.InRange(First.GetValue(), 97.9f, 98.1f);

        // At 50 health, standing still also costs about 1 per tank per second.
        oxygen.hp.Value = 50;
        Host.Run(1f);
        Assert.InRange(First.GetValue(), 96.9f, 97.1f);

        using var log = new Log();
        First.SetValue(30);
        Second.SetValue(30);
        Host.Run(1f);
        // At 30 per tank the siren plays once and the red vignette and the message under GUI show.
        Assert.Equal(1, log.Count("Low Oxygen Siren plays"));
        Assert.True(GameObject.Find("Red Vignette").GetComponent<UnityEngine.UI.RawImage>().color.a > 0.1f);
        Assert.True(Play.Find<TMPro.TMP_Text>("Critical Oxygen Message").alpha > 0.5f);
        Assert.Equal("GUI", GameObject.Find("Critical Oxygen Message").transform.parent.name);

        // End fills both tanks to 180.
        Play.Hold(0f, KeyCode.End);
        Assert.Equal(180f, First.GetValue(), 0);
        Assert.Equal(180f, Second.GetValue(), 0);

        bool dead = false;
        oxygen.onDead.AddListener(() => dead = true);
        First.SetValue(0);
        Second.SetValue(0);
        // Both tanks empty raise onDead within one frame.
        Host.Frame();
        Assert.True(dead);
    }

    [Fact]
    public void SparesOxygenGoesIntoTheEmptierTankWithinReachOnly()
    {
        Play.Level();
        Ballon spare = Play.Find<Ballon>("Spare Ballon");
        First.SetValue(90);
        Second.SetValue(120);
        Play.Mouse(0f, -22f);
        Host.Frame();
        Assert.True(Object.FindObjectOfType<PlayerInteractor>().TargetInReach);

        using var log = new Log();
        // The first tank (90) is the emptier one and swaps with the spare: it gets 180 and the
        // spare keeps 90, less the drain of that frame.
        Play.Hold(0f, KeyCode.E);
        Assert.Equal(180f, First.GetValue(), 0);
        Assert.InRange(spare.GetValue(), 89.9f, 90f);
        Assert.Equal(1, log.Count("plays Oxygen_Cylinder_Swap"));

        // Backing out of reach keeps the spare targeted, but E does nothing.
        Play.Hold(0.3f, KeyCode.S);
        Assert.Same(spare, Object.FindObjectOfType<PlayerInteractor>().Target);
        Play.Hold(0f, KeyCode.E);
        Assert.InRange(spare.GetValue(), 89.9f, 90f);
        Assert.Equal(1, log.Count("plays Oxygen_Cylinder_Swap"));
    }

    [Fact]
    public void WaterHurtsSplashesOnceAndBlendsInTheUnderwaterLookUntilLeft()
    {
        Play.Level();
        OxygenHpController oxygen = OxygenHpController.Instance;
        var cameraData = Object.FindObjectOfType<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>();
        using var log = new Log();
        // Walking right for 2.6 seconds reaches the water. Health ends between 92 and 96.
        Play.Hold(2.6f, KeyCode.D);
        Host.Run(1f);
        Assert.InRange(oxygen.hp.Value, 92f, 96f);
        Assert.True(oxygen.deadWarning.alpha > 0.9f);
        Assert.Equal(1, log.Count("Water Entry Splash plays Water Splash"));
        Assert.Equal(0.32f, Play.Find<AudioSource>("Underwater Ambience").volume, 3);
        Assert.Equal(1f, Play.Find<UnityEngine.Rendering.Volume>("Immersion Post Processing").weight, 3);
        Assert.True(cameraData.renderPostProcessing);
        Assert.Equal(UnityEngine.Rendering.Universal.CameraOverrideOption.On, cameraData.requiresDepthOption);

        // Once out of the water, damage stops, the underwater effects switch off and the splash
        // does not play again.
        Play.Hold(2f, KeyCode.A);
        float hp = oxygen.hp.Value;
        Host.Run(1f);
        Assert.Equal(hp, oxygen.hp.Value);
        Assert.Equal(0f, oxygen.deadWarning.alpha);
        Assert.False(Play.Find<AudioSource>("Underwater Ambience").isPlaying);
        Assert.Equal(0f, Play.Find<UnityEngine.Rendering.Volume>("Immersion Post Processing").weight);
        Assert.False(cameraData.renderPostProcessing);
        Assert.Equal(1, log.Count("Water Entry Splash plays Water Splash"));
    }

    [Theory]
    [InlineData(40f, 100f, 150f, 150f, 100f, 40f)]
    [InlineData(100f, 40f, 150f, 100f, 150f, 40f)]
    [InlineData(100f, 100f, 150f, 150f, 100f, 100f)]
    [InlineData(100f, 120f, 50f, 100f, 50f, 120f)]
    public void SwapPutsTheSparesOxygenIntoTheEmptierTankOrElseTheSecond(float first, float second, float spare,
        float firstAfter, float secondAfter, float spareAfter)
    {
        Play.Level();
        Ballon target = Play.Find<Ballon>("Spare Ballon");
        First.SetValue(first);
        Second.SetValue(second);
        target.SetValue(spare);
        OxygenHpController.Instance.ChangeBallon(target);
        Assert.Equal(new[] { firstAfter, secondAfter, spareAfter }, new[] { First.GetValue(), Second.GetValue(), target.GetValue() });
    }

    [Fact]
    public void OneEmptyTankLeavesTheWholeCostToTheOther()
    {
        Play.Level();
        First.SetValue(0);
        Second.SetValue(100);
        // With one tank empty the other pays the whole 1 per second.
        Host.Run(1f);
        Assert.Equal(0f, First.GetValue());
        Assert.InRange(Second.GetValue(), 98.9f, 99.1f);
    }
}
