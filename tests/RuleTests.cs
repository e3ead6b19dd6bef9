// The rules of play on the board, through the GamePlay scene as the host builds it: a level is
// chosen as the level popup's Play does, a board is set up by giving live blocks their type and ice,
// and the moves are typed drags and taps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.UI;
using Xunit;

public class RuleTests : GameTest
{
    /// One level played from a new profile.
    sealed class Play
    {
        public readonly GameRun Run;

        public Play(int level, int? moves = null, int seed = 1, Action beforePlay = null)
        {
            Run = new GameRun(seed: seed);
            Run.Do("wait 1");
            GameRun.GD.SelectedLevelNum = level;
            // As the remote "Level_N" setting does: another move count for the selected level.
            if (moves != null) GameRun.GD.SelectedLvData.levelMoveNum = moves.Value;
            beforePlay?.Invoke();
            Ricimi.Transition.LoadLevel("GamePlay", 0.5f);
            Run.Do("wait 2");
        }

        public void Do(params string[] lines) => Run.Do(lines);

        /// Drags the top block of one column over another and lets it land.
        public BlockScript Move(int from, int to, float wait = 1.2f)
        {
            var block = At(from, Top(from));
            Run.Do($"drag {from} {Top(from)} {to} {Math.Max(Top(to) + 2, Top(from) + 1)}", $"wait {wait.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            return block;
        }
    }

    static Dictionary<string, BlockScript> Blocks => GameRun.GD.GameController._blockDic;
    static BlockScript At(int c, int r) => Blocks.TryGetValue(c + "," + r, out var b) ? b : null;
    static string Code(int c, int r) => HostGame.Code(At(c, r)).Trim();
    static int Top(int c) => Enumerable.Range(0, 20).LastOrDefault(r => At(c, r) != null, -1);
    static int Moves => int.Parse(GameRun.Find<UIController>().moveTxt.text);
    static int Score => GameRun.GD.GameController.CurrentPlayerScore;
    static GamePlayState State => GameRun.GD.gamePlayState;
    static int Ice(IceType t) => Blocks.Values.Count(b => b.BlockIceType == t);

    /// Gives the block at a cell the type and ice of a board code ("4", "4b", "o", "S", "c", "C", "B", "2I").
    static void Give(int c, int r, string code)
    {
        var b = At(c, r);
        b.BlockIceType = IceType.none;
        b.Type = code[0] switch
        {
            'o' => BlockType.iceBubble, 'S' => BlockType.iceStone, 'c' => BlockType.cloud,
            'C' => BlockType.cloudWithLeft, 'B' => BlockType.balloon, _ => (BlockType)(code[0] - '1')
        };
        if (code.Length > 1) b.BlockIceType = code[1] switch { 'b' => IceType.ice4, 's' => IceType.ice5, 'x' => IceType.ice6, 'i' => IceType.ice, _ => IceType.ice7 };
    }

    /// Sets one row from column 0, codes split by spaces, "." leaving a cell as it is.
    static void Row(int r, string codes)
    {
        var cs = codes.Split(' ');
        for (int c = 0; c < cs.Length; c++) if (cs[c] != ".") Give(c, r, cs[c]);
    }

    /// Every animal of the board to types 1-4 in a pattern where no two neighbours are alike.
    static void Plain()
    {
        foreach (var b in Blocks.Values.ToList())
            if (Helper.IsAnimal(b.Type)) Give(b.Pos.column, b.Pos.row, ((b.Pos.column + 2 * b.Pos.row) % 4 + 1).ToString());
    }

    // ---------------------------------------------------------------- groups

    [Fact]
    public void ThreeAlikeInARowOrColumnCleanTwoDoNotAndBalloonsAndCloudsNeverMatch()
    {
        var p = new Play(2);
        Plain();
        Row(4, "1 2 3 4 2 4 4");
        Row(3, "3 4 1 2 3 1 1");
        p.Move(6, 0);
        p.Move(5, 1);
        Assert.Equal(("4", "4"), (Code(0, 5), Code(1, 5)));
        Assert.Equal(0, Score);
        p.Move(3, 2, 2.2f);
        Assert.Equal(("..", "..", ".."), (Code(0, 5), Code(1, 5), Code(2, 5)));
        Assert.Equal(90, Score);

        // A column: two 2s on top of column 6, a third dropped on them.
        Row(3, ". . . . . 1 2");
        Row(2, ". . . . . 3 2");
        p.Move(4, 6, 2.2f);
        Assert.Equal(("..", "..", ".."), (Code(6, 2), Code(6, 3), Code(6, 4)));
        Assert.Equal(180, Score);

        // Three balloons, three clouds: no group.
        Row(4, "B B B");
        Row(3, ". . . . c c");
        Give(6, 1, "c");
        p.Move(2, 0);
        p.Do("drag 6 1 6 3", "wait 1");
        Assert.Equal(new[] { "B", "B", "B", "c", "c", "c" }, new[] { Code(0, 5), Code(0, 4), Code(1, 4), Code(4, 3), Code(5, 3), Code(6, 3) });
        Assert.Equal(16, Moves);
        Assert.Equal(180, Score);
    }

    [Fact]
    public void TheSwitchBoosterTakesOnlyRestingAnimals()
    {
        var p = new Play(2, beforePlay: () => GameRun.GD.SetBoosterNumByType(BoosterType.BoosterType_Switch, 1));
        Plain();
        Row(4, "1 2 3 4 2 4 4");
        Row(3, "3 4 1 2 3 1 1");
        p.Move(6, 0);
        p.Move(5, 1);
        p.Move(3, 2, 0.3f);
        // A block of the clearing group, then a resting one: nothing is swapped and the board settles.
        p.Do("click UIController.BoosterBtnClick SwitchBtn", "tap 0 5", "tap 3 3", "wait 3");
        Assert.DoesNotContain(Blocks.Values, b => b == null);
        Assert.True(GameRun.GD.GameController.isGameCalmDown());
        Assert.Equal(1, GameRun.GD.GetBoosterNumByType(BoosterType.BoosterType_Switch));
    }

    [Fact]
    public void ADraggedBlockSettlesInTheColumnItIsDroppedOverOnTheFirstBlockOrNoneTileBelow()
    {
        var p = new Play(9);
        var first = At(4, 6);
        p.Do("drag 4 6 0 8", "wait 1");
        Assert.Same(first, At(0, 7));
        Assert.Null(At(4, 6));
        // Column 4 now ends on the none-tile at (4, 5): a block dropped over it stays above it.
        var second = At(8, 6);
        var below = At(4, 2);
        p.Do("drag 8 6 4 8", "wait 1");
        Assert.Same(second, At(4, 6));
        Assert.Same(below, At(4, 2));
        Assert.Null(At(4, 3));
        Assert.Equal(24, Moves);
    }

    [Fact]
    public void AMoveIsSpentOnlyWhenTheBlockEndsInAnotherCellAndTheFirstSpendsALifeAndTheCheckedBombs()
    {
        var bombs = new[] { BoosterType.BoosterType_CatBomb, BoosterType.BoosterType_RainbowBomb, BoosterType.BoosterType_CrossBomb };
        var p = new Play(2, beforePlay: () =>
        {
            foreach (var b in bombs) GameRun.GD.SetBoosterNumByType(b, 2);
            GameRun.GD.SetBoosterIsCheckByType(BoosterType.BoosterType_CatBomb, true);
            GameRun.GD.SetBoosterIsCheckByType(BoosterType.BoosterType_RainbowBomb, true);
        });
        Plain();
        // The checked bombs wait on the board as booster blocks.
        Assert.Equal(new[] { IceType.ice4, IceType.ice5 }, Blocks.Values.Where(b => b.Type == BlockType.boosterBlock).Select(b => b.BlockIceType).OrderBy(t => t));
        int[] Left() => new[] { Moves, GameRun.GD.LifeNum }.Concat(bombs.Select(GameRun.GD.GetBoosterNumByType)).ToArray();
        Assert.Equal(new[] { 22, 5, 2, 2, 2 }, Left());

        p.Do("tap 6 4", "wait 1");
        p.Do("drag 6 4 6 7", "wait 1");
        Assert.Equal(new[] { 22, 5, 2, 2, 2 }, Left());
        p.Move(6, 0);
        Assert.Equal(new[] { 21, 4, 1, 1, 2 }, Left());
        p.Move(5, 1);
        Assert.Equal(new[] { 20, 4, 1, 1, 2 }, Left());
    }

    // ---------------------------------------------------------------- specials

    [Fact]
    public void FourFiveAndSixMakeIce4Ice5AndIce6OnTheHighestBlockAndScore90Plus90ForEachOverThree()
    {
        var p = new Play(2);
        Plain();
        // Fives stacked three, four and five high in columns 0, 2 and 4; one more dropped on each.
        Row(4, "5 . 5 . 5 . 5");
        Row(3, "5 . 5 . 5 . 5");
        Row(2, "5 . 5 . 5");
        Row(1, ". . 5 . 5");
        Row(0, ". . . . 5");
        var four = p.Move(6, 0, 2.2f);
        Assert.Equal((IceType.ice4, 180), (four.BlockIceType, Score));
        Assert.Same(four, At(0, 2));
        var five = p.Move(6, 2, 2.2f);
        Assert.Equal((IceType.ice5, 450), (five.BlockIceType, Score));
        Assert.Same(five, At(2, 1));
        Give(6, 2, "5");
        var six = p.Move(6, 4, 2.2f);
        Assert.Equal((IceType.ice6, 810), (six.BlockIceType, Score));
        Assert.Same(six, At(4, 0));
        Assert.Equal(3, Blocks.Values.Count(b => b.BlockIceType != IceType.none));
    }

    [Fact]
    public void BoomClearsThreeByThreeCrossItsRowAndColumnAndASpecialHitSetsOffItsOwnAtDoubleScore()
    {
        var p = new Play(2);
        Plain();
        // A Cross in row 4 goes with a group of three; its column holds a Boom at (3, 1).
        Row(4, "1 2 4 4x 1 2 4");
        Give(3, 1, "2b");
        p.Move(6, 3, 3f);
        string[] rows = { ".. .. .. .. .. .. ..", "3 4 .. .. .. 4 1", "1 2 .. .. .. 2 3", "3 4 .. .. .. 4 1", "1 2 1 .. 3 2 3" };
        for (int r = 0; r < 5; r++) Assert.Equal(rows[4 - r], string.Join(" ", Enumerable.Range(0, 7).Select(c => Code(c, r))));
        // 90 for the three, then 60 for each of the fourteen blocks the Cross and the Boom hit.
        Assert.Equal(930, Score);
    }

    [Fact]
    public void StarHitsEightBlocksWithinThreeCells()
    {
        var p = new Play(7);
        Plain();
        Row(5, ". . . 5 5s . . . 5");
        var before = Blocks.Values.ToDictionary(b => b, b => b.Pos);
        p.Move(8, 4, 2f);
        var hit = before.Keys.Where(b => b.isHitByEffect && b.State == BlockState.InDisappear).ToList();
        Assert.Equal(8, hit.Count);
        Assert.All(hit, b => Assert.True(Math.Abs(before[b].column - 4) <= 3 && Math.Abs(before[b].row - 5) <= 3));
        Assert.Equal(90 + 8 * 60, Score);
    }

    // ---------------------------------------------------------------- obstacles

    [Fact]
    public void BubblesCloudsAndIce7NextToAGroupGoWithItStonesAndLeafCloudsStepDown()
    {
        var p = new Play(2);
        Plain();
        Row(4, "1 2 o 4 c 2 4");
        Row(3, "3 4 S 4 C 4 1");
        Row(2, "1 2 3 1I 1 2 3");
        p.Move(6, 3, 2.2f);
        string[] rows = { "1 2 .. .. .. 2 ..", "3 4 o .. c 4 1", "1 2 3 1 1 2 3" };
        for (int r = 2; r < 5; r++) Assert.Equal(rows[4 - r], string.Join(" ", Enumerable.Range(0, 7).Select(c => Code(c, r))));
    }

    [Fact]
    public void FrozenBlocksCannotBeDraggedThawInAGroupAndThenMatch()
    {
        var p = new Play(2);
        Plain();
        Row(4, "4 2I 4i 4 1 2 4");
        Row(3, ". . . . . . 4");
        p.Do("drag 2 4 2 6", "wait 0.5", "drag 1 4 1 6", "wait 0.5");
        Assert.Equal((22, "4i", "2I"), (Moves, Code(2, 4), Code(1, 4)));
        p.Move(6, 3, 2.2f);
        Assert.Equal(("4", "2", "..", ".."), (Code(2, 4), Code(1, 4), Code(3, 4), Code(3, 5)));
        p.Move(0, 2);
        p.Move(6, 2, 2.2f);
        Assert.Equal(("..", "..", ".."), (Code(2, 4), Code(2, 5), Code(2, 6)));
        Assert.Equal(19, Moves);
    }

    // ---------------------------------------------------------------- board refill

    /// Blocks that come onto the board while the game runs for a while, polled every tenth of a second.
    static List<BlockScript> Fresh(Play p, HashSet<BlockScript> seen, float seconds)
    {
        var fresh = new List<BlockScript>();
        for (float t = 0; t < seconds; t += 0.1f)
        {
            p.Do("wait 0.1");
            foreach (var b in Blocks.Values.ToList()) if (seen.Add(b)) fresh.Add(b);
        }
        return fresh;
    }

    [Fact]
    public void DropDownComesAfterItsMoveCountAndWhenFewAnimalsAreLeftWithTheTypeAndIceOfItsRateKeys()
    {
        {
            var p = new Play(7);
            // Level 7: every two or three moves, two to four blocks.
            Plain();
            var seen = new HashSet<BlockScript>(Blocks.Values);
            p.Move(0, 1, 0.1f);
            Assert.Empty(Fresh(p, seen, 1.5f));
            p.Move(3, 4, 0.1f);
            var fresh = Fresh(p, seen, 1.5f);
            p.Move(1, 0, 0.1f);
            fresh.AddRange(Fresh(p, seen, 1.5f));
            Assert.InRange(fresh.Count, 2, 4);
            Assert.All(fresh, b => Assert.True(Helper.IsAnimal(b.Type) && b.BlockIceType == IceType.none));
        }
        {
            var p = new Play(17);
            // Level 17: below 30 to 36 animals, every column gets two blocks, "10:4" plain and "10:0" frozen.
            Plain();
            Row(7, "5 . . . 5 5");
            var seen = new HashSet<BlockScript>(Blocks.Values);
            p.Move(0, 4, 0.1f);
            Assert.Empty(Fresh(p, seen, 2.5f));
            Assert.Equal(90, Score);
            for (int r = 0; r < 8; r++) for (int c = 0; c < 6; c++) if (At(c, r) != null) Give(c, r, "5");
            Give(8, 7, "5");
            p.Move(8, 0, 0.1f);
            var fresh = Fresh(p, seen, 2.5f);
            Assert.All(Enumerable.Range(0, 9), c => Assert.True(fresh.Count(b => b.Pos.column == c) >= 2));
            Assert.All(fresh, b => Assert.True(Helper.IsAnimal(b.Type) && (b.BlockIceType == IceType.none || b.BlockIceType == IceType.ice)));
            Assert.Contains(fresh, b => b.BlockIceType == IceType.ice);
        }
    }

    [Fact]
    public void PileUpComesWhenAnimalsFallBelowItsTriggerWithTheBlocksOfItsRateTable()
    {
        var p = new Play(13, seed: 2);
        Plain();
        // A group of three leaves 52 animals: no pile-up (34 to 41).
        Row(6, ". . . . . 2 2 . 2");
        var seen = new HashSet<BlockScript>(Blocks.Values);
        p.Move(8, 6, 0.1f);
        Assert.Empty(Fresh(p, seen, 2.5f));
        Assert.Equal(90, Score);
        // A group of 27 fours leaves fewer: the columns are pushed up from below with new blocks,
        // "10:4" random animals and "7:4" ice bubbles.
        for (int r = 0; r < 7; r++) Row(r, "4 4 4");
        Row(6, ". . . 4");
        Row(5, ". . . 4");
        Give(8, 5, "4");
        p.Move(8, 0, 0.1f);
        var fresh = Fresh(p, seen, 4.5f);
        Assert.True(fresh.Count > 0 && fresh.Count % 9 == 0, fresh.Count + " new blocks");
        Assert.All(Enumerable.Range(0, 9), c => Assert.Contains(At(c, 0), fresh));
        Assert.All(fresh, b => Assert.True(Helper.IsAnimal(b.Type) && b.BlockIceType == IceType.none || b.Type == BlockType.iceBubble));
        Assert.Contains(fresh, b => b.Type == BlockType.iceBubble);
    }

    // ---------------------------------------------------------------- end of level

    static string[] Counters => GameRun.Find<UIController>().collectTxArr.Select(t => t.GetComponent<Text>().text).ToArray();

    [Fact]
    public void AScoreLevelAtZeroMovesWinsOnItsTargetThroughHappyTimeOrGetsTheOutOfMovesPanel()
    {
        {
            var p = new Play(2, moves: 2);
            Plain();
            for (int r = 0; r < 5; r++) Row(r, "4 4");
            Row(4, "4 4 4 . . . 4");
            p.Move(6, 0, 2.5f);
            Assert.Equal((990, 1, 1), (Score, Moves, Ice(IceType.ice6)));
            p.Move(4, 5, 0.6f);
            Assert.Equal(GamePlayState.InHappyTime, State);
            Assert.Contains("Happy Time", p.Run.Screen);
            p.Do("wait 2");
            // The Cross left on the board goes off: row 0 and column 0, six blocks at 60.
            Assert.Equal((0, 1350), (Ice(IceType.ice6), Score));
            Assert.DoesNotContain("[WinPopupScript]", p.Run.Screen);
            p.Do("wait 2.5");
            Assert.Equal(GamePlayState.LevelComplete, State);
            Assert.Contains("[WinPopupScript]", p.Run.Screen);
            Assert.Equal(5, GameRun.GD.LifeNum);
        }
        {
            var p = new Play(2, moves: 1);
            Plain();
            p.Move(6, 0, 0.5f);
            Assert.Equal(GamePlayState.PendingLevelFailed, State);
            p.Do("wait 2");
            Assert.Equal(GamePlayState.LevelFailed, State);
            Assert.Contains("[OutOfMovePanel]", p.Run.Screen);
            Assert.DoesNotContain("[WinPopupScript]", p.Run.Screen);
            Assert.Equal(4, GameRun.GD.LifeNum);
        }
        {
            // The last move's own group reaches the target: the level is won all the same.
            var p = new Play(2, moves: 1);
            Plain();
            for (int r = 0; r < 5; r++) Row(r, "4 4");
            Row(4, "4 4 4 . . . 4");
            p.Move(6, 0, 8f);
            Assert.Equal(GamePlayState.LevelComplete, State);
            Assert.Contains("[WinPopupScript]", p.Run.Screen);
            Assert.DoesNotContain("[OutOfMovePanel]", p.Run.Screen);
        }
    }

    [Fact]
    public void ACollectLevelWinsWhenItsCountersReachZeroAndEachMoveLeftBecomesAnIce6SetOffBeforeTheWinPopup()
    {
        var p = new Play(6, moves: 4);
        p.Do("tap 3 3", "wait 0.5", "tap 3 3", "wait 0.5");
        // Level 6 collects twelve 1s and twelve 4s: two groups of thirteen.
        foreach (var b in Blocks.Values.ToList()) Give(b.Pos.column, b.Pos.row, (2 + (b.Pos.column + b.Pos.row) % 2).ToString());
        for (int r = 0; r < 5; r++) Row(r, "1 1 . . . . 4 4");
        Row(5, "1 1 . 1 4 . 4 4");
        p.Do("drag 3 5 0 7", "wait 3.5");
        Assert.Equal(new[] { "-1", "12" }, Counters.Take(2));
        p.Do("drag 4 5 7 7", "wait 3.5");
        Assert.Equal(new[] { "-1", "-1" }, Counters.Take(2));
        for (int i = 0; i < 30 && State != GamePlayState.InHappyTime; i++) p.Do("wait 0.1");
        Assert.Equal(GamePlayState.InHappyTime, State);
        // Once the columns are pushed up, all but two animals become ice bubbles.
        p.Do("wait 2");
        Assert.Equal((2, 0), (Moves, Ice(IceType.ice6)));
        var animals = Blocks.Values.Where(b => Helper.IsAnimal(b.Type)).ToList();
        foreach (var b in animals.Skip(2)) Give(b.Pos.column, b.Pos.row, "o");
        p.Do("wait 1.5");
        Assert.Equal((0, 2, 2), (Moves, Ice(IceType.ice6), animals.Take(2).Count(b => b.BlockIceType == IceType.ice6)));
        p.Do("wait 4");
        Assert.Equal((0, GamePlayState.LevelComplete), (Ice(IceType.ice6), State));
        Assert.Contains("[WinPopupScript]", p.Run.Screen);
    }

    [Fact]
    public void PraiseComesAtTenNineteenAndTwentySevenRemovalsInTheWindow()
    {
        foreach (var (size, praise) in new[] { (9, ""), (10, "Bravo"), (19, "Amazing!"), (27, "Awesome!!"), (0, "Bravo") })
        {
            var p = new Play(7);
            Plain();
            Give(8, 5, "5");
            if (size > 0)
            {
                // size fives from the bottom of column 0 up, column by column, one more dropped on them.
                for (int i = 0; i < size; i++) Give(i / 6, i % 6, "5");
                p.Do("drag 8 5 0 7", "wait 2.6");
            }
            else
            {
                // Three go, then 0.7 s later the eight blocks their Star hit: eleven in one window.
                Row(5, ". . . 5 5s");
                p.Do("drag 8 5 4 7", "wait 3.6");
            }
            var shown = new[] { "Bravo", "Amazing!", "Awesome!!" }.Where(t => p.Run.Screen.Contains("Text: " + t));
            Assert.Equal(praise, string.Join(",", shown));
        }
    }
}
