/*
 * Tests drive the game through text commands and check the resulting player state, the GameManager
 * singleton, the level hierarchy under Level/JumpPlaces and the shared Engine.log. xUnit builds a
 * new instance for each test, so the constructor restarts the level before every test. Run passes
 * the pipe-separated commands to Program.Execute one at a time and returns their output as one
 * newline-joined log for string and regex checks. Parallel execution is turned off because every
 * test works on the same static Program, GameManager.instance and Engine.log.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds a fresh level and plays it with the start's commands.
public class GameTests
{
    /// <summary>
    /// Each script extends the previous one by one more press at (540, 900), a hold whose length
    /// sets the aim, a release and a wait long enough to land.
    /// </summary>
    public const string ToPlatform1 = "down 540 900|wait 0.7|up|wait 3", ToPlatform2 = ToPlatform1 + "|down 540 900|wait 0.8|up|wait 3",
        ToPlatform4 = ToPlatform2 + "|down 540 900|wait 1|up|wait 4", ToLevelEnd = ToPlatform4 + "|down 540 900|wait 0.7|up|wait 4";
    readonly PlayerControllerScript _player;
    GameManager Game => GameManager.instance;
    Transform Place(int index) => GameObject.Find("Level/JumpPlaces").transform.Find(index.ToString());
    GameObject Landing(int index) => Place(index).Find("Landing").gameObject;
    Rigidbody Hips => _player._hips;

    public GameTests() { Program.Start(); _player = Program.Player; }

    /// <summary>
    /// Steps frames until the jump place reaches 3, which happens at the bounce, and stops after
    /// 300 frames if it never gets there.
    /// </summary>
    void StepUntilBounce() { for (int i = 0; i < 300 && _player._currentJumpPlace < 3; i++) Engine.Step(); }

    /// <summary>
    /// Splits on '|' and joins the output of each command with newlines, so one assertion can
    /// search the whole run.
    /// </summary>
    static string Run(string commands) => string.Join("\n", commands.Split('|').SelectMany(Program.Execute));

    [Fact]
    public void AimSwingsTheArrowAndItsColourWhileHeld()
    {
        Run("down 540 900");
        var arrow = _player._throwingPointsTransform;
        Assert.True(arrow.gameObject.activeSelf && _player.GetComponent<Animator>().GetBool("ready"));
        Assert.Equal(90, arrow.localEulerAngles.x, 0.5f);
        // The arrow swings from 90 to 30 degrees in the first second and back in the next, with
        // its sprite red at one end and green at the other.
        Run("wait 1");
        Assert.Equal(30, arrow.localEulerAngles.x, 1f);
        Assert.True(arrow.GetChild(0).GetComponent<SpriteRenderer>().color.r > 0.95f);
        Run("wait 1");
        Assert.Equal(90, arrow.localEulerAngles.x, 1f);
        Assert.True(arrow.GetChild(0).GetComponent<SpriteRenderer>().color.g > 0.95f);
    }

    [Fact]
    public void JumpLaunchesTheHipsAlongTheArrowAtTheMaximumForce()
    {
        Run("down 540 900|wait 0.7");
        var arrow = _player._throwingPointsTransform;
        // The direction is read before the release, and the expected x velocity is that direction
        // times 10.
        var direction = (arrow.GetChild(0).position - arrow.position).normalized;
        Assert.Contains("sound: jump", Run("up"));
        Assert.True(_player._isFlying);
        Assert.Equal(direction.x * 10, Hips.velocity.x, 0.01f);
    }

    [Fact]
    public void HoldingInFlightSpinsTheHipsAndEachPassScoresATrick()
    {
        // A second press in flight at x 900 scores a front flip, and one at x 100 scores a back
        // flip.
        var log = Run("down 540 900|wait 0.7|up|wait 0.1|down 900 900|wait 0.5|up|wait 3");
        Assert.Contains("Front flip +10", log);
        Assert.Equal(10, Game._earnedCoins);
        Assert.Equal(1, _player._currentJumpPlace);
        Program.Start();
        Assert.Contains("Back flip +10", Run("down 540 900|wait 0.7|up|wait 0.1|down 100 900|wait 0.5|up|wait 3"));
    }

    [Fact]
    public void LandingOnTheNextPlatformArmsTheOneAfterAndMovesTheCamera()
    {
        Run(ToPlatform1);
        Assert.False(_player._isFlying);
        Assert.Equal(1, _player._currentJumpPlace);
        // Tuples let one assertion check several values: the reached landing takes layer 9, and
        // the next one takes layer 11 and the Finish tag.
        Assert.Equal((9, 11, "Finish"), (Landing(1).layer, Landing(2).layer, Landing(2).tag));
        Assert.Equal((59, Place(1).Find("CameraPos").position), (Camera.main.fieldOfView, Camera.main.transform.position));
    }

    [Fact]
    public void BouncePlatformRelaunchesAtItsSpeed()
    {
        // The third jump reaches the bounce platform, which relaunches the hips upward at about 9
        // before they land on platform 4.
        Run(ToPlatform2 + "|down 540 900|wait 1|up");
        StepUntilBounce();
        Assert.True(_player._isFlying);
        Assert.Equal(9, Hips.velocity.y, 0.2f);
        Run("wait 4");
        Assert.Equal(4, _player._currentJumpPlace);
    }

    [Fact]
    public void LandingOnTheLastPlatformRunsOffAndCompletesTheLevel()
    {
        var log = Run(ToLevelEnd);
        Assert.True(Game._isLevelCompleted);
        Assert.Contains("animator: run", log);
        Assert.True(_player.GetComponent<Animator>().applyRootMotion);
    }

    [Fact]
    public void FallRespawnsAtTheCheckpointAndResetsPlatformsAndCoins()
    {
        // A 0.1-second hold gives a short jump, and a hold in flight then scores flips before the
        // player falls into the DeathCollider.
        Run(ToPlatform1 + "|down 540 900|wait 0.1|up|wait 0.05|down 900 900|wait 0.8|up");
        Assert.True(Game._earnedCoins > 0);
        Assert.Contains("event: DeathCollider", Run("wait 4"));
        Assert.Equal(0, _player._currentJumpPlace);
        Assert.Equal(0, Game._earnedCoins);
        Assert.Equal(Place(0).Find("SpawnPoint").position.x, _player.transform.position.x, 0.01f);
        // Respawning sets landing 1 back to layer 11 and tags landing 2 DeathCollider again.
        Assert.Equal((11, "DeathCollider"), (Landing(1).layer, Landing(2).tag));
        Assert.True(Game._gifButton.activeSelf);
    }

    [Fact]
    public void StandingOnACheckpointNeverSinksBelowItsSpawnPoint()
    {
        // Making the body kinematic keeps physics from moving it, so any correction back to the
        // spawn height comes from the game code.
        _player.GetComponent<Rigidbody>().isKinematic = true;
        _player.transform.position += new Vector3(0, -0.4f, 0);
        Run("wait 0.1");
        Assert.Equal(Place(0).Find("SpawnPoint").position.y, _player.transform.position.y, 0.01f);
    }

    [Fact]
    public void TheFsmGraphCallsThePlayersMethods()
    {
        // Tilting 45 degrees during the aim fires the death event, hides the arrow and detaches
        // the player from its parent chain.
        var log = Run("down 540 900|tilt 45");
        Assert.Contains("event: ALWAYS DEATH", log);
        Assert.Contains("sound: fall", log);
        Assert.False(_player._throwingPointsTransform.gameObject.activeSelf);
        Assert.Null(_player.transform.parent.parent);
        Assert.Contains("animator: reset", Run("up|tilt 0|wait 1.5"));
        var fsm = Hips.GetComponent<PlayMakerFSM>();
        fsm.SendEvent("Finish");
        fsm.SendEvent("LevelEnd");
        // The pattern requires a hit sound numbered 1 to 4, then exactly one line, then a line
        // that contains the landing sound.
        Assert.Matches("sound: hit [1-4]\n.*\n.*sound: landing", string.Join("\n", Engine.log));
    }

    [Fact]
    public void EachJumpRecordsAndTheLandingShowsTheGifButtonUntilTheNextJump()
    {
        Run("down 540 900|wait 0.7|up");
        Assert.True(Game._isRecording);
        Assert.False(Game._gifButton.activeSelf);
        Run("wait 3");
        Assert.False(Game._isRecording);
        Assert.True(Game._gifButton.activeSelf);
        Run("down 540 900|up");
        Assert.False(Game._gifButton.activeSelf);
    }

    [Fact]
    public void NpcPullsARandomStateTriggerEveryTwoToNineSeconds()
    {
        Engine.log.Clear();
        float last = Time.deltaTime;
        // `continue` still runs Engine.Step, and the log is cleared every frame so each check sees
        // only that frame's NPC line.
        for (int triggers = 0; triggers < 10; Engine.Step())
        {
            var line = Engine.log.FirstOrDefault(l => l.StartsWith("NPC"));
            Engine.log.Clear();
            if (line == null) continue;
            Assert.Matches("^NPC animator: state_[0-2]$", line);
            // The range allows a 0.1-second margin around the two-to-nine-second interval.
            Assert.InRange(Time.time - last, 1.9f, 9.1f);
            last = Time.time;
            triggers++;
        }
    }

    // The rules and error paths that the game rests on.

    [Fact]
    public void AReleaseWithNoPressSeenOnTheGroundIsIgnored()
    {
        // The second press comes while still in the air, 1.2 seconds after the jump, so its
        // release is ignored after the landing.
        Run("down 540 900|wait 0.7|up|wait 1.2|down 540 900|wait 2");
        Assert.Equal(1, _player._currentJumpPlace);
        Assert.DoesNotContain("sound: jump", Run("up|wait 0.5"));
        Assert.False(_player._isFlying);
    }

    [Fact]
    public void LandingsOutOfSequenceOrNotUprightDoNotCount()
    {
        // Starting at place 1 makes platform 1 out of sequence, so landing there leaves the player
        // flying.
        _player._currentJumpPlace = 1;
        Run(ToPlatform1);
        Assert.True(_player._isFlying);
        Assert.Equal(1, _player._currentJumpPlace);
        // After the restart, this test reads Program.Player rather than the _player captured in
        // the constructor.
        Program.Start();
        Run("down 540 900|wait 0.7|up");
        Program.Player._hips.transform.localEulerAngles = new Vector3(0, 0, 180);
        Run("wait 3");
        Assert.True(Program.Player._isFlying);
        Assert.Equal(0, Program.Player._currentJumpPlace);
    }

    [Fact]
    public void DeathTwoPlatformsPastTheCheckpointRearmsTheNextAndDisarmsTheOnesAfter()
    {
        // A 0.3-second hold from platform 4 falls short, and the respawn goes back to place 2.
        Run(ToPlatform4 + "|down 540 900|wait 0.3|up|wait 4");
        Assert.Equal((2, 11), (_player._currentJumpPlace, Landing(3).layer));
        Assert.Equal((9, "DeathCollider", 9, "LevelEnd"), (Landing(4).layer, Landing(4).tag, Landing(5).layer, Landing(5).tag));
    }

    [Fact]
    public void PlatformsNameTheJumpSpeedAndBothBounceSpeeds()
    {
        // A child named 4 under platform 3's JumpForce sets the bounce's x speed to 4.
        new GameObject("4").transform.SetParent(Place(3).Find("JumpForce"));
        Run(ToPlatform2 + "|down 540 900|wait 1|up");
        Assert.Equal(8, Hips.velocity.magnitude, 0.2f);
        StepUntilBounce();
        Assert.Equal(4, Hips.velocity.x, 0.01f);
    }

    [Fact]
    public void ALevelEndWithAStopChildDoesNotRun()
    {
        // With a Stop child under LevelEnd, the level still completes but the run animation does
        // not play.
        new GameObject("Stop").transform.SetParent(Place(5).Find("LevelEnd"));
        Assert.DoesNotContain("animator: run", Run(ToLevelEnd));
        Assert.True(Game._isLevelCompleted);
    }

    [Fact]
    public void AHitSoundWaitsForTheSourceToFallSilent()
    {
        // The jump sound is still playing when Finish arrives, so no hit sound is logged.
        Run("down 540 900|up");
        Hips.GetComponent<PlayMakerFSM>().SendEvent("Finish");
        Assert.DoesNotContain(Engine.log, line => line.Contains("sound: hit"));
    }

    [Fact]
    public void OnlyATiltPastFortyDegreesKills()
    {
        // A tilt of 30 degrees either way leaves the player alive, and 45 degrees kills.
        Run("tilt 30|tilt -30");
        Assert.False(_player._isDead);
        Run("tilt -45");
        Assert.True(_player._isDead);
    }
}
