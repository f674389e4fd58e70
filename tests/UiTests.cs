/*
 * Tests that load scenes through the static Game helpers, advance time with Step and then check UI
 * components found in the loaded scene. Each test builds its own scene state with Start, so the
 * tests do not depend on one another's order.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;
using Object = UnityEngine.Object;

/// <summary>The UI parts and the timers they rest on, in the scenes as the player builds them, time stepped.</summary>
public class UiTests
{
    [Fact]
    public void TimerCountsDownAndBlinks()
    {
        Start(SCENES.MINIGAME_LASER_JUMPING);
        LaserJumpingUIHandler.instance.forceRender(true);
        Step(0.02f);
        var timer = Object.FindObjectOfType<DigitalTimerCountdown>();
        timer.currentTime = 5.5f;
        Step(0.02f);
        Assert.Equal("05.50", timer.text.text);
        timer.currentTime = 0;
        Step(0.02f);
        // Setting the time to zero ends the countdown within one 0.02 s step: the text is cleared,
        // currentTime reads -1 and timeUp is set.
        Assert.Equal(("", -1f, true), (timer.text.text, timer.currentTime, timer.timeUp));
        // The blink is traced here: about 0.47 s after time-up the text shows "00:00", 0.3 s later
        // it is blank again, and after 3 more seconds it shows "00:00" once more.
        Step(0.45f);
        Assert.Equal("00:00", timer.text.text);
        Step(0.3f);
        Assert.Equal("", timer.text.text);
        Step(3);
        Assert.Equal("00:00", timer.text.text);
    }

    [Fact]
    public void SpinnerShowsWhileLoadingAndTurnsOnlyAfterItsTimeStep()
    {
        Start(SCENES.MINIGAME_LASER_JUMPING);
        var handler = Object.FindObjectOfType<UIHandler>();
        handler.SetLoading(true);
        Step(0.02f);
        var spinner = handler.UI.transform;
        Assert.True(handler.UI.activeSelf);
        Step(0.06f);
        Assert.Equal(0, spinner.localEulerAngles.z, 2);
        Step(0.08f);
        // At 0.08 s the spinner has not turned yet; by 0.16 s it has turned one step. Unity
        // reports a −30° turn as 330°.
        Assert.Equal(330, spinner.localEulerAngles.z, 2);
        handler.SetLoading(false);
        Step(0.02f);
        Assert.False(handler.UI.activeSelf);
    }

    [Fact]
    public void ResizeKeepsItsMinimumSize()
    {
        Start(SCENES.MAIN_MENU);
        var panel = Object.FindObjectOfType<Resize>();
        Step(0.02f);
        Assert.Equal(new Vector2(1200, 600), panel.GetComponent<RectTransform>().sizeDelta);
        panel.canvas.sizeDelta = new Vector2(3000, 2000);
        Step(0.02f);
        // The panel starts at 1200×600. With a 3000×2000 canvas it becomes 1500×1000, which is
        // half the canvas.
        Assert.Equal(new Vector2(1500, 1000), panel.GetComponent<RectTransform>().sizeDelta);
    }

    [Fact]
    public void ReturnCodeActionsRunOnceAfterOneSecond()
    {
        int runs = 0;
        // The handler is subscribed before the first Start so that the first load counts. The
        // second Start in the same test must not add another run.
        LobbyOnReturnCodeExecution.OnReturnCodeExecution += () => runs++;
        Start(SCENES.LOBBY_RUNNING);
        Step(0.9f);
        Assert.Equal(0, runs);
        Step(0.2f);
        Assert.Equal(1, runs);
        Start(SCENES.LOBBY_RUNNING);
        Step(1.2f);
        Assert.Equal(1, runs);
    }

    [Fact]
    public void WaitAndIntervalGoOnAcrossSceneLoads()
    {
        Start(SCENES.MAIN_MENU);
        int waited = 0, ticks = 0;
        HelperFunction.Wait(1, () => waited++);
        HelperFunction.Interval(1, () => ticks++);
        UnityEngine.SceneManagement.SceneManager.LoadScene(SCENES.LOBBY);
        Step(0.9f);
        // At 0.9 s the interval has already ticked once but the wait has not fired. At 3.1 s the
        // counts are one wait and four ticks.
        Assert.Equal((0, 1), (waited, ticks));
        Step(2.2f);
        Assert.Equal((1, 4), (waited, ticks));
    }

    [Fact]
    public void GameInformationHidesAfterItsTimeUnlessANewerMessageCame()
    {
        Start(SCENES.MULTIPLAYER_TEST);
        REFERENCE.UI.GameInformation.Display("first", 1);
        Step(0.5f);
        REFERENCE.UI.GameInformation.Display("second", 1, 20);
        Step(0.6f);
        // At 1.1 s the first message's 1-second timeout has passed, but the newer text and its
        // font size of 20 are still shown.
        Assert.Equal(("second", 20), (TextOf("GameInformation"), GameObject.Find("GameInformation").GetComponent<Text>().fontSize));
        Step(0.5f);
        Assert.Null(TextOf("GameInformation"));
    }
}
