// The player's account: the profile and its save, lives over time, the coin store, sign-in and
// sharing, each run from the start through the host's typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// Each test builds one or more GameRun objects. A new GameRun given an earlier run's Data folder
/// starts the game again on the files that run left behind, which is how saves, backups and prefs
/// are checked across starts. GameRun.GD is read again after each new GameRun, because the asserts
/// expect it to give the newest run's game data.
/// </summary>
public class AccountTests : GameTest
{
    /// A player's second start, on the Map.
    static GameRun OnMap(string language = "English", string wechat = null)
    {
        // A first start sends Play straight into level 1 (see the first test below). So a
        // throwaway first run writes the profile, and the second run on the same Data is the one
        // that reaches the Map.
        var first = new GameRun(language: language);
        first.Do("wait 1");
        first.Host.Quit();
        var run = new GameRun(data: first.Data, language: language, wechat: wechat);
        run.Do("wait 1", "click StartUIController.PlayBtnClick", "wait 2");
        Assert.Contains("scene Map", run.Screen);
        return run;
    }

    /// Level 1 played twice up to its first move, each spending a life: 3 lives are left.
    static GameRun TwoLivesSpent()
    {
        var run = new GameRun().IntoFirstLevel();
        // The drag is the first move, which costs the life. Leaving through the levels map and
        // replaying level 1 up to its first move costs a second one, so 5 − 2 = 3.
        run.Do("drag 4 4 0 6", "wait 0.5", "click UIController.GotoLevelsMap", "wait 2",
               "click MapLevel#Level1.Click", "wait 1", "click LevelSelectedPopup.PlayBtnClick", "wait 3", "drag 4 4 0 6", "wait 0.5");
        Assert.Equal(3, GameRun.GD.LifeNum);
        return run;
    }

    /// <summary>
    /// The same panel type serves the purchase result, the Facebook connect and the WeChat connect,
    /// so each is looked up by the object's name.
    /// </summary>
    static ConnectFacebookPanel Panel(string name) => GameRun.Find<ConnectFacebookPanel>(name);

    [Fact]
    public void FirstStartMakesAFreshProfileAndPlayJumpsToLevelOne()
    {
        var run = new GameRun();
        run.Do("wait 1");
        var save = GameRun.GD.GameSaveData;
        Assert.True(save.isFirstPlay);
        Assert.Equal(5, save.lifeNum);
        Assert.Equal("Player", save.playLocalName);
        // The fresh profile draws its avatar from 0 to 13 and its uid as a number from 0 to 99999.
        Assert.InRange(save.avatarID, 0, 13);
        Assert.InRange(int.Parse(save.uid), 0, 99999);
        // The uid is kept twice: in the save and, encrypted, under the "uid5" PlayerPrefs key.
        // Later tests show that the two must agree for a save to be used.
        Assert.Equal(save.uid, Crypt.Decrypt(PlayerPrefs.GetString("uid5")));
        Assert.True(GameRun.GD.isJumpToGamePlay);
        // The main save file "sav" is already on disk after the first second, before any quit.
        Assert.True(File.Exists(Path.Combine(run.Data, "sav")));
        run.Do("click StartUIController.PlayBtnClick", "wait 2");
        Assert.Contains("scene GamePlay", run.Screen);
        Assert.Equal(1, GameRun.GD.SelectedLevelNum);
        Assert.False(GameRun.GD.isJumpToGamePlay);
    }

    [Fact]
    public void ProgressSavedOnQuitAndOnPauseIsThereAtTheNextStart()
    {
        // One drag in level 1 spends a life, so 4 are left. That count, the coins, the hammers and
        // the stars set here must all survive the quit.
        var run = new GameRun().IntoFirstLevel();
        run.Do("drag 4 4 0 6", "wait 1");
        var gd = GameRun.GD;
        gd.SetCoinNum(120);
        gd.SetBoosterNumByType(BoosterType.BoosterType_Hammer, 3);
        gd.GameSaveData.SetStarData(1, 2);
        string uid = gd.GameSaveData.uid;
        run.Host.Quit();

        run = new GameRun(data: run.Data);
        gd = GameRun.GD;
        Assert.Equal(uid, gd.GameSaveData.uid);
        Assert.False(gd.GameSaveData.isFirstPlay);
        Assert.Equal(4, gd.LifeNum);
        Assert.Equal(120, gd.GetCoinNum());
        Assert.Equal(3, gd.GetBoosterNumByType(BoosterType.BoosterType_Hammer));
        Assert.Equal(2, gd.GameSaveData.GetStarData(1));
        run.Do("wait 1", "click StartUIController.PlayBtnClick", "wait 2");
        Assert.Contains("lifeTx: 4", run.Screen);
        Assert.Contains("coinTx: 120", run.Screen);
        // Two stars on level 1 are expected to open level 2 on the Map.
        Assert.Contains("unlocked up to 2", run.Screen);

        // Paused, then ended without quitting, as a phone ends a paused app.
        gd.SetCoinNum(75);
        gd.SetBoosterNumByType(BoosterType.BoosterType_Hammer, 1);
        // Only the pause event is sent here, with no Quit, before the next start. So the pause
        // alone has to write the save, or the start would read the older 120 coins.
        Engine.Broadcast("OnApplicationPause", true);
        run = new GameRun(data: run.Data);
        Assert.Equal(75, GameRun.GD.GetCoinNum());
        Assert.Equal(1, GameRun.GD.GetBoosterNumByType(BoosterType.BoosterType_Hammer));
        Assert.Equal(4, GameRun.GD.LifeNum);
    }

    [Fact]
    public void ADamagedMainSaveFallsBackToTheBackup()
    {
        var run = new GameRun();
        run.Do("wait 1");
        GameRun.GD.SetCoinNum(300);
        run.Host.Quit();
        // Only the main save is damaged here. The 300 coins must come from the backup copy, the
        // "Data.dll" file the next test handles, and isJumpToGamePlay being false shows the start
        // is not treated as a first play.
        File.WriteAllText(Path.Combine(run.Data, "sav"), "damaged");

        run = new GameRun(data: run.Data);
        Assert.Equal(300, GameRun.GD.GetCoinNum());
        Assert.False(GameRun.GD.isJumpToGamePlay);
    }

    /// The other ways a save is read: the backup alone, both copies damaged, a damaged save without
    /// its backup, no "uid5" key.
    [Fact]
    public void ABackupAloneIsReadAndAnUnreadableSaveStartsAFreshProfile()
    {
        // Each call makes a separate first start with its own Data folder, sets a distinct coin
        // count, and quits so that both save copies are written.
        GameRun Saved(int coins)
        {
            var r = new GameRun();
            r.Do("wait 1");
            GameRun.GD.SetCoinNum(coins);
            r.Host.Quit();
            return r;
        }

        var run = Saved(40);
        File.Delete(Path.Combine(run.Data, "sav"));
        // The main save is missing, so the 40 coins can only come from the backup.
        new GameRun(data: run.Data);
        Assert.Equal(40, GameRun.GD.GetCoinNum());

        run = Saved(50);
        File.WriteAllText(Path.Combine(run.Data, "sav"), "damaged");
        // The backup is encrypted the way a real one is, so it decrypts, but its text is not a
        // valid save. With both copies unreadable, the start falls back to 0 coins and 5 lives.
        File.WriteAllText(Path.Combine(run.Data, "Data.dll"), Crypt.Encrypt("{ not a save"));
        new GameRun(data: run.Data);
        Assert.Equal(0, GameRun.GD.GetCoinNum());
        Assert.True(GameRun.GD.GameSaveData.isFirstPlay);
        Assert.Equal(5, GameRun.GD.LifeNum);

        run = Saved(55);
        File.WriteAllText(Path.Combine(run.Data, "sav"), "damaged");
        File.Delete(Path.Combine(run.Data, "Data.dll"));
        new GameRun(data: run.Data);
        Assert.Equal(0, GameRun.GD.GetCoinNum());
        Assert.True(GameRun.GD.GameSaveData.isFirstPlay);

        // Deleting the prefs file removes the "uid5" key. Even though both save copies are intact,
        // a fresh profile is made and its new uid is written back to the prefs.
        run = Saved(60);
        File.Delete(Path.Combine(run.Data, "playerprefs.json"));
        new GameRun(data: run.Data);
        Assert.Equal(0, GameRun.GD.GetCoinNum());
        Assert.True(GameRun.GD.isJumpToGamePlay);
        Assert.Equal(GameRun.GD.GameSaveData.uid, Crypt.Decrypt(PlayerPrefs.GetString("uid5")));
    }

    [Fact]
    public void ASaveOfAnotherDevicesUidIsRefusedAndAFreshProfileMade()
    {
        // The two seeds are expected to give the two runs different uids.
        var other = new GameRun(seed: 2);
        other.Do("wait 1");
        GameRun.GD.SetCoinNum(500);
        string otherUid = GameRun.GD.GameSaveData.uid;
        other.Host.Quit();

        var run = new GameRun(seed: 1);
        run.Do("wait 1");
        run.Host.Quit();
        // The prefs of this run still hold its own uid, so the copied saves carry a uid that does
        // not match them and must be refused.
        foreach (var f in new[] { "sav", "Data.dll" })
            File.Copy(Path.Combine(other.Data, f), Path.Combine(run.Data, f), true);

        run = new GameRun(data: run.Data, seed: 1);
        var save = GameRun.GD.GameSaveData;
        Assert.NotEqual(otherUid, save.uid);
        Assert.Equal(0, save.coinNum);
        Assert.True(save.isFirstPlay);
        Assert.True(GameRun.GD.isJumpToGamePlay);
        Assert.Equal(save.uid, Crypt.Decrypt(PlayerPrefs.GetString("uid5")));
    }

    [Fact]
    public void LostLivesRefillOneEvery1800SecondsOfPlay()
    {
        var run = TwoLivesSpent();
        var save = GameRun.GD.GameSaveData;
        // 1798.5 + 1 = 1799.5 is still under 1800, so the life stays at 3. A second wait gives
        // 1800.5, which crosses the limit: a life is added and 0.5 s carries into the new
        // countdown.
        save.liveCountDownTime = 1798.5f;
        run.Do("wait 1");
        Assert.Equal(3, GameRun.GD.LifeNum);
        run.Do("wait 1");
        Assert.Equal(4, GameRun.GD.LifeNum);
        // With 4 of 5 lives, the countdown keeps running for the next life.
        Assert.True(GameRun.GD.isLiveTimeCountDown);
        Assert.InRange(save.liveCountDownTime, 0f, 1f);
    }

    [Fact]
    public void LivesRefillOverTheTimeTheGameWasPaused()
    {
        var run = TwoLivesSpent();
        var save = GameRun.GD.GameSaveData;
        float before = save.liveCountDownTime;
        Engine.Broadcast("OnApplicationPause", true);
        // The pause began 45 minutes ago.
        var pausedAt = typeof(GameData).GetField("lastPauseTime", BindingFlags.Instance | BindingFlags.NonPublic);
        // lastPauseTime is private, so reflection sets it 2700 s back. 2700 = 1800 + 900 credits
        // one whole life (3 to 4) and adds the remaining 900 s to the running countdown.
        pausedAt.SetValue(GameRun.GD, DateTime.Now.AddSeconds(-2700));
        Engine.Broadcast("OnApplicationPause", false);
        Engine.Broadcast("OnApplicationFocus", true);
        run.Do("wait 0.1");
        Assert.Equal(4, GameRun.GD.LifeNum);
        // The range allows for the brief real waits between the reading of before and the check.
        Assert.InRange(save.liveCountDownTime, before + 900 - 1, before + 900 + 2);
    }

    /// Time while the app was closed counts from the clock reading of its last save; a reading not
    /// after it (the clock set back) credits nothing, and the countdown still runs.
    [Fact]
    public void LivesRefillOverTheTimeTheAppWasClosed()
    {
        var run = new GameRun().IntoFirstLevel();
        run.Do("drag 4 4 0 6", "wait 0.5");
        Assert.Equal(4, GameRun.GD.LifeNum);
        // Moving the saved clock reading 60 s later puts it after the next start's clock. Per the
        // comment above, that credits nothing, so lives stay at 4.
        GameRun.GD.GameSaveData.oldtime += 60;
        run.Host.Quit();
        run = new GameRun(data: run.Data);
        run.Do("wait 0.1");
        Assert.Equal(4, GameRun.GD.LifeNum);
        Assert.True(GameRun.GD.isLiveTimeCountDown);
        // Now the reading lies 2000 s back, more than the 1800 s one life needs. That fills lives
        // to 5, and with lives full the countdown stops.
        GameRun.GD.GameSaveData.oldtime -= 2000;
        run.Host.Quit();
        run = new GameRun(data: run.Data);
        run.Do("wait 0.1");
        Assert.Equal(5, GameRun.GD.LifeNum);
        Assert.False(GameRun.GD.isLiveTimeCountDown);
    }

    [Fact]
    public void CoinShopShowsSixPacksAndAPurchaseFailsWithCoinsUnchanged()
    {
        var run = OnMap();
        run.Do("click MapUIController.CoinShopBtnClick", "wait 1");
        var screen = run.Screen;
        var prices = new[] { "$0.99", "$1.99", "$4.99", "$9.99", "$19.99", "$49.99" };
        var coins = new[] { 60, 135, 275, 575, 1475, 3125 };
        // The six packs sit at indexes 0 to 5, each with its price text and coin count.
        for (int i = 0; i < 6; i++)
        {
            Assert.Contains($"priceTxArr{i}: {prices[i]}", screen);
            Assert.Contains($"numberTxArr{i}: + {coins[i]}", screen);
        }
        Assert.DoesNotContain("priceTxArr6:", screen);
        // The third pack (index 2) is bought. With no paying store, the result panel shows
        // Connecting at once and Failed a second later.
        run.Do("click BuyCoinShopPanel.BuyBtnClick 2");
        Assert.Equal(ConectFacebookState.Connecting, Panel("purchaseResultPanel").State);
        run.Do("wait 1");
        Assert.Equal(ConectFacebookState.Failed, Panel("purchaseResultPanel").State);
        Assert.Contains("titleFailedTxt", run.Screen);
        // A success callback sent directly, for a product id, is refused too, and coins stay at 0.
        Assert.StartsWith("refused:", run.Do("click BuyCoinShopPanel.BuyProductSucceed com.talrezo.coin6"));
        Assert.Equal(0, GameRun.GD.GetCoinNum());
        run.Do("click Popup#purchaseResultPanel.Close", "wait 1");
        Assert.DoesNotContain("[ConnectFacebookPanel] purchaseResultPanel", run.Screen);
    }

    [Fact]
    public void APaidPurchaseIsStillRefusedByTheReceiptCheck()
    {
        var run = OnMap();
        run.Do("click MapUIController.CoinShopBtnClick", "wait 1");
        var log = new List<string>();
        Application.LogCallback onLog = (message, stack, type) => log.Add(message);
        Application.logMessageReceived += onLog;
        // Store payment is turned on only for this purchase. The finally block turns it off and
        // unhooks the log listener, so neither carries into other tests.
        UnityPurchasing.TestSetPaying(true);
        try
        {
            run.Do("click BuyCoinShopPanel.BuyBtnClick 5", "wait 1");
        }
        finally
        {
            UnityPurchasing.TestSetPaying(false);
            Application.logMessageReceived -= onLog;
        }
        Assert.Contains("Invalid receipt, not unlocking content", log);
        Assert.DoesNotContain("Receipt is valid. Contents:", log);
        Assert.NotEqual(ConectFacebookState.Success, Panel("purchaseResultPanel").State);
        Assert.Equal(0, GameRun.GD.GetCoinNum());
    }

    /// The level popup drops the server session for the connect; when it is cancelled the device
    /// signs in again, so the friends list still loads.
    [Fact]
    public void FacebookConnectFromTheLevelPopupFailsAndTheServerSessionComesBack()
    {
        var run = OnMap();
        run.Do("click MapLevel#Level1.Click", "wait 1", "click LevelSelectedPopup.FacebookBtnClick");
        Assert.Equal(ConectFacebookState.Connecting, Panel("connectFacebookPanel").State);
        run.Do("wait 1");
        // The Facebook login in this run fails, so the panel ends on Failed with its OK button
        // showing, and FB stays logged out.
        Assert.Equal(ConectFacebookState.Failed, Panel("connectFacebookPanel").State);
        Assert.Contains("(okBtn)", run.Screen);
        Assert.False(FB.IsLoggedIn);
        run.Do("click Popup#connectFacebookPanel.Close", "click LevelSelectedPopup.CloseBtnClick", "wait 1");
        Assert.DoesNotContain("[ConnectFacebookPanel]", run.Screen);
        // The friends list loading with the local "Player" name shows that the server session was
        // signed in again after the cancel.
        run.Do("click MapUIController.MyFriendBtnClick", "wait 1");
        Assert.Contains("nameTx: Player", run.Screen);
    }

    [Fact]
    public void WechatConnectFromTheStartScreenShowsConnectingThenFailed()
    {
        var run = new GameRun(language: "Chinese");
        run.Do("wait 1");
        // Chinese shows the WeChat button in place of the Facebook one.
        Assert.Contains("(wechatBtn)", run.Screen);
        Assert.DoesNotContain("(facebookBtn)", run.Screen);
        // With no WeChat account given to the run, the connect goes from Connecting to Failed, and
        // the save keeps isWechatLogin false.
        run.Do("click StartUIController.WechatBtnClick");
        Assert.Equal(ConectFacebookState.Connecting, Panel("wechatConnectPanel").State);
        run.Do("wait 1");
        Assert.Equal(ConectFacebookState.Failed, Panel("wechatConnectPanel").State);
        Assert.False(GameRun.GD.GameSaveData.isWechatLogin);
        Assert.Contains("(wechatBtn)", run.Screen);
    }

    [Fact]
    public void WechatConnectFromTheStartScreenSignsInToTheServerAsThatAccount()
    {
        var run = new GameRun(language: "Chinese", wechat: "Ann");
        run.Do("wait 1", "click StartUIController.WechatBtnClick", "wait 1");
        // gameserver.json in the Data folder holds the server's players. The WeChat name is stored
        // there with a "wx-" prefix, and the save's userID must match that player's userId.
        var server = JObject.Parse(File.ReadAllText(Path.Combine(run.Data, "gameserver.json")));
        var player = server["players"].Single(p => (string)p["userName"] == "wx-Ann");
        var save = GameRun.GD.GameSaveData;
        Assert.Equal((string)player["userId"], save.userID);
        Assert.Equal("Ann", (string)player["displayName"]);
        Assert.True(save.isWechatLogin);
        Assert.Equal(ConectFacebookState.Success, Panel("wechatConnectPanel").State);
        var screen = run.Screen;
        Assert.Contains("(titleSuccessTxt)", screen);
        Assert.Contains("(playBtn)", screen);
        Assert.DoesNotContain("(wechatBtn)", screen);
    }

    [Fact]
    public void SharingFromTheCoinShopShowsTheFailureAndGrantsNothing()
    {
        var run = OnMap("Chinese");
        run.Do("click MapUIController.CoinShopBtnClick", "wait 1", "click BuyCoinShopPanel.WechatShareBtnClick", "wait 1");
        // With no WeChat account the share fails with the failure message, and neither coins nor
        // the share flag change.
        Assert.Contains("messageTx: 分享失败，请再次尝试！", run.Screen);
        Assert.Equal(0, GameRun.GD.GetCoinNum());
        Assert.False(GameRun.GD.GameSaveData.isCoinShopShareToWechat);
    }

    /// With a WeChat account on the device the share goes through: 50 coins, and the share item
    /// is gone, also when the shop opens again.
    [Fact]
    public void SharingFromTheCoinShopWithAWechatAccountGrantsFiftyCoinsOnce()
    {
        var run = OnMap("Chinese", wechat: "Ann");
        run.Do("click MapUIController.CoinShopBtnClick", "wait 1");
        Assert.Contains("shareGetCoinTx: + 50", run.Screen);
        run.Do("click BuyCoinShopPanel.WechatShareBtnClick", "wait 1");
        var screen = run.Screen;
        Assert.Contains("messageTx: 恭喜你！分享成功！奖励你50金币", screen);
        Assert.DoesNotContain("shareGetCoinTx", screen);
        Assert.Equal(50, GameRun.GD.GetCoinNum());
        // isCoinShopShareToWechat is the flag that hides the share item. The reopened shop below
        // checks that it stays hidden.
        Assert.True(GameRun.GD.GameSaveData.isCoinShopShareToWechat);
        run.Do("click Popup#coinShopPanel.Close", "wait 1", "click MapUIController.CoinShopBtnClick", "wait 1");
        Assert.Contains("[BuyCoinShopPanel] coinShopPanel", run.Screen);
        Assert.DoesNotContain("shareGetCoinTx", run.Screen);
    }

    [Fact]
    public void LoggingOutOfFacebookFromTheProfilePanelResetsTheStartScreen()
    {
        var run = new GameRun(facebook: "Ann");
        // The run is given a Facebook account named "Ann", so this connect succeeds and its server
        // userID is kept for the later checks.
        run.Do("wait 1", "click StartUIController.FacebookBtnClick", "wait 2");
        Assert.Equal(ConectFacebookState.Success, Panel("facebookConnectPanel").State);
        var ann = GameRun.GD.GameSaveData.userID;
        run.Host.Quit();

        // The next start is still signed in, as the same server player.
        run = new GameRun(data: run.Data, facebook: "Ann");
        run.Do("wait 2");
        Assert.True(FB.IsLoggedIn);
        Assert.Equal(ann, GameRun.GD.GameSaveData.userID);
        Assert.DoesNotContain("(facebookBtn)", run.Screen);
        run.Do("click TopLeftAvatarCell.StartSceneAvatarBtnClick", "wait 1");
        Assert.Contains("nameTx: Ann", run.Screen);
        // The only player ranks 1 and shows the reward badge with that rank.
        Assert.Contains("[FacebookProfilePanel] facebookProfilePanel\n  rankTx: 1\n", run.Screen);
        // With every level won on 3 stars, the last level counts too.
        for (int n = 1; n <= 20; n++) GameRun.GD.GameSaveData.starData[n] = 3;
        run.Do("click Popup#facebookProfilePanel.Close", "wait 1", "click TopLeftAvatarCell.StartSceneAvatarBtnClick", "wait 1");
        Assert.Contains("starsTx: 60", run.Screen);
        // Closing the notice without its OK keeps the player signed in.
        run.Do("click FacebookProfilePanel.LogOutBtnClick", "wait 0.5", "click Popup#noticePanel.Close", "wait 1");
        Assert.True(FB.IsLoggedIn);
        Assert.DoesNotContain("[NoticePanel]", run.Screen);
        // Logging out takes effect at once; the Play button is absent until the wait below
        // rebuilds the start screen.
        run.Do("click FacebookProfilePanel.LogOutBtnClick", "wait 0.5", "click NoticePanel.OkBtnClick");
        Assert.False(FB.IsLoggedIn);
        Assert.DoesNotContain("(playBtn)", run.Screen);
        run.Do("wait 1");
        var screen = run.Screen;
        Assert.DoesNotContain("[FacebookProfilePanel]", screen);
        Assert.DoesNotContain("[NoticePanel]", screen);
        Assert.Contains("(facebookBtn)", screen);
        Assert.Contains("(playBtn)", screen);
        // The logout also clears the stored Facebook id to an empty string.
        Assert.Equal("", GameRun.GD.GameSaveData.localFid);

        // Signing in again is the same server player, though Facebook issues a new token.
        run.Do("click StartUIController.FacebookBtnClick", "wait 2");
        Assert.Equal(ann, GameRun.GD.GameSaveData.userID);
    }

    [Fact]
    public void AskFriendsOnTheBuyLivesPanelOpensTheAskPlayerLifePanel()
    {
        var run = OnMap();
        // The Ask Friends button of the buy-lives panel opens the ask panel, and closing that
        // panel removes it from the screen.
        run.Do("click MapUIController.HeartCellBtnClick", "wait 1", "click BuyLivesPanel.AskFriendsBtnClick", "wait 1");
        Assert.Contains("[AskPlayerLifePanel] askPlayerLifePanel", run.Screen);
        run.Do("click Popup#askPlayerLifePanel.Close", "wait 1");
        Assert.DoesNotContain("[AskPlayerLifePanel]", run.Screen);
    }
}
