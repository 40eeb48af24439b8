using Xunit;
using static Scene;

public class GameTests : IClassFixture<Boards>
{
    readonly Boards boards;

    public GameTests(Boards boards)
    {
        this.boards = boards;
    }

    [Fact]
    public void LocalGameCountsHitsByKeyAndByBoardThenShowsTheScore()
    {
        Load(boards.Ports);
        Run("call SystemManager onStartLocalGamePressed", "wait 6");
        int target = LitTarget();
        Run("key " + (target + 1), "wait 0.02");
        Assert.NotEqual(target, LitTarget());

        target = LitTarget();
        boards.Hit(target);
        Assert.True(Until(() => LitTarget() != target, 2));

        Run("wait 12");
        Assert.True(Active("Screen2"));
        Assert.Equal("2", Text("Score"));
        Assert.True(Active("Highscore"));
    }
}
