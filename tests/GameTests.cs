/*
 * Plays a local game through the kiosk's typed commands. After six seconds a target is lit, and
 * either a number key (target + 1) or a hit sent through StandIns' serial ports moves the light to
 * another target. Twelve seconds later the score screen shows 2 with a new highscore. The test
 * also checks the start of StandIns.Sent[0], then reloads the kiosk with five ports and checks
 * that keys still play.
 */
using Xunit;
using static Scene;

[Collection("Scene")]
public class GameTests
{
    [Fact]
    public void LocalGameCountsHitsByKeyAndByBoardThenShowsTheScoreAndPlaysByKeyOnFewerThanSixBoards()
    {
        Load();
        lock (StandIns.Sent)
            StandIns.Sent[0].Clear();
        Run("call SystemManager onStartLocalGamePressed", "wait 6");
        int target = LitTarget();
        Run("key " + (target + 1), "wait 0.02");
        Assert.NotEqual(target, LitTarget());

        target = LitTarget();
        double frameSeconds = Kiosk.FrameSeconds;
        Kiosk.FrameSeconds = UnityEngine.Time.deltaTime; // in real time while the hit travels through the serial port
        StandIns.Hit(target);
        Assert.True(Until(() => LitTarget() != target, 4));
        Kiosk.FrameSeconds = frameSeconds;

        Run("wait 12");
        Assert.True(Active("Screen2"));
        Assert.Equal("2", Text("Score"));
        Assert.True(Active("Highscore"));

        lock (StandIns.Sent)
            Assert.StartsWith("4\n2\n1\n4\n2\n", StandIns.Sent[0].ToString());

        Load(StandIns.Ports[..5]);
        Run("call SystemManager onStartLocalGamePressed", "wait 6");
        target = LitTarget();
        Run("key " + (target + 1), "wait 0.02");
        Assert.NotEqual(target, LitTarget());
    }
}
