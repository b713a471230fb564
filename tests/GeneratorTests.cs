using UnityEngine;
using Xunit;

public class GeneratorTests
{
    static void Refuel(string canister, Generator generator)
    {
        // The canister is placed 1.5 above the generator and given one second to fall into the
        // receiver.
        GameObject.Find(canister).transform.position = generator.transform.position + Vector3.up * 1.5f;
        Host.Run(1f);
    }

    [Fact]
    public void FuelStartsEachGeneratorOnceAndTheFourthCompletesTheQuest()
    {
        Play.Level();
        using var log = new Log();
        var quest = Play.Find<TMPro.TMP_Text>("Quest");
        bool complete = false;
        Object.FindObjectOfType<GeneratorGameManager>().onComplite.AddListener(() => complete = true);

        // The first canister is carried in: picked up looking down, lifted by looking up, walked over the receiver.
        Object.FindObjectOfType<PlayerController>().transform.position = new Vector3(-4.5f, 1f, 9f);
        // A pitch of -43 aims down at the canister. The later +43 lifts it back to carry height.
        Play.Mouse(0f, -43f);
        Input.SetMouseButton(0, true);
        Host.Frame();
        Play.Mouse(0f, 43f);
        Play.Hold(0.3f, KeyCode.A);
        Play.Hold(0.2f, KeyCode.W);
        Input.SetMouseButton(0, false);
        Host.Run(0.1f);
        // The start sound plays at once on fueling.
        Assert.Equal(1, log.Count("Activation Sound plays Generator Start"));
        // The loop is timed from fueling. It is still silent at 1.7 seconds and playing by 2.2
        // seconds.
        Host.Run(1.6f);
        Assert.Equal(0, log.Count("Running Sound plays Generator Loop"));
        Host.Run(0.5f);
        Assert.Equal(1, log.Count("Running Sound plays Generator Loop"));

        for (int i = 1; i <= 4; i++)
        {
            var generator = Play.Find<Generator>($"Generator {i}");
            // Generator 1 was already fueled by carrying, so only 2 to 4 are refueled here.
            if (i > 1) Refuel($"Fuel Canister {i}", generator);
            // A canister that is taken in is destroyed.
            Assert.Null(GameObject.Find($"Fuel Canister {i}"));
            Assert.True(generator.IsActive);
            var green = generator.transform.Find("Green Button").GetComponent<InteractiveButton>();
            var red = generator.transform.Find("Red Button").GetComponent<InteractiveButton>();
            Assert.True(green.IsLit);
            Assert.False(red.IsLit);
            Assert.Equal("Генератор работает", green.firstHintText);
            Assert.Equal("Генератор работает. Отключение невозможно", red.firstHintText);
            var fence = new MaterialPropertyBlock();
            generator.transform.Find("Fence").GetComponent<MeshRenderer>().GetPropertyBlock(fence, 0);
            Assert.Equal(new Color(0.3f, 1f, 0.6f), fence.GetColor(Shader.PropertyToID("_BaseColor")));
            // The storm starts with the third generator and is still on after the fourth.
            Assert.Equal(i == 3 || i == 4, StormController.Instance.IsStormActive);
            Assert.Equal(i == 4, complete);
            // The counter shows up to 3/4. The fourth generator replaces it with the evacuation
            // message.
            if (i < 4) Assert.Equal($"Активированно генераторов: {i}/4", quest.text);
        }
        Assert.StartsWith("Сообщение об эвакуации дошло", quest.text);
        Assert.NotNull(GameObject.Find("Green Lantern"));
        // Gives the fourth generator's loop time to start.
        Host.Run(1.5f);
        Assert.Equal(4, log.Count("Activation Sound plays Generator Start"));
        Assert.Equal(4, log.Count("Running Sound plays Generator Loop"));
    }

    [Fact]
    public void ReceiversTakeOnlyFuelAndOnlyOnce()
    {
        Play.Level();
        var generator = Play.Find<Generator>("Generator 1");
        // A ballon is not fuel. It is left in place and the generator stays off.
        Refuel("Spare Ballon", generator);
        Assert.False(generator.IsActive);
        Assert.NotNull(GameObject.Find("Spare Ballon"));
        Refuel("Fuel Canister 1", generator);
        // A generator that is already running takes no second canister, so the count stays at 1/4.
        Refuel("Fuel Canister 2", generator);
        Assert.NotNull(GameObject.Find("Fuel Canister 2"));
        Assert.Equal("Активированно генераторов: 1/4", Play.Find<TMPro.TMP_Text>("Quest").text);
    }

    [Fact]
    public void TheStormBlowsHurtsAndDarkensUntilItIsDisabled()
    {
        Play.Level();
        for (int i = 1; i <= 3; i++) Refuel($"Fuel Canister {i}", Play.Find<Generator>($"Generator {i}"));
        CanvasGroup warning = Play.Find<CanvasGroup>("Storm Warning");
        Assert.Equal(1f, warning.alpha, 1);
        Transform player = Object.FindObjectOfType<PlayerController>().transform;
        OxygenHpController oxygen = OxygenHpController.Instance;
        // Health is expected to read exactly 10 after five seconds of storm.
        oxygen.hp.Value = 10.5f;
        Vector3 standing = player.position;
        Rigidbody spare = Play.Find<Rigidbody>("Spare Ballon");
        // Lifted clear of the floor so the wind can carry it.
        spare.transform.position += Vector3.up * 5f;
        float spareX = spare.transform.position.x;
        Host.Run(5f);
        Assert.Equal(0f, warning.alpha);
        // The wind pushes the player about 3 along +x in five seconds and not at all along z.
        Assert.InRange(player.position.x - standing.x, 2.9f, 3.1f);
        Assert.Equal(standing.z, player.position.z, 2);
        Assert.True(spare.transform.position.x - spareX > 0.2f);
        Assert.Equal(10f, oxygen.hp.Value, 3);
        Assert.True(RenderSettings.fog);
        Assert.True(RenderSettings.fogDensity > 0.015f);
        Light sun = Play.Find<Light>("Directional Light");
        AudioSource embient = Play.Find<AudioSource>("Embient");
        Assert.InRange(sun.intensity, 0.7f, 0.8f);
        Assert.Equal(0.25f, embient.volume, 3);

        // Disabling the storm restores fog, sun, ambience and wind at once, with no frame in
        // between.
        StormController.Instance.enabled = false;
        Assert.False(RenderSettings.fog);
        Assert.Equal(0.002f, RenderSettings.fogDensity);
        Assert.Equal(1f, sun.intensity);
        Assert.Equal(0.5f, embient.volume);
        Assert.Equal(Vector3.zero, StormController.Instance.WindVelocity);
    }

    [Fact]
    public void WalkingIntoTheExitAfterTheFourthGeneratorFliesTheShipAwayThenShowsTheWin()
    {
        Play.Level();
        for (int i = 1; i <= 4; i++) Refuel($"Fuel Canister {i}", Play.Find<Generator>($"Generator {i}"));
        PlayerController player = Object.FindObjectOfType<PlayerController>();
        Camera camera = player.GetComponentInChildren<Camera>();
        Transform ship = GameObject.Find("Ship").transform;
        Vector3 shipStart = ship.position;
        using var log = new Log();
        // Standing just short of the exit, walking backwards enters it. Control is disabled and
        // timeScale drops to 0 from then on.
        player.transform.position = new Vector3(6f, 1f, 17.5f);
        Play.Hold(0.5f, KeyCode.S);
        Assert.False(player.enabled);
        Assert.Equal(0f, Time.timeScale);

        // The ship keeps moving over the next runs even though timeScale stays 0.
        Host.Run(2.3f);
        Assert.Equal(55f, camera.fieldOfView);
        Assert.True(Vector3.Distance(camera.transform.position, ship.position) > 25f);
        Assert.NotNull(GameObject.Find("Departure plasma jet"));
        Assert.Equal(1, log.Count("Ship engine ignition plays Engine_Start"));
        // The engine loop is logged twice by this point.
        Assert.Equal(2, log.Count("Ship engine loop plays Engine_Loop"));

        Host.Run(5f);
        Assert.True(ship.position.z > shipStart.z + 12f);
        Assert.Equal(1, log.Count("Ship flyaway plays Ship_Flyaway"));
        // No canvas is shown during the flyaway. Win appears only after the ship has climbed.
        Assert.Equal("", CanvasController.Instance.GetActiveCanvas());
        Host.Run(3.5f);
        Assert.True(ship.position.y > shipStart.y + 400f);
        Assert.Equal("Win", CanvasController.Instance.GetActiveCanvas());
        Assert.True(Cursor.visible);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(player.enabled);

        // A second Win after the departure does not start it again, so ignition is still logged
        // once.
        CanvasController.Instance.Win();
        Host.Run(1f);
        Assert.Equal("Win", CanvasController.Instance.GetActiveCanvas());
        Assert.Equal(1, log.Count("Ship engine ignition plays"));
    }

    [Fact]
    public void WithNoShipTheWinShowsAtOnce()
    {
        Play.Level();
        // Destroy takes effect at the end of the frame, so a frame has to pass before Win looks
        // for the ship.
        Object.Destroy(GameObject.Find("Ship"));
        Host.Frame();
        using var log = new Log();
        CanvasController.Instance.Win();
        Assert.Equal("Win", CanvasController.Instance.GetActiveCanvas());
        // Without a ship, Win is shown immediately and the missing ship is logged.
        Assert.Equal(1, log.Count("Ship departure needs Ship"));
    }
}
