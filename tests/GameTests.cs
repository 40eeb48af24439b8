using System.IO;
using System.Text;
using Xunit;
using static Scene;

public class GameTests : IClassFixture<StandIns>
{
    readonly StandIns standIns;

    public GameTests(StandIns standIns)
    {
        this.standIns = standIns;
    }

    [Fact]
    public void LocalGameCountsHitsByKeyAndByBoardThenShowsTheScore()
    {
        Load(standIns.Ports);
        Run("call SystemManager onStartLocalGamePressed", "wait 6");
        int target = LitTarget();
        Run("key " + (target + 1), "wait 0.02");
        Assert.NotEqual(target, LitTarget());

        target = LitTarget();
        standIns.Hit(target);
        Assert.True(Until(() => LitTarget() != target, 2));

        Run("wait 12");
        Assert.True(Active("Screen2"));
        Assert.Equal("2", Text("Score"));
        Assert.True(Active("Highscore"));

        using FileStream board0 = File.OpenRead(standIns.Device(0));
        byte[] sent = new byte[4096];
        Assert.StartsWith("4\n2\n1\n4\n2\n", Encoding.ASCII.GetString(sent, 0, board0.Read(sent)));
    }
}
