// The level's flow through UIController, played in the host's GamePlay scene: a score level and a
// collect level to the win popup, out of moves to the lose popup, replay and next level, the
// in-game boosters, the pre-level bombs, the guides and quitting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LevelTests : GameTest
{

    /// <summary>
    /// Shorthands for the shared GameData singleton and its controllers.
    /// </summary>
    static GameData GD => GameRun.GD;
    static GameController GC => GD.GameController;
    static UIController UC => GD.UIController;
    /// <summary>
    /// The moves left, parsed from the move label.
    /// </summary>
    static int MovesLeft => int.Parse(UC.moveTxt.text);
    static int Score => GC.CurrentPlayerScore;
    /// <summary>
    /// True when GameRun.Find locates a component of that type.
    /// </summary>
    static bool Shown<T>() where T : Component => GameRun.Find<T>() != null;
    static int Count(BoosterType t) => GD.GetBoosterNumByType(t);
    /// <summary>
    /// The remaining count of the i-th collect target, parsed from its label; it can go to zero or
    /// below.
    /// </summary>
    static int Counter(int i) => int.Parse(UC.collectTxArr[i].GetComponent<Text>().text);

    /// A new profile past the start screen, the level picked and loaded as the level popup's Play
    /// does; setup gives save data first. The level's own guide counts as seen unless `guide`.
    static GameRun IntoLevel(int level, Action<GameData> setup = null, bool guide = false)
    {
        // Always seed 1; the short wait lets the game start before its save data is changed.
        var run = new GameRun(seed: 1);
        run.Do("wait 0.2");
        // Marks the level's guide as already seen, if the level has a guide, so play starts
        // without it.
        if (!guide && GD.playGuideSettingData.TryGetValue(level, out var g)) GD.GameSaveData.showPlayerGuideRecordDic[(int)g] = true;
        setup?.Invoke(GD);
        GD.SelectedLevelNum = level;
        // Loads the game scene directly, as the popup's Play does, with the chosen level selected
        // first.
        Ricimi.Transition.LoadLevel("GamePlay", 0.5f);
        run.Do("wait 1.2");
        return run;
    }

    /// Runs the game until `done`, at most `seconds`.
    static void WaitFor(GameRun run, Func<bool> done, float seconds = 15)
    {
        // Polls every quarter second. If the time runs out, the assert message carries the board
        // and the screen dump.
        for (float t = 0; t < seconds && !done(); t += 0.25f) run.Host.Wait(0.25f);
        Assert.True(done(), "waited " + seconds + " s\n" + run.Board + "\n" + run.Screen);
    }

    /// Until play is normal and every block rests again (or play stops being normal).
    static void Settle(GameRun run)
    {
        // Waits at most 6 seconds, that is 24 quarter-second steps.
        for (float t = 0; t < 6; t += 0.25f)
        {
            run.Host.Wait(0.25f);
            // Returns at once when play leaves the normal and pile-up states, such as at a win or
            // a fail.
            if (GD.gamePlayState != GamePlayState.GamePlayNormal && GD.gamePlayState != GamePlayState.PileUpBlock) return;
            // Otherwise returns only when play is normal, the controller reports calm, and every
            // block is in its Normal state.
            if (GD.gamePlayState == GamePlayState.GamePlayNormal && GC.isGameCalmDown() && GC._blockDic.Values.All(b => b.State == BlockState.Normal)) return;
        }
    }

    /// A player's drag: a free top block carried onto the top of another column, or a free balloon
    /// still to collect moved aside to float off. When `scoring` the one that leaves the largest
    /// group of one animal (three or more; an animal still to collect counts more), otherwise the
    /// one that leaves the smallest.
    static string Move(bool scoring, ISet<string> skip)
    {
        var size = GameData.SD().maxRowAndColumn;
        // Block keys are "column,row" strings, parsed into (column, row) pairs.
        var grid = GC._blockDic.ToDictionary(kv => { var p = kv.Key.Split(',').Select(int.Parse).ToArray(); return (p[0], p[1]); }, kv => kv.Value);
        var keys = GameData.SD().collectTargetDic.dictionary.Keys.ToList();
        // Collect targets whose counter is still above zero; a target key's part before ':' is the
        // block type number.
        var wanted = Enumerable.Range(0, keys.Count).Where(i => Counter(i) > 0).Select(i => (BlockType)int.Parse(keys[i].Split(':')[0])).ToHashSet();
        // The highest occupied row in a column, or -1 if the column is empty.
        int Top(int c) => Enumerable.Range(0, size.row).Where(r => grid.ContainsKey((c, r))).DefaultIfEmpty(-1).Max();
        string best = null;
        // Starts at 2 when scoring, so only a group of three or more, or a balloon worth 100, can
        // be picked. Otherwise it starts at int.MaxValue, so any drag can be picked.
        int bestValue = scoring ? 2 : int.MaxValue;
        foreach (var ((c, r), b) in grid)
        {
            bool balloon = b.Type == BlockType.balloon || b.Type == BlockType.balloon2;
            // Blocks still moving, iced, or reported as surrounded are never dragged.
            if (b == GC._lastMovingBlock || Helper.IsBlockIce(b.BlockIceType) || GC.CheckBlockIsBeingSurronded(b.Pos)) continue;
            // A balloon is a candidate only when scoring and still wanted; an animal only when it
            // is the top block of its column.
            if (!(balloon ? scoring && wanted.Contains(b.Type) : Helper.IsAnimal(b.Type) && r == Top(c))) continue;
            for (int c2 = 0; c2 < size.column; c2++)
            {
                // An animal lands on top of the target column; a balloon keeps its row.
                int land = balloon ? r : Top(c2) + 1;
                // The landing cell must be inside the rows and on a tile. A balloon moves only to
                // an empty cell in a neighbouring column.
                if (c2 == c || land >= size.row || !GC.IsTileHadAt(c2, land) || balloon && (Math.Abs(c2 - c) != 1 || grid.ContainsKey((c2, r)))) continue;
                int value = 100;
                if (!balloon)
                {
                    // Simulates the board after the drag, counting only animals, to measure the
                    // group formed at the landing cell.
                    var sim = grid.Where(x => Helper.IsAnimal(x.Value.Type)).ToDictionary(x => x.Key, x => x.Value.Type);
                    sim.Remove((c, r));
                    sim[(c2, land)] = b.Type;
                    value = Group(sim, (c2, land));
                    // A group of three or more of a wanted animal gets 3 more; a group of 4 scores
                    // 7.
                    if (value >= 3 && wanted.Contains(b.Type)) value += 3;
                }
                // An animal's drag ends at land + 1 or r + 2, whichever is higher, capped at the
                // top row. Example: r = 2 and land = 5 with 8 rows gives max(6, 4) = 6, so "drag c
                // 2 c2 6".
                var drag = $"drag {c} {r} {c2} {(balloon ? r : Math.Min(size.row - 1, Math.Max(land + 1, r + 2)))}";
                // Only a strictly better value replaces the best, so the first drag found keeps a
                // tie; skipped drags are passed over.
                if ((scoring ? value > bestValue : value < bestValue) && !skip.Contains(drag))
                {
                    best = drag;
                    bestValue = value;
                }
            }
        }
        return best;
    }

    static int Group(Dictionary<(int, int), BlockType> sim, (int, int) start)
    {
        var seen = new HashSet<(int, int)> { start };
        // Depth-first fill over the four neighbours that hold the start's animal. The start plus
        // two matching neighbours in a line gives 3.
        var todo = new Stack<(int, int)>(seen);
        while (todo.Count > 0)
        {
            var (c, r) = todo.Pop();
            foreach (var n in new[] { (c + 1, r), (c - 1, r), (c, r + 1), (c, r - 1) })
                if (!seen.Contains(n) && sim.TryGetValue(n, out var t) && t == sim[start]) { seen.Add(n); todo.Push(n); }
        }
        return seen.Count;
    }

    /// Makes up to `count` moves while play is normal, scoring ones while `scoring` says so. A drag
    /// that spends no move is not tried again until one does.
    static void Play(GameRun run, Func<bool> scoring, int count = 100)
    {
        var skip = new HashSet<string>();
        // Stops after six drags in a row that spent no move, or when count runs out or play is no
        // longer normal.
        while (count > 0 && GD.gamePlayState == GamePlayState.GamePlayNormal && skip.Count < 6)
        {
            bool s = scoring();
            // If no drag of the wanted kind exists, the other kind is tried.
            var move = Move(s, skip) ?? Move(!s, skip);
            if (move == null) break;
            int moves = MovesLeft;
            run.Do(move);
            Settle(run);
            // A drag that left the moves unchanged is skipped until a later drag spends a move.
            if (MovesLeft == moves) skip.Add(move);
            else { skip.Clear(); count--; }
        }
    }

    static int StarsFor(int score)
    {
        // Example: 20 moves and a factor of 45 need 900 for three stars; with a twoStarRate of
        // 0.5, 450 to 899 gives two stars, and anything lower gives one.
        float threeStars = GameData.SD().levelMoveNum * GameData.SD().starFactor;
        return score >= threeStars ? 3 : score >= threeStars * UC.twoStarRate ? 2 : 1;
    }

    [Fact]
    public void ScoreLevelDraggedToAWinGivesTheLifeBackSavesTheRecordsAndNextWalksTheMapOn()
    {
        var run = new GameRun(seed: 1).IntoFirstLevel();
        Assert.Equal(5, GD.LifeNum);
        // The first move spends a life, 5 to 4; the win gives it back.
        Play(run, () => true, 1);
        Assert.Equal(4, GD.LifeNum);
        Play(run, () => true);
        Assert.True(Score >= 600 && MovesLeft == 0 && GD.gamePlayState != GamePlayState.LevelFailed);
        WaitFor(run, Shown<WinPopupScript>);

        int score = Score, stars = StarsFor(score);
        Assert.Equal(0, MovesLeft);
        Assert.True(Shown<GameResultPanel>());
        Assert.Contains("Score: " + score, run.Screen);
        Assert.Equal(5, GD.LifeNum);
        Assert.Equal(stars, GD.GameSaveData.GetStarData(1));
        Assert.Equal(stars, UC.winPopup.starsArr.Count(s => s.activeSelf));
        Assert.Equal(score, GD.GameSaveData.GetHighScore(1));
        // No repeat button after a level's first win.
        Assert.False(UC.winPopup.repeatButton.activeSelf);

        run.Do("click WinPopupScript.NextBtnClick", "wait 3.5");
        Assert.Contains("scene Map", run.Screen);
        var map = GameRun.Find<LevelsMap>();
        Assert.False(map.GetLevel(2).IsLocked);
        // After Next, the map character stands on level 2 and that level's popup is open.
        Assert.Equal(map.GetLevel(2).transform.position, map.character.position);
        Assert.Equal(2, GameRun.Find<LevelSelectedPopup>().selectedLevelNum);
        run.Do("click LevelSelectedPopup.PlayBtnClick", "wait 1.5");
        Assert.Equal(2, GD.SelectedLevelNum);
        Assert.Contains("Reach 900 points in 22 moves", run.Screen);
    }

    [Fact]
    public void CollectLevelIsWonWhenEveryCounterReachesZeroBalloonsIncluded()
    {
        var run = IntoLevel(19);
        // Level 19 has two collect targets, 6 and 15.
        Assert.Equal(new[] { 6, 15 }, new[] { Counter(0), Counter(1) });
        Assert.Contains("collectTx: 06", run.Screen);
        Play(run, () => true);
        WaitFor(run, Shown<WinPopupScript>, 20);
        Assert.True(MovesLeft == 0);
        // Every counter is at or below zero, with its tick shown.
        Assert.All(new[] { 0, 1 }, i => Assert.True(Counter(i) <= 0 && UC.collectTicksArr[i].activeSelf));
        Assert.Contains("TargetTx: 6/6", run.Screen);
        Assert.Equal(StarsFor(Score), GD.GameSaveData.GetStarData(19));
    }

    [Fact]
    public void OutOfMovesContinuesForCoinsOrOffersTheCoinShopTwoGiveUpsLoseAndRepeatWithNoLifeOpensTheLivesPanel()
    {
        // Starts with one life, so losing leaves none.
        var run = IntoLevel(1, gd => gd.LifeNum = 1);
        // Plays only the smallest groups, so the moves run out without a win.
        Play(run, () => false);
        WaitFor(run, Shown<OutOfMovePanel>, 5);
        Assert.Equal(GamePlayState.LevelFailed, GD.gamePlayState);

        // Play on with no coins opens the coin shop and adds no moves.
        run.Do("click OutOfMovePanel.PlayOnBtnClick", "wait 0.5");
        Assert.True(Shown<BuyCoinShopPanel>());
        Assert.Equal(0, MovesLeft);
        GD.SetCoinNum(30);
        run.Do("click Popup#buyCoinShopPanel.Close", "click OutOfMovePanel.PlayOnBtnClick", "wait 0.5");
        // With 30 coins, play on leaves 5, so it costs 25 and adds 5 moves.
        Assert.Equal(5, GD.GetCoinNum());
        Assert.Equal(5, MovesLeft);
        Assert.False(Shown<OutOfMovePanel>());

        Play(run, () => false);
        WaitFor(run, Shown<OutOfMovePanel>, 5);
        // The first give up only shows the chat bubble; the second shows the lose popup.
        run.Do("click OutOfMovePanel.GiveUpBtnClick", "wait 1.5");
        Assert.True(UC.outOfMovePanel.chatBubble.activeSelf);
        Assert.False(Shown<LosePopupScript>());
        run.Do("click OutOfMovePanel.GiveUpBtnClick", "wait 1.5");
        Assert.True(Shown<LosePopupScript>() && Shown<GameResultPanel>());
        Assert.False(Shown<OutOfMovePanel>());
        Assert.Equal(0, GD.LifeNum);
        // A lost level keeps -1 in its star record.
        Assert.Equal(-1, GD.GameSaveData.GetStarData(1));

        // Repeat with no life left goes to the map with the buy-lives panel.
        run.Do("click LosePopupScript.RepeatBtnClick", "wait 2");
        Assert.Contains("scene Map", run.Screen);
        Assert.True(Shown<BuyLivesPanel>());
    }

    [Fact]
    public void ReplayedWinKeepsTheBestStarsAndScoreAndRepeatPlaysTheLevelAgain()
    {
        // Earlier records of 2 stars and 99999 points are set before playing.
        var run = IntoLevel(1, gd => { gd.GameSaveData.SetStarData(1, 2); gd.GameSaveData.SetHighScore(1, 99999); });
        Play(run, () => true);
        WaitFor(run, Shown<WinPopupScript>);
        // The stars become the higher of the old and the new; the high score stays 99999.
        Assert.Equal(Math.Max(2, StarsFor(Score)), GD.GameSaveData.GetStarData(1));
        Assert.Equal(99999, GD.GameSaveData.GetHighScore(1));
        Assert.True(UC.winPopup.repeatButton.activeSelf);
        // A replayed level's win does not make the map character walk on.
        Assert.False(GD.isMapCharacterWalk);

        run.Do("click WinPopupScript.RepeatBtnClick", "wait 1.5");
        Assert.False(Shown<WinPopupScript>());
        // Repeat restarts level 1 with 20 moves and a score of 0.
        Assert.Equal((1, 20, 0, GamePlayState.GamePlayNormal), (GD.SelectedLevelNum, MovesLeft, Score, GD.gamePlayState));
    }

    [Fact]
    public void InGameBoostersWorkOnTheBoardAndAreSpentOnce()
    {
        var types = new[] { BoosterType.BoosterType_Hammer, BoosterType.BoosterType_Switch, BoosterType.BoosterType_Unicorn, BoosterType.BoosterType_BlueCandy, BoosterType.BoosterType_BonusMoves };
        // One of each in-game booster is given before level 6 loads.
        var run = IntoLevel(6, gd => { foreach (var t in types) gd.SetBoosterNumByType(t, 1); });
        BlockScript At(int c, int r) => GC._blockDic.TryGetValue(c + "," + r, out var b) ? b : null;

        var smashed = At(2, 4);
        run.Do("click UIController.BoosterBtnClick HammerBtn", "tap 2 4", "wait 1.2");
        // Unity's == reports a destroyed component as null, so the block under the tap is gone.
        Assert.True(smashed == null && Score > 0);

        var (a, b) = (At(0, 2), At(1, 2));
        Assert.NotEqual(a.Type, b.Type);
        run.Do("click UIController.BoosterBtnClick SwitchBtn", "tap 0 2", "tap 1 2", "wait 2");
        // The two tapped blocks trade columns.
        Assert.Equal((1, 2, 0, 2), (a.Pos.column, a.Pos.row, b.Pos.column, b.Pos.row));

        int blocks = GC._blockDic.Count, score = Score;
        run.Do("click UIController.BoosterBtnClick UnicornBtn", "tap 4 4", "wait 5.5");
        Assert.True(GC._blockDic.Count <= blocks - 3 && Score > score);
        Settle(run);

        blocks = GC._blockDic.Count;
        score = Score;
        // Free, un-iced animals, capped at 20, counted before the candy is used. The check below
        // wants at least 50 points for each.
        int swallowed = Math.Min(20, GC._blockDic.Values.Count(x => Helper.IsAnimal(x.Type) && x.BlockIceType == IceType.none));
        run.Do("click UIController.BoosterBtnClick BlueCandyBtn", "tap 4 4");
        WaitFor(run, () => GD.gamePlayState == GamePlayState.GamePlayNormal && Count(BoosterType.BoosterType_BlueCandy) == 0, 10);
        Assert.True(swallowed > 3 && GC._blockDic.Count <= blocks - swallowed && Score >= score + 50 * swallowed);

        run.Do("click UIController.BoosterBtnClick BonusMovesBtn", "wait 4.5");
        // Level 6's 25 moves plus the 5 the booster adds.
        Assert.Equal(25 + 5, MovesLeft);
        // Each booster was spent once, from 1 to 0.
        Assert.All(types, t => Assert.Equal(0, Count(t)));
        Assert.Equal(GamePlayState.GamePlayNormal, GD.gamePlayState);
    }

    [Fact]
    public void BoostersCheckedInTheLevelPopupBombsOnTheBoardSpentOnTheFirstMoveAndExplodingWhenTappedBonusMovesAdded()
    {
        var bombs = new[] { BoosterType.BoosterType_CatBomb, BoosterType.BoosterType_RainbowBomb, BoosterType.BoosterType_CrossBomb };
        var run = new GameRun(seed: 1);
        run.Do("wait 0.2");
        GD.isJumpToGamePlay = false;
        // Three stars on level 1 give access to level 2 on the map.
        GD.GameSaveData.SetStarData(1, 3);
        // Two of each pre-level bomb and of bonus moves.
        foreach (var t in bombs.Append(BoosterType.BoosterType_BonusMoves)) GD.SetBoosterNumByType(t, 2);
        run.Do("click StartUIController.PlayBtnClick", "wait 2", "click MapLevel#Level2.Click", "wait 0.5");
        // Substring(12) drops the 12 characters of "BoosterType_", so CatBomb's button is
        // "LevelBoosterBtn#CatBombBtn".
        foreach (var t in bombs.Append(BoosterType.BoosterType_BonusMoves)) run.Do("click LevelBoosterBtn#" + t.ToString().Substring(12) + "Btn.BoosterBtnClick");
        Assert.All(bombs, t => Assert.True(GD.GetBoosterIsCheckByType(t)));
        run.Do("click LevelSelectedPopup.PlayBtnClick", "wait 4.5");
        // Level 2's 22 moves plus 5 from the checked bonus moves; one of the two is spent.
        Assert.Equal(22 + 5, MovesLeft);
        Assert.Equal(1, Count(BoosterType.BoosterType_BonusMoves));
        BlockScript[] Bombs() => GC._blockDic.Values.Where(b => b.Type == BlockType.boosterBlock).ToArray();
        Assert.Equal(bombs, Bombs().Select(b => b.boosterType).OrderBy(t => t));
        // The three bombs each print as '*' on the board.
        Assert.Equal(3, run.Board.Count(ch => ch == '*'));

        Play(run, () => false, 1);
        // The first move spends one of each checked bomb, 2 to 1.
        Assert.All(bombs, t => Assert.Equal(1, Count(t)));

        var cat = Bombs().Single(b => b.boosterType == BoosterType.BoosterType_CatBomb);
        // Every non-bomb block within one cell of the cat bomb, diagonals included.
        var around = GC._blockDic.Values.Where(b => b != cat && b.Type != BlockType.boosterBlock && Math.Abs(b.Pos.column - cat.Pos.column) <= 1 && Math.Abs(b.Pos.row - cat.Pos.row) <= 1).ToList();
        int score = Score;
        run.Do($"tap {cat.Pos.column} {cat.Pos.row}", "wait 2");
        // Tapping the cat bomb destroys it and every one of those neighbours, and raises the
        // score.
        Assert.True(cat == null && around.Count > 0 && around.All(b => b == null) && Score > score);
    }

    [Fact]
    public void QuittingTheLevelGoesToTheMapWithTheLifeSpent()
    {
        var run = IntoLevel(2);
        // One move spends the life before the level is quit.
        Play(run, () => false, 1);
        run.Do("click UIController.QuitBtnClick");
        Assert.True(Shown<QuitGamePanel>());
        run.Do("click QuitGamePanel.EndLevelBtnClick", "wait 1.5");
        Assert.Contains("scene Map", run.Screen);
        // Quitting does not give the life back, and no stars are recorded.
        Assert.Equal(4, GD.LifeNum);
        Assert.Equal(-1, GD.GameSaveData.GetStarData(2));
    }

    [Fact]
    public void ALevelsGuideShowsOnceAndTheHammerGuidesTapArmsTheHammer()
    {
        // Levels 1 to 3 get one star each, and level 4's guide is left unseen.
        var run = IntoLevel(4, gd => { for (int i = 1; i <= 3; i++) gd.GameSaveData.SetStarData(i, 1); }, guide: true);
        Assert.True(Shown<PlayerGuildeScript>());
        Assert.Equal(GamePlayState.prepare, GD.gamePlayState);
        Assert.Equal(4, Count(BoosterType.BoosterType_Hammer));
        // The first tap closes the guide and arms the hammer.
        run.Do("tap 3 3", "wait 0.2");
        Assert.False(Shown<PlayerGuildeScript>());
        Assert.Equal(GamePlayState.UsingBooster, GD.gamePlayState);
        // The second tap uses the hammer, 4 to 3.
        run.Do("tap 3 3", "wait 1.2");
        Assert.Equal(3, Count(BoosterType.BoosterType_Hammer));

        // Replaying level 4 from the map no longer shows the guide.
        run.Do("click UIController.QuitBtnClick", "click QuitGamePanel.EndLevelBtnClick", "wait 1.5", "click MapLevel#Level4.Click", "wait 0.5", "click LevelSelectedPopup.PlayBtnClick", "wait 2");
        Assert.Equal(4, GD.SelectedLevelNum);
        Assert.False(Shown<PlayerGuildeScript>());
        Assert.Equal(GamePlayState.GamePlayNormal, GD.gamePlayState);
    }

    [Fact]
    public void AnEmptyBoosterOpensTheBoosterShopAndALockedOneTheLockPanel()
    {
        var run = IntoLevel(2, gd => gd.SetBoosterNumByType(BoosterType.BoosterType_Hammer, 0));
        // No booster button named SwitchBtn is found on level 2.
        Assert.Null(GameRun.Find<BoosterBtn>("SwitchBtn"));
        run.Do("click UIController.BoosterBtnClick HammerBtn", "wait 0.3");
        Assert.True(Shown<BoosterShop>());
        Assert.Contains("itemNameTx: Paw Hammer", run.Screen);
        // While the shop is open, play stays in prepare.
        Assert.Equal(GamePlayState.prepare, GD.gamePlayState);
        run.Do("click Popup#boosterShop.Close", "click UIController.BoosterBtnClick SwitchBtn", "wait 0.3");
        Assert.False(Shown<BoosterShop>());
        Assert.True(Shown<BoosterLockPanel>());
        Assert.Contains("itemNameTx: Switch", run.Screen);
        Assert.Contains("itemDescriptionTx: Unlocks at level 11", run.Screen);
        run.Do("click Popup#boosterLockPanel.Close");
        // After the lock panel closes, play is normal again, and the hammer count is still 0.
        Assert.Equal(GamePlayState.GamePlayNormal, GD.gamePlayState);
        Assert.Equal(0, Count(BoosterType.BoosterType_Hammer));
    }
}
