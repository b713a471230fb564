using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class TerminalTests
{
    [Fact]
    public void IntroTypesItsLinesWhilePausedThenLetsTimeRun()
    {
        Play.Empty();
        CanvasController canvases = new GameObject("Canvas Controller").AddComponent<CanvasController>();
        var terminal = new GameObject("Terminal");
        terminal.SetActive(false);
        TerminalText intro = terminal.AddComponent<TerminalText>();
        TMP_Text output = terminal.AddComponent<TextMeshProUGUI>();
        Level.Set(intro, "output", output);
        Level.Set(intro, "lines", new[] { new TerminalText.TerminalLine { text = "Hi" }, new TerminalText.TerminalLine { text = "<b>Go</b>" } });
        bool finished = false;
        intro.onFinish.AddListener(() => finished = true);
        terminal.SetActive(true);

        var shown = new List<int>();
        for (int frame = 0; frame < 600 && !finished; frame++)
        {
            Host.Frame();
            if (finished) break;
            Assert.Equal(0f, Time.timeScale);
            Assert.True(canvases.blockChange);
            shown.Add(output.maxVisibleCharacters);
        }

        // "Hi", the line break (shown at once) and "Go": the tag is not counted.
        Assert.Equal(new[] { 1, 2, 4, 5 }, shown.Distinct());
        Assert.True(finished);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(canvases.blockChange);
    }

    [Fact]
    public void DisablingTheTerminalEndsItAtOnceAndWithoutACanvasControllerNothingPauses()
    {
        Level.Load();
        Host.Frame();
        TerminalText intro = Object.FindObjectOfType<TerminalText>();
        Assert.Equal(0f, Time.timeScale);
        intro.enabled = false;
        Assert.False(intro.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(CanvasController.Instance.blockChange);

        Play.Empty();
        using var log = new Log();
        var terminal = new GameObject("Terminal").AddComponent<TerminalText>();
        bool finished = false;
        terminal.onFinish.AddListener(() => finished = true);
        Host.Frame();
        Assert.Equal(1, log.Count("TerminalText requires a CanvasController"));
        Assert.Equal(1f, Time.timeScale);
        terminal.enabled = false;
        Assert.False(finished);
    }
}
