/*
 * Each test gets a new Scene, whose constructor resets the engine's static world. Console output
 * is captured so every sound line becomes an entry in Sounds, and one frame runs so each Start has
 * happened. Tests drive play as the example does, through Press, Wait, Enter, PutDisc and direct
 * pad states. Until runs frames until a condition holds and fails after 1000. Tutorial and
 * InAction bring the game to the tutorial or the action round with the given pads connected.
 */
using UnityEngine;
using XInputDotNetPure;
using Xunit;

// The engine stand-in is static: these tests stay in one class, so xunit runs them one at a time.
public class GameTests
{
    private readonly Scene scene = new Scene();
    private readonly GameManager game;
    private readonly StringWriter heard = new StringWriter();

    public GameTests()
    {
        game = scene.game;
        // Field initializers, including the Scene, run before this body, so anything printed while
        // building the scene is not captured.
        Console.SetOut(heard);
        // After this frame every component has run Start, so each test begins at the title.
        Engine.Frame(Scene.FrameTime);
    }

    /// <summary>
    /// Each captured line becomes one entry with its "sound:" prefix removed.
    /// </summary>
    private string[] Sounds => heard.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Replace("sound:", "").Trim()).ToArray();

    private void Until(Func<bool> condition)
    {
        for (int frame = 0; !condition(); frame++)
        {
            // 1000 frames are 20 s of game time.
            Assert.True(frame < 1000, "the condition never came");
            Engine.Frame(Scene.FrameTime);
        }
    }

    /// <summary>
    /// Pad numbers are 1-based; the single Start press leaves the title for the tutorial.
    /// </summary>
    private void Tutorial(params int[] pads)
    {
        foreach (int pad in pads) GamePad.pads[pad - 1].IsConnected = true;
        scene.Press(1, "Start");
    }

    private void InAction()
    {
        // With pads 1 and 2 connected, the second Start leaves the tutorial; frames then run until
        // the action round.
        Tutorial(1, 2);
        scene.Press(1, "Start");
        Until(() => game.roundState == Rounds.Action);
    }

    [Fact]
    public void TitleStartPlaysCatchStartsMusicAndLeavesTheTop()
    {
        Assert.Equal(game.cameraTopPosition, game.transform.position);
        Assert.False(game.scoreText.gameObject.activeSelf || scene.disc.gameObject.activeSelf);
        Assert.All(scene.players, p => Assert.False(p.gameObject.activeSelf));

        Tutorial(1);

        Assert.Equal(new[] { "catch", "music" }, Sounds);
        Assert.True(game.soundMan.bgm.isPlaying);
        scene.Wait(0.1f);
        // The camera has moved from the top toward the tutorial position.
        Assert.True(game.transform.position.z < game.cameraTopPosition.z);
        Assert.All(game.startTexts, t => Assert.True(t.color.a < 1));
    }

    [Fact]
    public void BackInTheTutorialFlipsAIFill()
    {
        Tutorial(1);
        scene.Press(1, "Back");
        Assert.Equal("AI fill is enabled", game.AIFillNotice.text);
        scene.Press(1, "Back");
        Assert.Equal("AI fill is disabled", game.AIFillNotice.text);
        Assert.Equal(new[] { "catch", "music", "throw", "throw" }, Sounds);
    }

    [Fact]
    public void TutorialStartActivatesTheSlotsOfConnectedPadsOrTheAI()
    {
        Tutorial(1, 3);
        scene.Press(1, "Start");
        // With AI fill off, only the slots of connected pads 1 and 3 become active.
        Assert.Equal(new[] { true, false, true, false }, scene.players.Select(p => p.gameObject.activeSelf));
        Assert.False(game.isTutoring);
        Assert.Equal("catch", Sounds.Last());

        // Back turns AI fill on, so the next Start also fills slots 2 and 4 with AI players.
        scene.Press(1, "Back");
        scene.Press(1, "Start");
        Assert.All(scene.players, p => Assert.True(p.gameObject.activeSelf));
        Assert.Equal(new[] { false, true, false, true }, scene.players.Select(p => p.AIControlled));
    }

    [Fact]
    public void WarmUpThenTheFirstCountdown()
    {
        game.cameraGamePosition = new Vector3(-11, 20.5f, 0.5f); // x is reached from below
        Tutorial(1);
        scene.Press(1, "Start");
        Until(() => game.scoreText.gameObject.activeSelf);
        Assert.Equal("warming up", game.scoreText.text);
        Assert.False(scene.disc.gameObject.activeSelf);

        Until(() => scene.disc.gameObject.activeSelf);
        Assert.All(game.startTexts, t => Assert.False(t.gameObject.activeSelf));
        Assert.All(game.startTexts, t => Assert.Equal(1, t.color.a));
        Assert.Equal(new Vector3(-11.5f, 0, 0), scene.disc.transform.position);

        Until(() => game.setupText.gameObject.activeSelf);
        Assert.Equal("READY?", game.setupText.text);
        scene.Wait(0.1f);
        // Expected scale is the curve at 0.1 s, about 0.333.
        Assert.Equal(game.scaleCurve.Evaluate(0.1f), game.setupText.rectTransform.localScale.x, 0.001f);
        Until(() => game.setupText.text == "GO!");
        Assert.Equal(Rounds.Setup, game.roundState);
        Until(() => game.roundState == Rounds.Action);
        Assert.Equal("startRound", Sounds.Last());
    }

    [Fact]
    public void AGoalScoresCelebratesAndResetsTheRound()
    {
        InAction();
        scene.players[0].transform.position = new Vector3(5, 0, 5);
        scene.Enter(0, 0);

        Assert.Equal("score", Sounds.Last());
        // The scorer's speed is expected to double from 6 to 12.
        Assert.Equal(12, scene.players[0].moveSpeed);
        // The goal's confetti is expected to burst again at speed 10.
        Assert.Equal(10, Scene.Particles(scene.goals[0].confetti)[0].velocity.magnitude, 0.001f);
        Until(() => Sounds.Last() == "endRound");
        Assert.Equal("RED SCORE !", game.goalText.text);
        Assert.Equal(1, game.goalText.rectTransform.localScale.x);

        Until(() => game.roundState == Rounds.Setup);
        // The player returns to its slot's start at (-20, 0, -4) from (5, 0, 5).
        Assert.Equal(new Vector3(-20, 0, -4), scene.players[0].transform.position);
        Assert.Equal(game.goodSpawn.position, scene.disc.transform.position);
    }

    [Fact]
    public void TheScoreShowsTeamTwoFirstAndHighlightsOnePointFromTheLimit()
    {
        InAction();
        scene.Enter(0, 0);
        // RED has just scored, yet the text reads "0 - 1": team two's score is shown first.
        Assert.Equal("0 - 1", game.scoreText.text);
        Until(() => game.roundState == Rounds.Action);
        scene.Enter(0, 0);
        // At 2 points, one short of scoreLimit 3, the number is wrapped in a colour tag.
        Assert.Equal("0 - <color=#FF9A9AFF>2</color>", game.scoreText.text);
    }

    [Fact]
    public void TheLimitWinsUntilStartBeginsANewGame()
    {
        InAction();
        // Three BLUE goals reach scoreLimit 3.
        for (int goal = 0; goal < 3; goal++)
        {
            Until(() => game.roundState == Rounds.Action);
            scene.Enter(1, 1);
        }
        Until(() => game.goalText.gameObject.activeSelf);
        Assert.Equal("BLUE WIN !", game.goalText.text);
        Assert.Equal("win", Sounds.Last());
        // With the disc far out of view for 5 s, the round stays Win.
        scene.PutDisc(new Vector3(100, 0, 100), Vector3.zero);
        scene.Wait(5);
        Assert.Equal(Rounds.Win, game.roundState);

        scene.Press(2, "Start");
        Assert.Equal(Rounds.Setup, game.roundState);
        Assert.Equal("0 - 0", game.scoreText.text);
        Assert.False(game.goalText.gameObject.activeSelf);
    }

    [Fact]
    public void AFlyingDiscFacesItsFlightAndSoundsItsStops()
    {
        InAction();
        scene.PutDisc(new Vector3(-11.5f, -2, 0), new Vector3(3, -4, 0));
        // The velocity (3, -4, 0) has length 5, so its direction is (0.6, -0.8, 0).
        Assert.Equal(new Vector3(0.6f, -0.8f, 0), scene.disc.transform.forward);
        Assert.Equal(7 / 40f, scene.disc.BGSSource.pitch);
        Assert.Equal(7 / 40f, scene.disc.BGSSource.volume);
        Assert.Equal("flight", Sounds.Last());

        scene.PutDisc(new Vector3(-11.5f, -2, 0), Vector3.zero);
        // The disc rests first at y -2 and then at y 0; the collision that follows is expected to
        // play ground, then impact.
        scene.PutDisc(new Vector3(-11.5f, 0, 0), Vector3.zero);
        scene.disc.gameObject.SendMessage("OnCollisionEnter");
        Assert.Equal(new[] { "flight", "ground", "impact" }, Sounds.TakeLast(3));
        Assert.False(scene.disc.BGSSource.isPlaying);
    }

    [Fact]
    public void ADiscOutOfViewIsCastBackOrResetsTheRound()
    {
        InAction();
        scene.PutDisc(new Vector3(10, 1, 2), new Vector3(10, 0, 0));
        // A disc past the right edge is put back at x 4.25, the right edge's outer face (4 + 0.5 /
        // 2).
        Assert.Equal(new Vector3(4.25f, 1, 2), scene.disc.transform.position);

        scene.PutDisc(new Vector3(100, 0, 100), Vector3.zero);
        // With outTimerLimit 1, 0.9 s out of view keeps the round going; 0.2 s more passes the
        // limit, so Setup follows and the disc is back at the centre.
        scene.Wait(0.9f);
        Assert.Equal(Rounds.Action, game.roundState);
        scene.Wait(0.2f);
        Assert.Equal(Rounds.Setup, game.roundState);
        Assert.Equal(new Vector3(-11.5f, 0, 0), scene.disc.transform.position);
    }

    [Fact]
    public void ConfettiIsDampedAlongItsCurveForOneSecond()
    {
        ParticleSystem confetti = scene.goals[0].confetti;
        AnimationCurve curve = confetti.GetComponent<ConfettiBehaviour>().speedCurve;
        // 10 × 0.902 gives an expected speed of 9.02.
        float speed = 10 * curve.Evaluate(0.1f);
        Assert.Equal(speed, Scene.Particles(confetti)[0].velocity.magnitude, 0.001f);
        Engine.Frame(Scene.FrameTime);
        Assert.Equal(speed * curve.Evaluate(0.2f), Scene.Particles(confetti)[0].velocity.magnitude, 0.001f);

        // After more than a second the speed stops changing.
        scene.Wait(1);
        speed = Scene.Particles(confetti)[0].velocity.magnitude;
        scene.Wait(1);
        Assert.Equal(speed, Scene.Particles(confetti)[0].velocity.magnitude);
    }

    [Fact]
    public void ALabelFollowsItsPlayerWithAViewportOffset()
    {
        // Player 1 at (-20, 0, -4) under the camera at (-11.5, 40.5, 60.5) with a 32 by 18 view of 1920 by 1080.
        Vector3 label = scene.labels[0].transform.position;
        // x = ((-20 + 11.5) / 32 + 0.5) × 1920 = 0.234375 × 1920 = 450.
        Assert.Equal(450, label.x, 0.01f);
        Assert.Equal((-64.5f / 18 + 0.5f + 0.05f) * 1080, label.y, 0.01f);
    }

    [Fact]
    public void EscapeQuits()
    {
        // Engine.Frame clears pressed keys at its end, so escape counts only in the next frame.
        bool quit = false;
        Application.quitting += () => quit = true;
        Input.Press("escape");
        Engine.Frame(Scene.FrameTime);
        Assert.True(quit);
    }

    [Fact]
    public void AHeldButtonCountsOnce()
    {
        GamePad.pads[0].IsConnected = true;
        // Start held through 50 frames counts once: a single catch and music, and the game is
        // still tutoring.
        GamePad.pads[0].Buttons.Start = ButtonState.Pressed;
        scene.Wait(1);
        Assert.Equal(new[] { "catch", "music" }, Sounds);
        Assert.True(game.isTutoring);
    }

    [Fact]
    public void GoalsCountOnlyInActionAndForTheOwnersTeam()
    {
        Tutorial(1, 2);
        scene.Press(1, "Start");
        Until(() => game.roundState == Rounds.Setup);
        // A goal during Setup does not count.
        scene.Enter(0, 0);
        Until(() => game.roundState == Rounds.Action);
        // Slot 1 is BLUE, and goal 0 belongs to RED, so this entry scores nothing.
        scene.Enter(1, 0);
        Assert.Equal("0 - 0", game.scoreText.text);
        Assert.Equal(6, scene.players[1].moveSpeed);
        Assert.DoesNotContain("score", Sounds);
    }

    [Fact]
    public void AResetDropsAHeldDisc()
    {
        PlayerController player = scene.players[0];
        player.fakeFrisbee.SetActive(true);
        player.realFrisbee.useGravity = false;
        player.moveSpeed = 12;
        // ResetRound is called directly, with no frame in between.
        game.ResetRound();
        Assert.False(player.fakeFrisbee.activeSelf);
        Assert.True(player.realFrisbee.useGravity);
        Assert.Equal(6, player.moveSpeed);
    }
}
