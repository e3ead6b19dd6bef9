using Xunit;

public class FlowTests
{
    [Fact]
    public void FirstPlayGoesStraightToLevelOneAndADragMakesAStarSpecial()
    {
        var run = new GameRun(seed: 1).IntoFirstLevel();
        Assert.Contains("scene GamePlay", run.Screen);
        Assert.Equal(1, GameRun.GD.SelectedLevelNum);
        run.Do("drag 4 4 0 6", "wait 2", "drag 6 4 4 6", "wait 3");
        Assert.Contains("2s", run.Board);
        Assert.Contains("moves 18 score 270", run.Board);
    }
}
