/*
 * xUnit tests run the lane that Program.Lane builds frame by frame on the stub host and check how
 * DefendersScript spawns, moves, holds and scores its opponents and how it answers the player's
 * kill and bite calls. Each test clears the host, seeds the generator with 3 so that spawns repeat
 * from run to run, and starts with 100 lives so the game does not end early. Opponent, State and X
 * read the newest opponent, its body's animator state and its world x. RunUntil plays the player's
 * part by killing a holding opponent whenever the player idles.
 */
using System;
using UnityEngine;
using Xunit;

public class LaneTests
{
    readonly DefendersScript lane;
    readonly Animator player;

    public LaneTests()
    {
        Host.Clear();
        LivesScript.lives = 100;
        UnityEngine.Random.InitState(3);
        lane = Program.Lane();
        player = lane.player.GetComponent<Animator>();
    }

    Transform Opponent { get { return lane.nextPlayerObject.transform; } }
    /// <summary>
    /// The body is the prefab's first child; if it was never played, its state reads null, which
    /// StateOf turns into "default".
    /// </summary>
    string State { get { return Program.StateOf(Opponent.GetChild(0)); } }
    float X { get { return Opponent.position.x; } }

    static void Run(float seconds)
    {
        // Runs the host loop without RunUntil's player part, so an opponent that holds the player
        // stays held.
        Host.Run(seconds, 1f / 30f);
    }

    // Runs frames until the condition holds, playing the player's part: a standing opponent that
    // holds the player is bitten, and the player runs on.
    void RunUntil(Func<bool> condition)
    {
        for (int frame = 0; !condition(); frame++)
        {
            // A guard: a condition that never holds fails the test after 100000 frames instead of
            // looping forever.
            Assert.True(frame < 100000);
            if (player.state == "player_idle")
            {
                lane.KillNextPlayer();
                player.Play("player_run");
            }
            AdTests.Frame();
        }
    }

    // Runs until an opponent spawns whose animator starts in this state.
    void Spawn(string state)
    {
        GameObject last = lane.nextPlayerObject;
        RunUntil(() =>
        {
            // last moves on at every check, so only a new spawn whose state matches ends the wait,
            // and spawns of other kinds are passed over.
            bool spawned = lane.nextPlayerObject != last;
            last = lane.nextPlayerObject;
            return spawned && State == state;
        });
    }

    [Fact]
    public void AnOpponentSpawnsOnTheFirstFrameAndAfterEverySixUnitsOfScroll()
    {
        AdTests.Frame();
        Transform first = Opponent;
        Assert.Same(lane.transform, first.parent);
        // The first opponent spawns on the first frame as a child of the lane, at x 5, as a
        // runner.
        Assert.Equal(5f, X, 3);
        Assert.Equal("def_run", State);
        RunUntil(() => Opponent != first);
        // The next spawn is expected after six units of scroll, and the 0.11 tolerance allows the
        // check to land a frame or so off that mark.
        Assert.Equal(-6f, lane.transform.position.x, 0.11f);
        Assert.Equal(5f, X, 0.11f);
    }

    [Fact]
    public void TheFirstFiveAreRunnersAndNoMoreThanElevenRunInARow()
    {
        // Raised because 300 spawns let many runners past the line.
        LivesScript.lives = 1000;
        int spawned = 0, streak = 0, runners = 0, slides = 0;
        GameObject last = null;
        RunUntil(() =>
        {
            if (lane.nextPlayerObject != last)
            {
                last = lane.nextPlayerObject;
                spawned++;
                // streak counts runners in a row, and a standing opponent, whose state reads
                // "default", resets it to 0.
                streak = State == "default" ? 0 : streak + 1;
                // For the first five spawns, the streak must equal the spawn count, so all of them
                // are runners; no streak may pass 11.
                Assert.True((spawned > 5 || streak == spawned) && streak <= 11);
                runners += streak > 0 ? 1 : 0;
                slides += State == "def_run_slide" ? 1 : 0;
            }
            return spawned == 300;
        });
        // About 1 in 11 runners slides.
        Assert.InRange(slides, runners / 20, runners / 6);
    }

    [Theory]
    [InlineData("player_run")]
    [InlineData("player_runbite")]
    public void TheLaneScrollsWhileThePlayerRuns(string state)
    {
        player.Play(state);
        AdTests.Frame();
        Run(1f);
        // Both running states scroll the lane, reaching -3 after a second.
        Assert.Equal(-3f, lane.transform.position.x, 3);
    }

    [Fact]
    public void AStandingOpponentIsHeldAtTheStopPositionAndThePlayerIdles()
    {
        // A standing opponent is expected to stop at the lane's stopPosition of 2.5, set in
        // Program.Lane.
        Spawn("default");
        Run(1f);
        Assert.Equal("player_idle", player.state);
        Assert.Equal(2.5f, X, 3);
        float held = lane.transform.position.x;
        Run(1f);
        // While the player idles, the lane does not scroll at all.
        Assert.Equal(held, lane.transform.position.x);
    }

    [Fact]
    public void AHeldOpponentDodgesNowAndThenWhileThePlayerIsIdle()
    {
        Spawn("default");
        // Thirty seconds give the random dodge ample chances, with the seed fixed.
        Run(30f);
        Assert.Equal("player_idle", player.state);
        Assert.Equal("def_dodge", State);
    }

    [Fact]
    public void ARunnerRunsAtItsSpeedAndDistractsTheRefereeInItsWindow()
    {
        Animator referee = lane.player.GetComponent<TestScript>().referee.GetComponent<Animator>();
        AdTests.Frame();
        float x = X;
        for (int frame = 0; frame < 55; frame++)
        {
            AdTests.Frame();
            // Per-frame travel between 3.75/30 and 5.2/30, with 1e-4 of slack for float rounding.
            Assert.InRange(x - X, 3.75f / 30 - 1e-4f, 5.2f / 30 + 1e-4f);
            x = X;
            // The referee is distracted exactly while x lies strictly between -0.625 and 1.875.
            Assert.Equal(x < 1.875f && x > -0.625f, referee.state == "ref_crab_distracted");
        }
        // At 3.75/30 or more per frame, 55 frames carry x from 5 to below -1.875, past the
        // window's -0.625 end, so the referee is back in its normal state.
        Assert.Equal("ref_crab", referee.state);
    }

    [Fact]
    public void ASlidingRunnerSlidesOneFasterAndIsNeitherBittenNorKilled()
    {
        Spawn("def_run_slide");
        float x = X;
        AdTests.Frame();
        Assert.Equal("def_slide", State);
        // The same bounds as a plain runner's, each one unit a second higher.
        Assert.InRange(x - X, 4.75f / 30 - 1e-4f, 6.2f / 30 + 1e-4f);
        // At x below 1.9 a live runner would be inside both the bite range and the kill range.
        RunUntil(() => X < 1.9f);
        Assert.False(lane.IsBiteSafe());
        // KillRunner is expected to report true, yet the slider stays alive.
        Assert.True(lane.KillRunner());
        Assert.True(lane.nextPlayerAlive);
    }

    [Fact]
    public void ARunnerPastTheLineCostsOneLifeOnceAndTheLastEndsTheGame()
    {
        LivesScript.lives = 2;
        AdTests.Frame();
        Transform first = Opponent;
        RunUntil(() => Opponent != first);
        // The life is lost only once the runner is past -2.5.
        Assert.True(first.position.x < -2.5f);
        Assert.Equal(1, LivesScript.lives);
        // The buzzer plays on the runner's own AudioSource, copied from the prefab.
        Assert.Same(lane.buzzerSound, first.GetComponent<AudioSource>().lastPlayed);
        RunUntil(() => LivesScript.lives == 0);
        Assert.Equal("player_caught", player.state);
        // A runner that has scored runs on to -6.
        Run(5f);
        // X reads the newest opponent, which is expected to stop between -6.08 and -6.
        Assert.InRange(X, -6.08f, -6f);
    }

    [Theory]
    [InlineData("def_die")]
    [InlineData("def_rat")]
    [InlineData("def_run_slide")]
    public void DeadRatAndSlidingOpponentsCostNoLife(string state)
    {
        Spawn(state == "def_run_slide" ? state : "def_run");
        // Stops the runner short of the -2.5 line before changing its state.
        RunUntil(() => X < -2f);
        Transform opponent = Opponent;
        int lives = LivesScript.lives;
        if (state == "def_die")
        { lane.KillNextPlayer(); }
        else
        { opponent.GetChild(0).GetComponent<Animator>().Play(state); }
        RunUntil(() => opponent.position.x < -2.5f);
        // No new spawn came in between, so the opponent checked is still the newest.
        Assert.Same(opponent, Opponent);
        Assert.Equal(lives, LivesScript.lives);
    }

    [Theory]
    [InlineData("def_run", -6.25f)]
    [InlineData("default", 0.8f)]
    public void WhenThePlayerIsCaughtTheOpponentRushesToItsPlace(string state, float place)
    {
        Spawn(state);
        player.Play("player_caught");
        Run(3f);
        // A runner is expected to end just under -6.25 and a standing opponent just under 0.8, at
        // most 0.1 short.
        Assert.InRange(X, place - 0.101f, place + 0.001f);
        Assert.InRange(Opponent.position.y, 0.45f, 0.49f);
        Assert.InRange(Opponent.position.z, 0.9f, 0.97f);
    }

    [Fact]
    public void KillRunnerKillsARunnerInTheKillRange()
    {
        AdTests.Frame();
        // At x 5 the runner is outside the kill range.
        Assert.False(lane.KillRunner());
        RunUntil(() => X < 3.7f);
        Assert.True(lane.KillRunner());
        Assert.Equal("def_die", State);
        // The stub's AudioSource records Play by setting isPlaying.
        Assert.True(Opponent.GetComponent<AudioSource>().isPlaying);
    }

    [Theory]
    [InlineData("def_run", -1.3f)]
    [InlineData("default", 3.7f)]
    public void KillRunnerSparesARunnerPastTheRangeAndAStandingOpponent(string state, float x)
    {
        Spawn(state);
        RunUntil(() => X < x);
        // A runner below -1.3 is past the kill range, and a standing opponent at 3.7 is never
        // killed.
        Assert.False(lane.KillRunner());
        Assert.True(lane.nextPlayerAlive);
    }

    [Fact]
    public void ABiteIsSafeOnALiveOpponentInTheBiteRange()
    {
        AdTests.Frame();
        Assert.False(lane.IsBiteSafe());
        // The bite range starts just below 1.95 and ends between -0.55 and -0.8.
        RunUntil(() => X < 1.95f);
        Assert.True(lane.IsBiteSafe());
        RunUntil(() => X < -0.55f);
        Assert.True(lane.IsBiteSafe());
        RunUntil(() => X < -0.8f);
        Assert.False(lane.IsBiteSafe());
        Spawn("def_run");
        RunUntil(() => X < 1.95f);
        lane.KillNextPlayer();
        // A dead opponent inside the range is no longer safe to bite.
        Assert.False(lane.IsBiteSafe());
    }

    [Fact]
    public void KillNextPlayerKillsTheOpponentWhereverItIsAndOnlyOnce()
    {
        AdTests.Frame();
        // The opponent is killed at x 5, outside both ranges.
        lane.KillNextPlayer();
        Assert.Equal("def_die", State);
        Assert.True(Opponent.GetComponent<AudioSource>().isPlaying);
        Opponent.GetChild(0).GetComponent<Animator>().Play("def_rat");
        lane.KillNextPlayer();
        // A second kill leaves an opponent that is no longer alive in its current state.
        Assert.Equal("def_rat", State);
    }

    [Fact]
    public void ContinuingGameMakesAStandingOpponentARunner()
    {
        Spawn("default");
        lane.ContinuingGame();
        Run(1.5f);
        // A held opponent would stay at 2.5, so x below 0 shows that it ran on.
        Assert.True(X < 0f);
        Assert.Equal("player_run", player.state);
    }
}
