// The jobs between players of one game server: the friends panel (the friends list with ranks and
// lives, search by ID number, suggestions), the messages (friend requests, the accepted notice,
// life gifts), the total-level ranking, a level's ranking rows and friends' avatars on the map.
// Each player has a data folder of their own; the players share one server folder.
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

/// <summary>
/// Builds three points of one story, each from the one before: strangers, then requested, then
/// friends. Each point is played once per test run and handed to every test as fresh copies of its
/// folders. A test then starts the game on its copies and checks the printed screen and the shared
/// GameData.
/// </summary>
public class FriendsTests : GameTest
{
    /// Level 1 won by clicks: Ann (seed 1) scores 870, Bob (seed 4) 1110.
    const string AnnWins = "3 4 6 8|3 3 4 8|6 2 5 8|4 5 6 8|2 4 3 8|1 4 2 8|5 2 4 8|0 4 1 8|0 3 1 8|0 2 1 8|0 1 1 8|2 4 3 8|1 7 0 8|1 6 0 8|1 5 0 8|1 4 0 8|1 3 0 8|1 2 0 8|1 1 0 8|1 0 2 8|0 7 1 8";
    /// Level 2 won by Ann (seed 1) after level 1: 900.
    const string AnnWinsLevelTwo = "0 4 5 9|4 3 0 9|3 4 5 9|3 3 5 9|0 3 5 9|0 2 1 9|3 2 1 9|6 1 3 9|0 1 1 9|0 0 1 9|2 0 1 9|4 0 3 9|1 5 0 9|1 4 0 9|1 3 0 9|1 2 0 9|1 1 0 9|1 0 0 9|3 1 2 9|3 0 2 9|5 1 4 9|5 0 4 9";
    /// <summary>
    /// Bob's level 1 drags, played in Strangers with seed 4 and a 1.5 second wait after each drag.
    /// </summary>
    const string BobWins = "0 4 1 8|0 3 4 8|1 3 2 8|0 2 1 8|5 3 4 8|0 1 1 8|0 0 1 8|2 1 1 8|2 0 1 8|3 1 2 8|1 5 0 8|1 4 0 8|1 3 0 8|1 2 0 8|1 1 0 8|1 0 0 8|2 0 3 8|0 5 1 8|0 4 1 8|0 3 1 8";

    /// Ann's and Bob's data folders and their server folder, at one point of their story.
    class World
    {
        /// <summary>
        /// Paths of each player's data folder and of the server folder both players use.
        /// </summary>
        public string Ann, Bob, Server;
        /// <summary>
        /// The ID numbers the game gave Ann and Bob when they first won level 1; the search and
        /// clipboard tests type them.
        /// </summary>
        public int AnnId, BobId;

        /// <summary>
        /// MemberwiseClone carries the two IDs over as they are. Each of the three folder paths is
        /// then replaced by a fresh copy, so a test writing into its world leaves the cached world
        /// as it was.
        /// </summary>
        public World Copy()
        {
            var w = (World)MemberwiseClone();
            w.Ann = CopyDir(Ann);
            w.Bob = CopyDir(Bob);
            w.Server = CopyDir(Server);
            return w;
        }
    }

    /// <summary>
    /// The cached story points, null until first asked for. They are static, so every test in this
    /// class shares them while xUnit makes a new instance per test.
    /// </summary>
    static World strangers, requested, friends;

    /// A point of the story, played once and copied for each test, so a test can change its copy.
    static World Once(ref World played, Func<World> play)
    {
        // Only the first call plays the story. Later calls, and the first one too, return a copy,
        // so the cached folders are never the ones a test or a later story point runs in.
        if (played == null) played = play();
        return played.Copy();
    }

    /// <summary>
    /// Only builds the path; the 32 hex digits of the GUID make it unique, and CopyDir or the game
    /// creates the folder.
    /// </summary>
    static string NewDir() => Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    static string CopyDir(string from)
    {
        var to = NewDir();
        Directory.CreateDirectory(to);
        // Copies only the files lying directly in the folder, keeping their names.
        foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
        return to;
    }

    static void Play(GameRun run, string drags, string wait)
    {
        // Each drag is sent as "drag c r c2 r2" followed by the given wait, so one drag's blocks
        // settle before the next.
        foreach (var d in drags.Split('|')) run.Do("drag " + d, "wait " + wait);
        // After the last drag, six more seconds pass before the win popup is looked for in the
        // screen dump.
        run.Do("wait 6");
        Assert.Contains("[WinPopupScript] winPopup", run.Screen);
    }

    /// A new player names themselves, plays level 1 from the first Play and wins it.
    static int NewPlayerWinsLevelOne(string data, string server, int seed, string name, string drags, string wait)
    {
        var run = new GameRun(data, seed, server: server);
        // The avatar button on the start screen opens the name panel; the typed name is saved
        // before any level is played.
        run.Do("wait 1", "click TopLeftAvatarCell.StartSceneAvatarBtnClick", "wait 0.2",
               "input LocalNameChangePanel.nameInput " + name, "click LocalNameChangePanel.SaveBtnClick", "wait 0.5");
        Play(run.IntoFirstLevel(), drags, wait);
        run.Host.Quit();
        // Read from the shared GameData after the run quits, so it is the number this new player
        // was just given.
        return GameRun.GD.GameSaveData.userIdNumber;
    }

    /// Ann has won levels 1 and 2, Bob level 1; they do not know each other.
    static World Strangers() => Once(ref strangers, () =>
    {
        var w = new World { Ann = NewDir(), Bob = NewDir(), Server = NewDir() };
        // Ann goes first on the fresh server with seed 1, wins level 1, and then plays level 2 in
        // a second run.
        w.AnnId = NewPlayerWinsLevelOne(w.Ann, w.Server, 1, "Ann", AnnWins, "1.2");
        var ann = OnMap(w.Ann, w.Server);
        // Opens level 2's popup on the map and starts it with its Play button.
        ann.Do("click MapLevel#Level2.Click", "wait 1", "click LevelSelectedPopup.PlayBtnClick", "wait 3");
        Play(ann, AnnWinsLevelTwo, "2.5");
        Assert.Equal(900, GameRun.GD.GameSaveData.GetHighScore(2));
        ann.Host.Quit();
        // Bob joins the same server only after Ann, so her records are already there when he
        // starts.
        w.BobId = NewPlayerWinsLevelOne(w.Bob, w.Server, 4, "Bob", BobWins, "1.5");
        return w;
    });

    /// Bob has asked Ann to be friends, through the search by her ID.
    static World Requested() => Once(ref requested, () =>
    {
        // Builds on a copy of Strangers, so the cached strangers folders keep no request.
        var w = Strangers();
        var bob = OnMap(w.Bob, w.Server);
        // Types Ann's number on the third tab, searches, and presses the result's add button.
        SearchTab(bob).Do("input AddFriendView.idNumberInputField " + w.AnnId, "click AddFriendView.SearchBtnClick", "wait 0.5",
                          "click AddFriendView.AddFriendBtnClick", "wait 1");
        bob.Host.Quit();
        return w;
    });

    /// Ann has accepted Bob's request.
    static World Friends() => Once(ref friends, () =>
    {
        var w = Requested();
        // Ann's run loads the request Bob left on the server.
        var ann = OnMap(w.Ann, w.Server);
        // Opens the mail panel and presses the accept button of the request cell.
        ann.Do("click MapUIController.MailBtnClick", "wait 0.5", "click MessageCellFriendRequest.AcceptBtnClick acceptFriendBtn", "wait 1");
        ann.Host.Quit();
        return w;
    });

    /// A player who has played before starts the app and presses Play: the map.
    static GameRun OnMap(string data, string server)
    {
        // No seed is given, so the run uses GameRun's default seed 1.
        var run = new GameRun(data, server: server);
        run.Do("wait 1", "click StartUIController.PlayBtnClick", "wait 2");
        Assert.Contains("scene Map", run.Screen);
        return run;
    }

    /// The friends panel on its third tab, the search by ID number.
    static GameRun SearchTab(GameRun run)
    {
        // Opens the friends panel and turns its third toggle on, which shows the ID search.
        run.Do("click MapUIController.MyFriendBtnClick", "wait 1", "click Toggle#3.set_isOn true", "wait 0.5");
        return run;
    }

    /// Each shown cell of a type, as the screen's lines under it joined by "; ".
    static List<string> Cells(string screen, string type)
    {
        // Example: the lines "  [FriendCell]", "    rankTx: 1", "    nameTx: Ann" and then "
        // [FriendCell]" give the cell "rankTx: 1; nameTx: Ann". The second tag's indent is not
        // deeper, so it ends the first cell.
        var cells = new List<string>();
        var lines = screen.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            if (!lines[i].Contains("[" + type + "]")) continue;
            // The indent counts the leading whitespace that TrimStart removes.
            int indent = lines[i].Length - lines[i].TrimStart().Length;
            var labels = new List<string>();
            // Gathers the following lines while they are indented deeper than the tag line. The
            // first line at the same or a lesser indent, or an empty line, ends the cell.
            for (int j = i + 1; j < lines.Length && lines[j].Length - lines[j].TrimStart().Length > indent; j++)
                labels.Add(lines[j].Trim());
            cells.Add(string.Join("; ", labels));
        }
        return cells;
    }

    /// <summary>
    /// The message list in the shared GameData, so it holds whichever player's run was started
    /// last.
    /// </summary>
    static List<Dictionary<string, object>> Messages => GameRun.GD.messageList;

    /// <summary>
    /// The sender's name sits under "displayName" in the message's "data" dictionary.
    /// </summary>
    static string From(Dictionary<string, object> message) => Helper.CheckAndGetStr("displayName", (Dictionary<string, object>)message["data"]);

    [Fact]
    public void SearchByIdNumberFindsThePlayerAndSendsAFriendRequest()
    {
        var w = Strangers();
        var bob = SearchTab(OnMap(w.Bob, w.Server));
        // The player's own number shows on the search tab before any search.
        Assert.Contains("myIdNumberTx: " + w.BobId, bob.Screen);
        bob.Do("input AddFriendView.idNumberInputField " + w.AnnId, "click AddFriendView.SearchBtnClick", "wait 0.5");
        var frame = Assert.Single(Cells(bob.Screen, "SearchResultFrame"));
        Assert.Contains("nameTx: Ann", frame);
        Assert.Contains("totalStarsTx: 02", frame);
        Assert.Contains("levelTx: 2", frame);
        // The one result frame shows Ann's name, stars and level, with an add button.
        Assert.Contains("(addFriendBtn)", frame);

        bob.Do("click AddFriendView.AddFriendBtnClick", "wait 1");
        Assert.Contains("messageTx: Friend request sent!", bob.Screen);
        // Once the request is sent, the result frame is cleared while the own number stays.
        Assert.Empty(Cells(bob.Screen, "SearchResultFrame"));
        Assert.Contains("myIdNumberTx: " + w.BobId, bob.Screen);
        bob.Host.Quit();

        // Starting Ann's run loads her messages from the server; the single one is Bob's request.
        OnMap(w.Ann, w.Server);
        var request = Assert.Single(Messages);
        Assert.Equal("AddFriends", request["summary"]);
        Assert.Equal("Bob", From(request));
    }

    [Fact]
    public void SearchingYourselfAMissingIdOrNoNumberSendsNoRequest()
    {
        var w = Strangers();
        var bob = SearchTab(OnMap(w.Bob, w.Server));
        // Bob types his own number and presses no search, yet a result for him appears after half
        // a second.
        bob.Do("input AddFriendView.idNumberInputField " + w.BobId, "wait 0.5");
        Assert.Contains("nameTx: Bob", Assert.Single(Cells(bob.Screen, "SearchResultFrame")));
        bob.Do("click AddFriendView.AddFriendBtnClick", "wait 0.5");
        // Adding oneself shows a notice, and the result frame keeps its add button.
        Assert.Contains("messageTx: You can't add self as friend", bob.Screen);
        Assert.Contains("(addFriendBtn)", Assert.Single(Cells(bob.Screen, "SearchResultFrame")));

        bob.Do("wait 3", "input AddFriendView.idNumberInputField 999", "click AddFriendView.SearchBtnClick", "wait 0.5");
        // A number nobody has gives "Player Not Found".
        Assert.Contains("messageTx: Player Not Found", bob.Screen);
        bob.Do("wait 3", "input AddFriendView.idNumberInputField abc", "click AddFriendView.SearchBtnClick", "wait 0.5");
        // Text that is not a number brings up no notice panel at all.
        Assert.DoesNotContain("[MessageNoticePanel]", bob.Screen);
        bob.Host.Quit();

        OnMap(w.Ann, w.Server);
        // None of the three attempts reached Ann.
        Assert.Empty(Messages);
    }

    [Fact]
    public void SuggestionsCheckAllSendsARequestToEach()
    {
        var w = Strangers();
        // A third player with a fresh data folder and seed 5, on the same server as Ann and Bob.
        var cy = new GameRun(NewDir(), 5, server: w.Server);
        // From Play, this new profile is taken to the map, and the friends panel is opened on its
        // second tab, the suggestions.
        cy.Do("wait 1", "click StartUIController.PlayBtnClick", "wait 3", "click UIController.GotoLevelsMap", "wait 2",
              "click MapUIController.MyFriendBtnClick", "wait 1", "click Toggle#2.set_isOn true", "wait 0.5");
        var cells = Cells(cy.Screen, "SuggestFriendCell");
        // Both other players are suggested, Bob first and Ann second.
        Assert.Equal(2, cells.Count);
        Assert.Contains("nameTx: Bob", cells[0]);
        Assert.Contains("levelTx: 1", cells[0]);
        Assert.Contains("nameTx: Ann", cells[1]);

        // Turns the fourth toggle on and presses the add-friends button; every suggestion cell
        // then shows it was requested.
        cy.Do("click Toggle#4.set_isOn true", "click SuggestView.AddFriendsBtnClick", "wait 0.5");
        Assert.Contains("messageTx: Friend request sent!", cy.Screen);
        Assert.All(Cells(cy.Screen, "SuggestFriendCell"), c => Assert.Contains("(requestSentTx)", c));
        // Going to the first tab and back reloads the suggestions, and players already asked no
        // longer appear.
        cy.Do("click Toggle#1.set_isOn true", "wait 0.5", "click Toggle#2.set_isOn true", "wait 0.5");
        Assert.Empty(Cells(cy.Screen, "SuggestFriendCell"));
        cy.Host.Quit();

        OnMap(w.Ann, w.Server);
        // Ann holds exactly one message, the request from the new player.
        Assert.Equal("AddFriends", Assert.Single(Messages)["summary"]);
    }

    [Fact]
    public void FriendRequestAcceptedMakesThemFriends()
    {
        var w = Requested();
        var ann = OnMap(w.Ann, w.Server);
        // The mail button's text is the count of Ann's messages, here Bob's one request.
        Assert.Contains("(msgBtn)\n  Text: 1", ann.Screen);
        ann.Do("click MapUIController.MailBtnClick", "wait 0.5");
        var cell = Assert.Single(Cells(ann.Screen, "MessageCellFriendRequest"));
        Assert.Contains("nameTx: Bob", cell);
        Assert.Contains("levelTx: 1", cell);

        ann.Do("click MessageCellFriendRequest.AcceptBtnClick acceptFriendBtn", "wait 1");
        Assert.Empty(Cells(ann.Screen, "MessageCellFriendRequest"));
        // After accepting, the count reads 0 and the mail button is hidden.
        Assert.Contains("msgNumTx: 0", ann.Screen);
        Assert.DoesNotContain("(msgBtn)", ann.Screen);
        ann.Do("click Popup#msgPanel.Close", "click MapUIController.MyFriendBtnClick", "wait 1");
        // Bob is now among the cells of Ann's friends list.
        Assert.Contains(Cells(ann.Screen, "FriendCell"), c => c.Contains("nameTx: Bob"));
    }

    [Fact]
    public void FriendRequestDismissedIsGoneAndMakesNoFriend()
    {
        var w = Requested();
        var ann = OnMap(w.Ann, w.Server);
        // Ignoring the request removes its cell at once.
        ann.Do("click MapUIController.MailBtnClick", "wait 0.5", "click MessageCellFriendRequest.IgnoreBtnClick", "wait 1");
        Assert.Empty(Cells(ann.Screen, "MessageCellFriendRequest"));
        Assert.Contains("msgNumTx: 0", ann.Screen);
        ann.Host.Quit();

        // A new run shows the request is gone from the server too.
        ann = OnMap(w.Ann, w.Server);
        Assert.Empty(Messages);
        ann.Do("click MapUIController.MyFriendBtnClick", "wait 1");
        // Ann's friends list holds only her own row.
        Assert.Contains("nameTx: Ann", Assert.Single(Cells(ann.Screen, "FriendCell")));
    }

    [Fact]
    public void AcceptedNoticeSendsTheNewFriendALife()
    {
        // In the Friends world, Bob's mail holds the notice that Ann accepted.
        var w = Friends();
        var bob = OnMap(w.Bob, w.Server);
        bob.Do("click MapUIController.MailBtnClick", "wait 0.5");
        var cell = Assert.Single(Cells(bob.Screen, "MessageCellAddFriendRequest"));
        Assert.Contains("desscriptTx: Ann accepted your friend request!", cell);
        Assert.Contains("(sendLifeBtn)", cell);

        // Sending a life from the notice removes the cell and leaves a life gift for Ann.
        bob.Do("click MessageCellAddFriendRequest.SendLifeBtnClick", "wait 1");
        Assert.Empty(Cells(bob.Screen, "MessageCellAddFriendRequest"));
        bob.Host.Quit();

        OnMap(w.Ann, w.Server);
        var gift = Assert.Single(Messages);
        Assert.Equal("ReceiveLife", gift["summary"]);
        Assert.Equal("Bob", From(gift));

        // Closed before the cell shrank: the notice is gone all the same.
        var again = Friends();
        bob = OnMap(again.Bob, again.Server);
        // The panel is closed 0.1 seconds after the send, before the cell shrinks away.
        bob.Do("click MapUIController.MailBtnClick", "wait 0.5", "click MessageCellAddFriendRequest.SendLifeBtnClick", "wait 0.1",
               "click Popup#msgPanel.Close", "wait 1");
        // Messages is Bob's list here: the notice is removed even though the panel closed early.
        Assert.Empty(Messages);
        Assert.DoesNotContain("(msgBtn)", bob.Screen);
    }

    [Fact]
    public void FriendsListRanksByLevelAndSendsAFriendALife()
    {
        var w = Friends();
        var ann = OnMap(w.Ann, w.Server);
        ann.Do("click MapUIController.MyFriendBtnClick", "wait 1");
        var rows = Cells(ann.Screen, "FriendCell");
        // The list includes the viewing player; Ann ranks first at level 2 and Bob second at level
        // 1.
        Assert.Equal(2, rows.Count);
        Assert.StartsWith("rankTx: 1;", rows[0]);
        Assert.Contains("nameTx: Ann", rows[0]);
        Assert.Contains("levelTx: 2", rows[0]);
        // A player's own row has no button to send a life.
        Assert.DoesNotContain("(sendLifeBtn)", rows[0]);
        Assert.StartsWith("rankTx: 2;", rows[1]);
        Assert.Contains("nameTx: Bob", rows[1]);
        Assert.Contains("levelTx: 1", rows[1]);
        Assert.Contains("(sendLifeBtn)", rows[1]);

        // Sends a life from the second row, Bob's; the row then shows sent text in place of the
        // button.
        ann.Do("click FriendCell#2.SendLifeBtnClick", "wait 0.5");
        rows = Cells(ann.Screen, "FriendCell");
        Assert.Contains("(sentTx)", rows[1]);
        Assert.DoesNotContain("(sendLifeBtn)", rows[1]);
        ann.Host.Quit();

        var bob = OnMap(w.Bob, w.Server);
        // Bob's run receives a ReceiveLife message from Ann.
        Assert.Contains(Messages, m => (string)m["summary"] == "ReceiveLife" && From(m) == "Ann");
    }

    [Fact]
    public void LifeGiftTakenAddsALifeAndOneGoesBack()
    {
        var w = Friends();
        var bob = OnMap(w.Bob, w.Server);
        // Bob sends Ann a life from his friends list, which leaves a gift message on the server.
        bob.Do("click MapUIController.MyFriendBtnClick", "wait 1", "click FriendCell.SendLifeBtnClick", "wait 0.5");
        bob.Host.Quit();

        var ann = OnMap(w.Ann, w.Server);
        // Ann starts with 5 lives; taking the gift brings her to 6.
        Assert.Equal(5, GameRun.GD.LifeNum);
        ann.Do("click MapUIController.MailBtnClick", "wait 0.5");
        Assert.Contains("descriptTx: Bob sent you a life!", Assert.Single(Cells(ann.Screen, "MessageCellGotAGiftRequest")));
        ann.Do("click MessageCellGotAGiftRequest.AcceptBtnClick", "wait 1");
        Assert.Equal(6, GameRun.GD.LifeNum);
        Assert.Contains("lifeTx: 6", ann.Screen);
        var cell = Assert.Single(Cells(ann.Screen, "MessageCellGotAGiftRequest"));
        // After taking the gift, the same cell offers to send a life back to its sender.
        Assert.Contains("lifeInReturnDescriptTx: Send a life back to Bob?", cell);
        Assert.Contains("(sendBackBtn)", cell);

        // Sending the life back removes the cell and leaves a ReceiveLife message for Bob.
        ann.Do("click MessageCellGotAGiftRequest.SendBackBtnClick", "wait 1");
        Assert.Empty(Cells(ann.Screen, "MessageCellGotAGiftRequest"));
        ann.Host.Quit();

        OnMap(w.Bob, w.Server);
        Assert.Contains(Messages, m => (string)m["summary"] == "ReceiveLife" && From(m) == "Ann");
    }

    [Fact]
    public void FriendRemovedThroughTheDialogIsGoneOnBothSides()
    {
        var w = Friends();
        var ann = OnMap(w.Ann, w.Server);
        // Pressing remove on Bob's row opens a dialog naming him.
        ann.Do("click MapUIController.MyFriendBtnClick", "wait 1", "click FriendCell#2.RemoveFrinedBtnClick", "wait 0.2");
        Assert.Contains("contentTx: Are you sure you want to remove Bob from your friends list?", ann.Screen);
        // Answering no keeps both rows and closes the dialog.
        ann.Do("click DialogMessagePanel.NoBtnClick", "wait 0.5");
        Assert.Equal(2, Cells(ann.Screen, "FriendCell").Count);
        Assert.DoesNotContain("[DialogMessagePanel]", ann.Screen);

        // Answering yes leaves only Ann's own row.
        ann.Do("click FriendCell#2.RemoveFrinedBtnClick", "wait 0.2", "click DialogMessagePanel.YesBtnClick", "wait 1");
        Assert.Contains("nameTx: Ann", Assert.Single(Cells(ann.Screen, "FriendCell")));
        Assert.DoesNotContain("[DialogMessagePanel]", ann.Screen);
        ann.Host.Quit();

        var bob = OnMap(w.Bob, w.Server);
        bob.Do("click MapUIController.MyFriendBtnClick", "wait 1");
        // The removal reached the server: Bob's list holds only his own row.
        Assert.Contains("nameTx: Bob", Assert.Single(Cells(bob.Screen, "FriendCell")));
    }

    [Fact]
    public void RenameAndNewAvatarShowInAFriendsList()
    {
        var w = Friends();
        // Starts without pressing Play; the rename and avatar change happen on the start screen.
        var bob = new GameRun(w.Bob, server: w.Server);
        // The sixth avatar toggle is picked and the name Rob is saved.
        bob.Do("wait 1", "click TopLeftAvatarCell.StartSceneAvatarBtnClick", "wait 0.2", "click Toggle#6.set_isOn true",
               "input LocalNameChangePanel.nameInput Rob", "click LocalNameChangePanel.SaveBtnClick", "wait 0.5");
        bob.Host.Quit();

        var ann = OnMap(w.Ann, w.Server);
        ann.Do("click MapUIController.MyFriendBtnClick", "wait 1");
        // Index 1 is Bob's row, below Ann's.
        var row = Cells(ann.Screen, "FriendCell")[1];
        Assert.Contains("nameTx: Rob", row);
        // The sixth toggle's pick shows as avatar5 in Ann's list.
        Assert.Contains("avatarImg: avatar5", row);
    }

    [Fact]
    public void CopiedIdNumberOpensTheSearchForThatPlayer()
    {
        var w = Strangers();
        // A clipboard holding the player's own number leaves the game on the start scene.
        UniClipboard.SetText("My ID number is " + w.BobId);
        var bob = new GameRun(w.Bob, server: w.Server);
        bob.Do("wait 2");
        Assert.Contains("scene Start", bob.Screen);
        bob.Host.Quit();

        // A clipboard holding another player's number takes the game to the map with the search
        // result for that player.
        UniClipboard.SetText("My ID number is " + w.AnnId);
        bob = new GameRun(w.Bob, server: w.Server);
        bob.Do("wait 3");
        Assert.Contains("scene Map", bob.Screen);
        Assert.Contains("nameTx: Ann", Assert.Single(Cells(bob.Screen, "SearchResultFrame")));
        // The clipboard is emptied once the number has been used.
        Assert.Equal("", UniClipboard.GetText());
    }

    [Fact]
    public void TotalLevelRankingListsPlayersByLevel()
    {
        var w = Friends();
        var bob = OnMap(w.Bob, w.Server);
        // On the map, the avatar button opens the total-level ranking.
        bob.Do("click MapUIController.AvatarBtnClick", "wait 1");
        var rows = Cells(bob.Screen, "RankCell");
        Assert.Equal(2, rows.Count);
        // Each row gives the name, then the level, and ends with the rank.
        Assert.StartsWith("nameTx: Ann; LevelTx: 2", rows[0]);
        Assert.EndsWith("rankTx: 1", rows[0]);
        Assert.StartsWith("nameTx: Bob; LevelTx: 1", rows[1]);
        Assert.EndsWith("rankTx: 2", rows[1]);

        // Closed before its reply came: opened again, it lists each player once.
        bob.Do("click Popup#totalLevelRankPanel.Close", "wait 0.5", "click MapUIController.AvatarBtnClick", "click Popup#totalLevelRankPanel.Close",
               "wait 1", "click MapUIController.AvatarBtnClick", "wait 1");
        Assert.Equal(2, Cells(bob.Screen, "RankCell").Count);
    }

    [Fact]
    public void LevelPopupRanksThePlayersScores()
    {
        var w = Strangers();
        var ann = OnMap(w.Ann, w.Server);
        // Level 1's popup lists every player's score on that level, highest first.
        ann.Do("click MapLevel#Level1.Click", "wait 1");
        var popup = Assert.Single(Cells(ann.Screen, "LevelSelectedPopup"));
        // Bob's 1110 is ranked above the viewing Ann's 870.
        Assert.Contains("NameTx: Bob; HighScoreTx: 1110; rankTx: 1; NameTx: Ann; HighScoreTx: 870; rankTx: 2", popup);

        // Closed and opened again before its reply came: the rows show once.
        ann.Do("click Popup#levelSelectedPopup.Close", "click MapLevel#Level1.Click", "click Popup#levelSelectedPopup.Close",
               "click MapLevel#Level1.Click", "wait 1");
        popup = Assert.Single(Cells(ann.Screen, "LevelSelectedPopup"));
        Assert.Contains("NameTx: Bob; HighScoreTx: 1110; rankTx: 1; NameTx: Ann; HighScoreTx: 870; rankTx: 2", popup);
        // Splitting on "NameTx:" gives one more piece than there are names, so the count is
        // exactly two rows.
        Assert.Equal(2, popup.Split("NameTx:").Length - 1);
    }

    [Fact]
    public void FriendsAvatarsStandOnTheirLevelOnTheMap()
    {
        var w = Friends();
        var bob = OnMap(w.Bob, w.Server);
        // Bob's map shows one friend avatar, Ann's, at her level 2.
        Assert.Equal("at level 2", Assert.Single(Cells(bob.Screen, "FriendAvatar")));
        bob.Host.Quit();

        // Bob is at level 1, where everyone starts: no avatar of his on Ann's map.
        var ann = OnMap(w.Ann, w.Server);
        Assert.Empty(Cells(ann.Screen, "FriendAvatar"));
    }
}
