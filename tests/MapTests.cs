// The map jobs, each from the start screen through the clicks a player makes.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test drives a GameRun with scripted steps ("wait", "click Type.Method args", "tap",
/// "input") and checks two things: the text dump in Screen and the live game data reached through
/// GameRun.GD. Tests that need the map start from a returning profile, so Play opens the map and
/// not level 1.
/// </summary>
public class MapTests : GameTest
{
    /// <summary>
    /// Directory of a profile that has pressed Play once. It is built on first use and shared by
    /// every test in the class, so tests only ever copy it and never run against it.
    /// </summary>
    static string returningPlayer;

    /// A profile that has played once (its first Play went to level 1), so Play goes to the map.
    static GameRun Returning(string language = "English")
    {
        // Only the first call builds the profile. A new run waits a second for sign-in, presses
        // Play (which for a new profile goes to level 1), then quits before its directory is kept.
        if (returningPlayer == null)
        {
            var first = new GameRun();
            first.Do("wait 1", "click StartUIController.PlayBtnClick", "wait 1");
            first.Host.Quit();
            returningPlayer = first.Data;
        }
        // Each caller gets a copy in a fresh temp directory named by a GUID. Save changes made by
        // one test therefore never reach the shared profile or other tests. Only the top-level
        // files are copied.
        var copy = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(copy);
        foreach (var f in Directory.GetFiles(returningPlayer)) File.Copy(f, Path.Combine(copy, Path.GetFileName(f)));
        // The language is passed through, so the same returning profile can start in Chinese as
        // well as English.
        return new GameRun(copy, language: language);
    }

    /// A returning player signs in, gets the save set up, and presses Play.
    static GameRun OnMap(Action<GameSaveData> setup = null, string language = "English")
    {
        var run = Returning(language);
        run.Do("wait 1");
        // Setup runs after sign-in has had a second, so GameSaveData is loaded, and before Play.
        // Values it sets are therefore what the map reads when it opens.
        setup?.Invoke(GameRun.GD.GameSaveData);
        run.Do("click StartUIController.PlayBtnClick", "wait 1");
        // Every test using OnMap can rely on being on the map once this returns.
        Assert.Contains("scene Map", run.Screen);
        return run;
    }

    /// <summary>
    /// starData is indexed by level number starting at 1, not 0. Stars(save, 5, 2) sets levels 1 to
    /// 5 to two stars each, a total of 10.
    /// </summary>
    static void Stars(GameSaveData save, int levels, int stars)
    {
        for (int n = 1; n <= levels; n++) save.starData[n] = stars;
    }

    /// <summary>
    /// In these tests, a booster never unlocked reads -1, while one set empty reads 0.
    /// </summary>
    static int Booster(BoosterType type) => GameRun.GD.GetBoosterNumByType(type);

    [Fact]
    public void StartScreenShowsPlayAfterSignIn()
    {
        var run = new GameRun();
        // The play button is absent until the first wait, so it appears only after sign-in has
        // run.
        Assert.DoesNotContain("(playBtn)", run.Screen);
        run.Do("wait 1");
        Assert.Contains("(playBtn)", run.Screen);
        Assert.Contains("(facebookBtn)", run.Screen);
        Assert.Contains("(englishGameName)", run.Screen);
        Assert.DoesNotContain("(wechatBtn)", run.Screen);
        // Sign-in has filled in a user id.
        Assert.NotEqual("", GameRun.GD.GameSaveData.userID);
    }

    [Fact]
    public void LaterPlayGoesToTheMap()
    {
        var run = Returning();
        run.Do("wait 1", "click StartUIController.PlayBtnClick", "wait 1");
        Assert.Contains("scene Map", run.Screen);
        // The first Play left the profile with only level 1 unlocked out of the 20 levels on the
        // map.
        Assert.Contains("[LevelsMap] levels 20, unlocked up to 1", run.Screen);
    }

    [Fact]
    public void MapShowsLivesCoinsAndTheRefillTimer()
    {
        // With 3 lives, below the full 5, the refill countdown runs. The pattern allows 29:50 to
        // 29:59 because one second has already passed.
        var run = OnMap(save => { save.coinNum = 120; GameRun.GD.LifeNum = 3; });
        var screen = run.Screen;
        Assert.Contains("lifeTx: 3", screen);
        Assert.Contains("coinTx: 120", screen);
        Assert.Matches("lifeTimeTx: 29:5[0-9]", screen);
        run.Do("wait 10");
        // Ten more seconds should bring the timer into 29:30 to 29:49, so it counts in real time.
        Assert.Matches("lifeTimeTx: 29:[34][0-9]", run.Screen);
    }

    [Fact]
    public void RefillTimerGivesALifeAndFullShowsFull()
    {
        // A countdown value of 1798 leaves the timer showing only seconds ("00:0"). Three seconds
        // later a life is added, taking 4 to the full 5. The timer then reads Full and the
        // countdown flag turns off.
        var run = OnMap(save => { GameRun.GD.LifeNum = 4; save.liveCountDownTime = 1798; });
        Assert.Contains("lifeTimeTx: 00:0", run.Screen);
        run.Do("wait 3");
        Assert.Contains("lifeTx: 5", run.Screen);
        Assert.Contains("lifeTimeTx: Full", run.Screen);
        Assert.False(GameRun.GD.isLiveTimeCountDown);

        // Back after an hour away with 4 lives: two are due, and the map shows the 5 it keeps.
        GameRun.GD.LifeNum = 4;
        GameRun.GD.GameSaveData.liveCountDownTime = 3700;
        run.Do("wait 0.1");
        Assert.Contains("lifeTx: 5", run.Screen);
        // The cap of 5 holds in GD.LifeNum too, not just in the text shown.
        Assert.Equal(5, GameRun.GD.LifeNum);
    }

    [Fact]
    public void ChoosingALevelOpensItsPopupWithGoalsAndStars()
    {
        var run = OnMap(save => Stars(save, 5, 2));
        // Level 3 follows two-star levels, so its popup shows 2 stars.
        run.Do("click LevelsMap.SelectLevel 3", "wait 0.2");
        var screen = run.Screen;
        Assert.Contains("[LevelSelectedPopup] levelSelectedPopup", screen);
        Assert.Contains("stars: 2", screen);
        Assert.Contains("playLevelTxt: Play level 3", screen);
        // _levelDataList.item is zero-based, so item[2] holds level 3's target score, shown inside
        // a color tag.
        Assert.Contains("targetScoreTx: Score: <color=#57C87AFF>" + GameRun.GD._levelDataList.item[2].targetScore + "</color>", screen);
        Assert.Equal(3, GameRun.GD.SelectedLevelNum);
        // The player's name row must appear exactly once in the popup.
        Assert.Single(screen.Split('\n'), l => l.Contains("NameTx: Player"));

        run.Do("click LevelSelectedPopup.CloseBtnClick", "wait 0.2", "click LevelsMap.SelectLevel 6", "wait 0.2");
        screen = run.Screen;
        Assert.Contains("playLevelTxt: Play level 6", screen);
        // Level 6 comes after the five starred levels and has no stars yet.
        Assert.Contains("stars: 0", screen);
        // item[5] is level 6. Each goal key's text before the colon names a block image. There
        // must be one TargetTx row per goal and no score target row.
        var goals = GameRun.GD._levelDataList.item[5].collectTargetDic.dictionary;
        foreach (var goal in goals)
            Assert.Contains("TargetImg: block" + goal.Key.Split(':')[0] + "\n", screen + "\n");
        Assert.Equal(goals.Count, screen.Split('\n').Count(l => l.Contains("TargetTx: x")));
        Assert.DoesNotContain("targetScoreTx", screen);

        // An unplayed level, not signed in: the prompt's button starts the Facebook connect.
        Assert.Contains("(facebookBtn)", screen);
        // The prompt's button is invoked directly through its onClick. The connect panel must then
        // report Connecting.
        GameRun.Find<LevelSelectedPopup>().facebookPromptConnectPanel.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.Equal(ConectFacebookState.Connecting, GameRun.Find<ConnectFacebookPanel>("connectFacebookPanel").State);
    }

    [Fact]
    public void LockedLevelsAndNoLivesOpenNoLevelPopup()
    {
        // Two starred levels with no lives. Level 4 is beyond reach, so clicking it opens nothing,
        // not even the buy-lives panel. Level 2 is open, so the lack of lives brings BuyLivesPanel
        // instead of the level popup.
        var run = OnMap(save => { Stars(save, 2, 1); GameRun.GD.LifeNum = 0; });
        run.Do("click LevelsMap.SelectLevel 4", "wait 0.2");
        Assert.DoesNotContain("[BuyLivesPanel]", run.Screen);
        run.Do("click LevelsMap.SelectLevel 2", "wait 0.2");
        Assert.Contains("[BuyLivesPanel] buyLivesPanel", run.Screen);
        Assert.DoesNotContain("[LevelSelectedPopup]", run.Screen);
    }

    [Fact]
    public void BuyingLivesWithCoinsFillsThemUp()
    {
        var run = OnMap(save => { save.coinNum = 30; GameRun.GD.LifeNum = 2; });
        run.Do("click MapUIController.HeartCellBtnClick", "wait 0.2");
        // The price of 25 and the next-life timer show on the panel.
        Assert.Contains("priceTx: 25", run.Screen);
        Assert.Contains("nextLifeTimeTx: 29:5", run.Screen);
        // 30 coins minus the price of 25 leaves 5. One purchase fills 2 lives to 5, the timer
        // turns Full and the next-life row disappears.
        run.Do("click BuyLivesPanel.BuyLivesBtnClick", "wait 0.2");
        var screen = run.Screen;
        Assert.Contains("lifeTx: 5", screen);
        Assert.Contains("coinTx: 5", screen);
        Assert.Contains("lifeTimeTx: Full", screen);
        Assert.DoesNotContain("nextLifeTimeTx", screen);
        Assert.Equal(5, GameRun.GD.GameSaveData.coinNum);
    }

    [Fact]
    public void BuyingLivesWithTooFewCoinsOrFullLivesChargesNothing()
    {
        // 24 coins is one short of the price of 25, so Buy opens the coin shop and both coins and
        // lives stay as they were.
        var run = OnMap(save => { save.coinNum = 24; GameRun.GD.LifeNum = 1; });
        run.Do("click MapUIController.HeartCellBtnClick", "wait 0.2", "click BuyLivesPanel.BuyLivesBtnClick", "wait 0.2");
        Assert.Contains("[BuyCoinShopPanel] coinShopPanel", run.Screen);
        Assert.Contains("lifeTx: 1", run.Screen);
        Assert.Equal(24, GameRun.GD.GetCoinNum());

        // With enough coins but lives already full, Buy must leave the 100 coins untouched.
        GameRun.GD.SetCoinNum(100);
        GameRun.GD.LifeNum = 5;
        run.Do("click BuyLivesPanel.BuyLivesBtnClick", "wait 0.2");
        Assert.Equal(100, GameRun.GD.GetCoinNum());
    }

    [Fact]
    public void BoosterShopSellsAnEmptyBooster()
    {
        // Setting the cat bomb to 0 marks it unlocked but empty, so its button opens the shop and
        // not the lock panel. The 100 coins exactly match offer 1's price.
        var run = OnMap(save => { save.coinNum = 100; save.boostDic[(int)BoosterType.BoosterType_CatBomb] = 0; });
        run.Do("click LevelsMap.SelectLevel 1", "wait 0.2", "click LevelBoosterBtn#CatBombBtn.BoosterBtnClick", "wait 0.2");
        var screen = run.Screen;
        Assert.Contains("[BoosterShop] boosterShop", screen);
        Assert.Contains("itemNameTx: Cat Bomb", screen);
        Assert.Contains("itemDesTx: Start the level with a cat bomb on the board.", screen);
        Assert.Contains("item1_0: x3", screen);
        Assert.Contains("item1_2: 100", screen);
        // Buying offer 1 takes coins from 100 to 0, adds 3 bombs, closes the shop and checks the
        // booster for the level.
        run.Do("click BoosterShop.BuyBooster 1", "wait 0.2");
        screen = run.Screen;
        Assert.DoesNotContain("[BoosterShop]", screen);
        Assert.Contains("coinTx: 0", screen);
        Assert.Equal(3, Booster(BoosterType.BoosterType_CatBomb));
        Assert.True(GameRun.GD.GetBoosterIsCheckByType(BoosterType.BoosterType_CatBomb));
        // The booster button's own text shows the new count.
        Assert.Contains("[LevelBoosterBtn] CatBombBtn\n      Text: 3", screen);
    }

    [Fact]
    public void BoosterShopWithTooFewCoinsOpensTheCoinShop()
    {
        var run = OnMap(save => { save.coinNum = 39; save.boostDic[(int)BoosterType.BoosterType_CatBomb] = 0; });
        // Offer 0 with 39 coins opens the coin shop on top of the still-open booster shop,
        // spending nothing and adding no bombs.
        run.Do("click LevelsMap.SelectLevel 1", "wait 0.2", "click LevelBoosterBtn#CatBombBtn.BoosterBtnClick", "wait 0.2",
            "click BoosterShop.BuyBooster 0", "wait 0.2");
        Assert.Contains("[BuyCoinShopPanel] coinShopPanel", run.Screen);
        Assert.Contains("[BoosterShop] boosterShop", run.Screen);
        Assert.Equal(39, GameRun.GD.GetCoinNum());
        Assert.Equal(0, Booster(BoosterType.BoosterType_CatBomb));
    }

    [Fact]
    public void LockedBoosterShowsTheLockPanel()
    {
        var run = OnMap();
        // With only level 1 unlocked, the rainbow bomb still waits for level 13, so its button
        // shows the lock panel.
        run.Do("click LevelsMap.SelectLevel 1", "wait 0.2", "click LevelBoosterBtn#RainbowBombBtn.BoosterBtnClick", "wait 0.2");
        var screen = run.Screen;
        Assert.Contains("[BoosterLockPanel] boosterLockPanel", screen);
        Assert.Contains("itemNameTx: Rainbow Bomb", screen);
        Assert.Contains("itemDescriptionTx: Unlocks at level 13", screen);
        Assert.DoesNotContain("[BoosterShop]", screen);
    }

    [Fact]
    public void SpinWheelUnderSixtyStarsShowsTheTipAndCloseOnly()
    {
        // 19 levels at 3 stars each makes 57, under the 60 needed, so the wheel shows only the tip
        // and its close button.
        var run = OnMap(save => Stars(save, 19, 3));
        Assert.Contains("(spinWheelBtn)", run.Screen);
        run.Do("click MapUIController.SpinWheelBtnClick", "wait 0.2");
        var screen = run.Screen;
        Assert.Contains("tipTx: You need to get 60 stars to unlock daily spin", screen);
        Assert.Contains("(closeBtn)", screen);
        Assert.DoesNotContain("(spinBtn)", screen);
        Assert.DoesNotContain("(claimPrizeBtn)", screen);
        run.Do("click SpinWheelScript.CloseBtnClick", "wait 1");
        Assert.DoesNotContain("[SpinWheelScript]", run.Screen);
        Assert.Contains("(spinWheelBtn)", run.Screen);
    }

    [Fact]
    public void SpinWheelWithSixtyStarsGivesOnePrizeThatIsSavedAndOpensAgainNextDay()
    {
        // 20 levels at 3 stars each makes exactly 60, the amount the wheel needs.
        var run = OnMap(save => Stars(save, 20, 3));
        Assert.Contains("(spinWheelBtn)", run.Screen);
        // All eight booster types are read before and after the spin. Exactly one count may
        // change.
        var before = Enumerable.Range(0, 8).Select(i => Booster((BoosterType)i)).ToArray();
        run.Do("click MapUIController.SpinWheelBtnClick", "wait 0.2", "click SpinWheelScript.Spin spinBtn", "wait 5");
        var after = Enumerable.Range(0, 8).Select(i => Booster((BoosterType)i)).ToArray();
        var won = Enumerable.Range(0, 8).Where(i => after[i] != before[i]).ToList();
        Assert.Single(won);
        // A never-unlocked booster reads -1 but must become 1 when won, so the expected value is
        // max(before, 0) + 1. For example, -1 becomes 1 and 2 becomes 3.
        Assert.Equal(Math.Max(before[won[0]], 0) + 1, after[won[0]]);
        Assert.Contains("spinWheelTx: " + GameRun.GD.boosterNameStrArr[won[0]], run.Screen);
        Assert.Contains("(claimPrizeBtn)", run.Screen);
        run.Do("click SpinWheelScript.ClaimPrizeBtnClick", "wait 0.2");
        Assert.Contains("tipTx: Come back later for another spin!", run.Screen);
        run.Do("click SpinWheelScript.CloseBtnClick", "wait 1");
        Assert.DoesNotContain("[SpinWheelScript]", run.Screen);
        Assert.DoesNotContain("(spinWheelBtn)", run.Screen);
        // Quitting and starting a new run on the same directory checks that both the prize and the
        // used spin were saved.
        run.Host.Quit();

        var again = new GameRun(run.Data);
        again.Do("wait 1", "click StartUIController.PlayBtnClick", "wait 1");
        Assert.Contains("scene Map", again.Screen);
        Assert.DoesNotContain("(spinWheelBtn)", again.Screen);
        Assert.Equal(after[won[0]], Booster((BoosterType)won[0]));

        // The wheel last opened on the server's previous day: the next visit opens it again.
        GameRun.GD.GameSaveData.spinWheelDay--;
        again.Host.Quit();
        var nextDay = new GameRun(run.Data);
        nextDay.Do("wait 1", "click StartUIController.PlayBtnClick", "wait 1");
        Assert.Contains("(spinWheelBtn)", nextDay.Screen);
    }

    [Fact]
    public void StarRewardIsClaimedOnce()
    {
        var run = OnMap(save => Stars(save, 4, 3));
        // Four levels at 3 stars each gives 12 of 60. The first reward can be taken and the second
        // is still locked.
        run.Do("click MapUIController.StarRewardBtnClick", "wait 0.2");
        var screen = run.Screen;
        Assert.Contains("totalStarTx: 12/60", screen);
        Assert.Contains("[StarRewardItem] StarRewardItem1\n      getButtonTx: Get", screen);
        Assert.Contains("[StarRewardItem] StarRewardItem2\n      getButtonTx: Locked", screen);
        // Two clicks before any wait try to claim twice. The hammer ends at 2, the row reads
        // Claimed, and the button is no longer active to click.
        run.Do("click AnimatedButton#1.OnClick", "click AnimatedButton#1.OnClick", "wait 0.6");
        Assert.Equal(2, Booster(BoosterType.BoosterType_Hammer));
        Assert.Contains("[StarRewardItem] StarRewardItem1\n      getButtonTx: Claimed", run.Screen);
        Assert.Equal("no active AnimatedButton#1", run.Do("click AnimatedButton#1.OnClick").Trim());
        // The hammer reward leaves the cat bomb at -1.
        Assert.Equal(-1, Booster(BoosterType.BoosterType_CatBomb));

        // Reopening the panel shows the claim kept and the hammer count unchanged.
        run.Do("click Popup#starRewardPanel.Close", "wait 0.2", "click MapUIController.StarRewardBtnClick", "wait 0.2");
        Assert.Contains("[StarRewardItem] StarRewardItem1\n      getButtonTx: Claimed", run.Screen);
        Assert.Equal(2, Booster(BoosterType.BoosterType_Hammer));
    }

    [Fact]
    public void FirstPopupOfABoosterLevelUnlocksItAndShowsItsGuideOnce()
    {
        // Eight starred levels open level 9. Its first popup unlocks the cat bomb with 4 and
        // starts guide scene 0; the 0.7-second wait lets the guide appear.
        var run = OnMap(save => Stars(save, 8, 1));
        run.Do("click LevelsMap.SelectLevel 9", "wait 0.7");
        var screen = run.Screen;
        Assert.Contains("[PlayerGuildeScript] playerGuildPanel\n    [PlayerGuildeScene] guideScene0", screen);
        Assert.Contains("[LevelBoosterBtn] CatBombBtn\n      Text: 4", screen);
        Assert.Equal(4, Booster(BoosterType.BoosterType_CatBomb));
        // The guide's taps go to the cat bomb (checked) and then to Play.
        run.Do("tap", "wait 0.2");
        Assert.Contains("[PlayerGuildeScene] guideScene3", run.Screen);
        Assert.True(GameRun.GD.GetBoosterIsCheckByType(BoosterType.BoosterType_CatBomb));
        run.Do("tap", "wait 1");
        Assert.Contains("scene GamePlay", run.Screen);

        // After returning from play, level 9's popup is plain, with no guide, and the cat bomb
        // count is still 4.
        run.Do("click UIController.GotoLevelsMap", "wait 1", "click LevelsMap.SelectLevel 9", "wait 0.7");
        Assert.Contains("playLevelTxt: Play level 9", run.Screen);
        Assert.DoesNotContain("[PlayerGuildeScript]", run.Screen);
        Assert.Equal(4, Booster(BoosterType.BoosterType_CatBomb));
    }

    [Fact]
    public void BoosterLevelGuideKeepsABoosterAlreadyOwned()
    {
        // Bonus moves already owned at 1: level 7's guide still shows, scene 4, but the count
        // stays 1.
        var run = OnMap(save => { Stars(save, 8, 1); save.boostDic[(int)BoosterType.BoosterType_BonusMoves] = 1; });
        run.Do("click LevelsMap.SelectLevel 7", "wait 0.7");
        Assert.Contains("[PlayerGuildeScene] guideScene4", run.Screen);
        Assert.Equal(1, Booster(BoosterType.BoosterType_BonusMoves));
        run.Do("click LevelSelectedPopup.CloseBtnClick", "wait 0.2", "click LevelsMap.SelectLevel 8", "wait 0.7");
        Assert.Contains("playLevelTxt: Play level 8", run.Screen);
        // Level 8 opens a plain popup and leaves the cross bomb at -1, never unlocked.
        Assert.Equal(-1, Booster(BoosterType.BoosterType_CrossBomb));
    }

    [Fact]
    public void OptionButtonsMuteSoundAndMusic()
    {
        var run = OnMap();
        Assert.True(GameRun.GD.BGMOpen.isPlaying);
        run.Do("click OptionBtnPanel.OptionBtnClick optionBtn", "wait 0.7");
        Assert.Contains("(SoundBtn)", run.Screen);
        // Both buttons are pressed, and the flags are saved in GameSaveData. Each muted button
        // then shows a muteIcon under it in the dump.
        run.Do("click OptionBtnPanel.MusicBtnClick MusicIBtn", "click OptionBtnPanel.SoundBtnClick SoundBtn", "wait 0.2");
        var save = GameRun.GD.GameSaveData;
        Assert.True(save.isMuteBGM);
        Assert.True(save.isMuteSXF);
        Assert.False(GameRun.GD.BGMOpen.isPlaying);
        Assert.Contains("(MusicIBtn)\n    (muteIcon)\n    (SoundBtn)\n    (muteIcon)", run.Screen);
        // Counting played sounds shows that opening a popup while sound is muted plays nothing.
        int played = AudioSource.Played.Count;
        run.Do("click LevelsMap.SelectLevel 1", "wait 0.2");
        Assert.Equal(played, AudioSource.Played.Count);

        // Unmuting only the music restarts the BGM, and the mute icon stays only under SoundBtn.
        run.Do("click LevelSelectedPopup.CloseBtnClick", "wait 0.2", "click OptionBtnPanel.MusicBtnClick MusicIBtn", "wait 0.2");
        Assert.False(save.isMuteBGM);
        Assert.True(GameRun.GD.BGMOpen.isPlaying);
        Assert.Contains("(MusicIBtn)\n    (SoundBtn)\n    (muteIcon)", run.Screen);
    }

    [Fact]
    public void LocalNameAndAvatarChange()
    {
        var run = new GameRun();
        run.Do("wait 1", "click TopLeftAvatarCell.StartSceneAvatarBtnClick", "wait 0.2");
        Assert.Contains("[LocalNameChangePanel] localNameChangePanel\n  Text: Player", run.Screen);
        // Turning on Toggle#6 results in avatarID 5 and the avatar5 image.
        run.Do("click Toggle#6.set_isOn true", "input LocalNameChangePanel.nameInput Bob", "click LocalNameChangePanel.SaveBtnClick", "wait 0.5");
        var save = GameRun.GD.GameSaveData;
        Assert.Equal("Bob", save.playLocalName);
        Assert.Equal(5, save.avatarID);
        Assert.Contains("[TopLeftAvatarCell] topleftAvatar\n    avatarImg: avatar5", run.Screen);
        // The new name also goes into gameserver.json in the profile directory as displayName.
        Assert.Contains("\"displayName\": \"Bob\"", File.ReadAllText(Path.Combine(run.Data, "gameserver.json")));

        // An empty name keeps the current one.
        run.Do("input LocalNameChangePanel.nameInput ", "click LocalNameChangePanel.SaveBtnClick");
        Assert.Equal("Bob", save.playLocalName);
    }

    [Fact]
    public void HowToPlayPagesTurnAndClose()
    {
        var run = OnMap();
        // Each tap turns one page. A tap on page 4 closes the panel, and the map then takes clicks
        // again.
        run.Do("click MapUIController.HelpBtnClick", "wait 0.3");
        Assert.Contains("[HowToPlayPanel] howToPlayPanel\n    (howToPlayPage1)", run.Screen);
        run.Do("tap", "wait 0.1");
        Assert.Contains("(howToPlayPage2)", run.Screen);
        Assert.DoesNotContain("(howToPlayPage1)", run.Screen);
        run.Do("tap", "wait 0.1", "tap", "wait 0.1");
        Assert.Contains("(howToPlayPage4)", run.Screen);
        run.Do("tap", "wait 0.1");
        Assert.DoesNotContain("[HowToPlayPanel]", run.Screen);
        run.Do("click LevelsMap.SelectLevel 1", "wait 0.2");
        Assert.Contains("[LevelSelectedPopup]", run.Screen);
    }

    [Fact]
    public void NewGamePromotionOpensItsAddress()
    {
        var run = OnMap();
        run.Do("click MapUIController.NewGamePromoteIconClick", "wait 0.2");
        Assert.Contains("[NewGamePromotePanel] newGamePromotePanel", run.Screen);
        // Opening the promotion hides its map icon.
        Assert.DoesNotContain("(newGamePromoteIcon)", run.Screen);
        // The list is cleared first so only the URL opened by Get Now is compared.
        Application.OpenedUrls.Clear();
        run.Do("click NewGamePromotePanel.GetNowBtnClick");
        Assert.Equal(new[] { "market://details?id=com.talrezo.BallMatchQuest" }, Application.OpenedUrls);
        Assert.True(GameRun.GD.GameSaveData.isClickAd);
        // isClickAd is set, and after leaving and returning to the map the icon stays hidden.
        run.Do("click MapUIController.QuitBtnClick", "wait 1", "click StartUIController.PlayBtnClick", "wait 1");
        Assert.DoesNotContain("(newGamePromoteIcon)", run.Screen);
    }

    [Fact]
    public void QuitGoesBackToTheStartScreen()
    {
        var run = OnMap();
        // Quit leads to the start screen, and Play leads back to the map.
        run.Do("click MapUIController.QuitBtnClick", "wait 1");
        Assert.Contains("scene Start", run.Screen);
        Assert.Contains("(playBtn)", run.Screen);
        run.Do("click StartUIController.PlayBtnClick", "wait 1");
        Assert.Contains("scene Map", run.Screen);
    }

    [Fact]
    public void StartScreenAndMapInChinese()
    {
        // In Chinese, the start screen swaps the Facebook button and English name for the WeChat
        // button and Chinese name.
        var run = Returning("Chinese");
        run.Do("wait 1");
        var screen = run.Screen;
        Assert.Contains("(wechatBtn)", screen);
        Assert.Contains("(chineseGameName)", screen);
        Assert.DoesNotContain("(facebookBtn)", screen);
        Assert.DoesNotContain("(englishGameName)", screen);
        // The map, level popup and cat bomb lock panel all show localized text.
        run.Do("click StartUIController.PlayBtnClick", "wait 1", "click LevelsMap.SelectLevel 1", "wait 0.2",
            "click LevelBoosterBtn#CatBombBtn.BoosterBtnClick", "wait 0.2");
        screen = run.Screen;
        Assert.Contains("lifeTimeTx: 已满", screen);
        Assert.Contains("playLevelTxt: 开始第1关", screen);
        Assert.Contains("itemNameTx: 猫咪炸弹", screen);
        Assert.Contains("itemDescriptionTx: 第9关解锁", screen);
        // Play from the popup then reaches the level, whose target description is localized too.
        run.Do("click LevelSelectedPopup.PlayBtnClick", "wait 3");
        Assert.Contains("targetScoreDescriptionTx: 在20步内获得600分", run.Screen);
    }
}
