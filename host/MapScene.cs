// The Map scene: the level map with one button per level, the map's decorations, and every panel
// MapUIController opens.
using System.Linq;
using Ricimi;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Builds the Map scene: the top bar, the scrolling map with its level buttons and decorations,
    /// and the panels and prefabs the map controller uses. Scripts kept as prefabs are filled and
    /// then dropped from Kit.SceneScripts, and the method ends with Finish(root).
    /// </summary>
    static void BuildMap()
    {
        var root = Begin("Map");
        var canvas = Canvas(root);
        canvas.gameObject.AddComponent<IpadAdjuster>();
        var map = Kit.Add<MapUIController>("MapUI", canvas);
        // Most panels below are made under this UIs holder rather than straight on the canvas.
        var uis = Kit.Go("UIs", map.transform).transform;
        map.topPanel = Kit.Go("topPanel", map.transform);
        // The message button is stored on the map inside the argument itself and starts inactive,
        // with a child label named Text.
        Label(map.msgBtn = Kit.Go("msgBtn", map.topPanel.transform, false), "Text");
        map.msgBtn.AddComponent<Button>();
        // When TopLeftAvatarCell is a game script, two of them are placed, so Kit.Make cannot take
        // the only one of that type. A field then gets one of these only when its name matches
        // avatarCell or mapAvatarImg, case ignored.
        map.avatarCell = Kit.Add<TopLeftAvatarCell>("avatarCell", map.topPanel.transform);
        map.mapAvatarImg = Kit.Add<TopLeftAvatarCell>("mapAvatarImg", map.topPanel.transform);
        map.lifeTx = Label(map.topPanel.transform, "lifeTx");
        map.lifeTimeTx = Label(map.topPanel.transform, "lifeTimeTx");
        map.coinTx = Label(map.topPanel.transform, "coinTx");
        OptionButtons(map.topPanel.transform, true);

        map.mapScrollRect = Kit.Go("mapScroll", map.transform).AddComponent<ScrollRect>();
        map.mapContent = Kit.Go("mapContent", map.mapScrollRect.transform);
        // Makes two drifting clouds, each with an Animator that loops a 20-second Drift clip from
        // the start, plus CloudAnim.
        for (int i = 0; i < 2; i++)
        {
            var cloud = Kit.Go("Cloud" + i, map.mapContent.transform);
            var drift = cloud.AddComponent<Animator>();
            drift.clips.Add(new AnimationClip("Drift", 20f, true));
            drift.defaultState = "Drift";
            cloud.AddComponent<CloudAnim>();
        }
        // These decoration scripts are in HostGame's Decoration set, so Screen leaves them out of
        // the panel list.
        Kit.Go("Clouds", map.mapContent.transform).AddComponent<CloudParticles>();
        Kit.Go("Stars", map.mapContent.transform).AddComponent<StarParticles>();
        Kit.Go("Balloon", map.mapContent.transform).AddComponent<MapBalloon>();
        map.levelsMap = LevelButtons(map.mapContent.transform);
        map.friendsAvatarContainer = Kit.Go("friendsAvatarContainer", map.mapContent.transform);
        // The friend avatar prefab lives under Kit.Prefabs and is dropped from SceneScripts once
        // its fields are set, so Kit.Make never hands this prefab out as a scene FriendAvatar.
        var friendAvatar = Kit.Add<FriendAvatar>("friendAvatarPrefab", Kit.Prefabs);
        friendAvatar.avatarImg = Kit.Child(friendAvatar, "Avatar", typeof(Image)).GetComponent<Image>();
        friendAvatar.container = Kit.Go("container", friendAvatar.transform);
        map.friendAvatarPrefab = friendAvatar;
        Kit.SceneScripts.Remove(friendAvatar);

        var levelPopup = Panel<LevelSelectedPopup>("levelSelectedPopup", uis);
        levelPopup.gameObject.AddComponent<Popup>();
        // The PlayPopup's three stars start inactive; Screen counts the active ones for its
        // "stars:" line.
        levelPopup.gameObject.AddComponent<PlayPopup>().stars = Enumerable.Range(1, 3).Select(i => Kit.Go("Star" + i, levelPopup.transform, false)).ToArray();
        levelPopup.playLevelTxt = Label(levelPopup, "playLevelTxt");
        // Four goal cells here, against three on the game scene's result panel.
        levelPopup.collectTargetCellArr = Enumerable.Range(0, 4).Select(i => TargetCell(levelPopup.transform, "collectTargetCell" + i)).ToArray();
        // The four level boosters are made in this order, and each one's button calls
        // BoosterBtnClick on the booster itself.
        foreach (var b in new[] { BoosterType.BoosterType_BonusMoves, BoosterType.BoosterType_CatBomb, BoosterType.BoosterType_RainbowBomb, BoosterType.BoosterType_CrossBomb })
            LevelBooster(levelPopup.transform, b);
        // The two rank cell prefabs come back through out parameters. The same objects are also
        // handed to the rank scroll cell, which shares the popup's rank cell container too.
        RankCells(levelPopup, out levelPopup.rankCellPrefabs, out levelPopup.rankCellSelfPrefabs);
        levelPopup.rankCellContainer = Kit.Go("rankCellContainer", levelPopup.transform);
        var rankScroll = Kit.Add<LevelRankScrollCell>("levelRankPanel", levelPopup.transform);
        levelPopup.levelRankPanel = rankScroll.gameObject;
        rankScroll.rankCellContainer = levelPopup.rankCellContainer;
        rankScroll.rankCellPrefabs = levelPopup.rankCellPrefabs;
        rankScroll.rankCellSelfPrefabs = levelPopup.rankCellSelfPrefabs;
        // The connect prompts start hidden; each holds one button whose listener is the popup's
        // FacebookBtnClick or WechatBtnClick.
        levelPopup.facebookPromptConnectPanel = Kit.Go("facebookPromptConnectPanel", levelPopup.transform, false);
        Btn(levelPopup.facebookPromptConnectPanel.transform, "facebookBtn", (levelPopup, "FacebookBtnClick"));
        levelPopup.wechatPromptConnectPanel = Kit.Go("wechatPromptConnectPanel", levelPopup.transform, false);
        Btn(levelPopup.wechatPromptConnectPanel.transform, "wechatBtn", (levelPopup, "WechatBtnClick"));
        ConnectPanel("connectFacebookPanel", uis);
        ConnectPanel("connectWechatPanel", uis);

        // This lives panel leaves isInGameScene as it is; only the game scene sets it.
        LivesPanel(uis);
        Panel<AskPlayerLifePanel>("askPlayerLifePanel", uis).gameObject.AddComponent<Popup>();
        // Named coinShopPanel here and buyCoinShopPanel in the game scene. HostGame.Find matches
        // by type name, so a BuyCoinShopPanel spec reaches either one.
        var shop = Panel<BuyCoinShopPanel>("coinShopPanel", uis);
        shop.gameObject.AddComponent<Popup>();
        ConnectPanel("purchaseResultPanel", shop.transform);
        shop.shareGetCoinTx = Label(shop.wechatShareItem = Kit.Go("wechatShareItem", shop.transform), "shareGetCoinTx");
        var boosterShop = Panel<BoosterShop>("boosterShop", uis);
        boosterShop.gameObject.AddComponent<Popup>();
        // Same item labels as the game scene's booster shop: three items of three labels each.
        boosterShop.itemDataArr = Enumerable.Range(0, 3).Select(i => new ArrayText { data = Enumerable.Range(0, 3).Select(j => Label(boosterShop, "item" + i + "_" + j)).ToArray() }).ToArray();
        boosterShop.boosterSPArr = new[] { Kit.Child(boosterShop, "boosterImg", typeof(Image)).GetComponent<Image>() };
        Panel<BoosterLockPanel>("boosterLockPanel", uis).gameObject.AddComponent<Popup>();
        // The spin wheel is kept as a prefab on the map controller rather than placed; its button
        // sits in the top bar.
        map.spinWheelPanelPrefab = SpinWheel();
        map.spinWheelBtn = Kit.Go("spinWheelBtn", map.topPanel.transform);
        map.spinWheelBtn.AddComponent<Button>();
        // The star reward panel has its own holder under UIs.
        var stars = Panel<StarRewardPanel>("starRewardPanel", Kit.Go("starRewardHolder", uis).transform);
        stars.gameObject.AddComponent<Popup>();
        StarRewardItems(stars);

        var messages = Panel<MessagePanel>("msgPanel", uis);
        messages.gameObject.AddComponent<Popup>();
        // The message panel starts with an empty cell list; its three cell prefabs are filled and
        // kept out of the scene.
        messages.cellList = new System.Collections.Generic.List<GameObject>();
        messages.heartIcon = Kit.Child(messages, "heartIcon", typeof(Image)).GetComponent<Image>();
        messages.friendRequestCell = Cell<MessageCellFriendRequest>("friendRequestCell");
        Kit.Go("acceptFriendBtn", messages.friendRequestCell.transform).AddComponent<Button>();
        Kit.Go("ignoreBtn", messages.friendRequestCell.transform).AddComponent<Button>();
        messages.gotGiftRequestCell = GiftCell();
        messages.addFrinedCell = Cell<MessageCellAddFriendRequest>("addFrinedCell");

        var rank = Panel<RankPanel>("totalLevelRankPanel", uis);
        rank.gameObject.AddComponent<Popup>();
        // Cell<RankCell> has already filled every empty reference with blank objects. The lines
        // below replace the badge sprites and the two badge objects. The loop then hides them
        // together with reward1 to reward3, which are not set here and come from that fill.
        var rankCell = Cell<RankCell>("rankCellPrefab");
        rank.rankCellPrefab = rankCell;
        rankCell.badgeSPArr = Sprites("badge", 4);
        Label(rankCell.badgeAward = Kit.Go("badgeAward", rankCell.transform), "rankTx");
        Kit.Child(rankCell.badgeAward.GetComponent<Transform>(), "Image", typeof(Image));
        Label(rankCell.badgeNormal = Kit.Go("badgeNormal", rankCell.transform), "rankTx");
        Kit.Child(rankCell.badgeNormal.GetComponent<Transform>(), "Image", typeof(Image));
        foreach (var hidden in new[] { rankCell.badgeAward, rankCell.badgeNormal, rankCell.reward1, rankCell.reward2, rankCell.reward3 })
            hidden.SetActive(false);

        // The friends panel's tabs come first, then its three views; only the friend list view
        // starts active.
        var friends = Panel<MyFriendsPanel>("myfriednsPanel", uis);
        friends.gameObject.AddComponent<Popup>();
        friends.toggleLabelArr = FriendTabs(friends);
        var myFriends = Kit.Add<MyFriendsView>("myfriendsView", friends.transform);
        myFriends.friendCellList = new System.Collections.Generic.List<FriendCell>();
        var friendCell = Kit.Add<FriendCell>("friendCellPrefabs", Kit.Prefabs);
        // Makes four inactive badges, each with a rankTx label, and three inactive rewards; the
        // own-row background and the sent label also start hidden.
        friendCell.badgeArr = Enumerable.Range(0, 4).Select(i => { var g = Kit.Go("badge" + i, friendCell.transform, false); Label(g.transform, "rankTx"); return g; }).ToArray();
        friendCell.rewardArr = Enumerable.Range(0, 3).Select(i => Kit.Go("reward" + i, friendCell.transform, false)).ToArray();
        friendCell.selfBackground = Kit.Go("selfBackground", friendCell.transform, false);
        friendCell.sentTx = Label(friendCell, "sentTx");
        friendCell.sentTx.gameObject.SetActive(false);
        (friendCell.sendLifeBtn = friendCell.lifeSendBtn = Kit.Go("sendLifeBtn", friendCell.transform)).AddComponent<Button>();
        friendCell.boxCollider = friendCell.gameObject.AddComponent<BoxCollider2D>();
        // Filling after the explicit assignments keeps them, because Kit.Fill passes over fields
        // that hold a live object or a non-empty array.
        Kit.Fill(friendCell, 1);
        Kit.SceneScripts.Remove(friendCell);
        myFriends.friendCellPrefabs = friendCell;
        AddFriend(Kit.Add<AddFriendView>("searchFriendView", friends.transform, false));
        var suggest = Kit.Add<SuggestView>("suggestfriendsView", friends.transform, false);
        suggest.suggestCellPrefabs = Cell<SuggestFriendCell>("suggestCellPrefabs");
        // requestSentTx is set by the fill inside Cell, which is what lets it be hidden here.
        suggest.suggestCellPrefabs.requestSentTx.gameObject.SetActive(false);
        suggest.checkAllToggle = Kit.Go("checkAllToggle", suggest.transform).AddComponent<Toggle>();
        // The check-all toggle calls the view's OnCheckAllToggleValueChange.
        suggest.checkAllToggle.onValueChanged.AddPersistentListener(suggest, "OnCheckAllToggleValueChange");

        var guide = Panel<PlayerGuildeScript>("playerGuildPanel", uis);
        // If the boosters come back in the order they were made (BonusMoves, CatBomb, RainbowBomb,
        // CrossBomb), guide pages 0 to 2 point at CatBomb, RainbowBomb and CrossBomb. Page 3
        // points at the play button, page 4 at BonusMoves, and the rest at nothing.
        var levelBoosters = levelPopup.GetComponentsInChildren<LevelBoosterBtn>(true);
        var play = Kit.Go("playBtn", levelPopup.transform);
        play.AddComponent<Button>().onClick.AddPersistentListener(levelPopup, "PlayBtnClick");
        guide.sceneArr = GuideScenes(guide, i => i <= 2 ? levelBoosters[i + 1].gameObject : i == 3 ? play : i == 4 ? levelBoosters[0].gameObject : null);
        var howTo = Panel<HowToPlayPanel>("howToPlayPanel", uis);
        howTo.gameObject.AddComponent<Popup>();
        howTo.isInMap = true;
        // Makes four hidden pages named howToPlayPage1 to howToPlayPage4; the guide video, an
        // 8-second clip, sits on the first.
        howTo.sceneArr = Enumerable.Range(0, 4).Select(i => Kit.Go("howToPlayPage" + (i + 1), howTo.transform, false)).ToArray();
        var video = Kit.Add<GuideVideoPlayer>("GuideVideo", howTo.sceneArr[0].transform);
        video.videoToPlay = new UnityEngine.Video.VideoClip("guide", 8f);
        Panel<AdPanel>("adPanel", uis);
        // The promote panel and its top-bar icon are both stored on the map controller.
        map.newGamePromotePanel = Panel<NewGamePromotePanel>("newGamePromotePanel", uis).gameObject;
        map.newGamePromoteIcon = Kit.Go("newGamePromoteIcon", map.topPanel.transform);
        map.newGamePromoteIcon.AddComponent<Button>();
        Panel<MessageNoticePanel>("messageNoticePanel", uis);
        var dialog = Panel<DialogMessagePanel>("dialogMessagePanel", uis);
        // Each dialog button has two listeners in order: the panel's handler, then the Popup's
        // Close. A scripted click through HostGame runs both.
        var dialogPopup = dialog.gameObject.AddComponent<Popup>();
        dialog.yesBtn = Btn(dialog.transform, "yesBtn", (dialog, "YesBtnClick"), (dialogPopup, "Close"));
        dialog.noBtn = Btn(dialog.transform, "noBtn", (dialog, "NoBtnClick"), (dialogPopup, "Close"));
        // The FPS counter is in HostGame's Decoration set and does not show as a panel.
        Kit.Go("FPS", root.transform).AddComponent<FPSDisplay>();
        Finish(root);
    }

    /// The friends panel's three tabs: toggles of one group named "1" to "3" (the panel reads the
    /// tab number from the name), the first one on; each tells the panel and its own label.
    static Text[] FriendTabs(MyFriendsPanel friends)
    {
        // All three toggles share this group, so turning one on turns the others off.
        var group = Kit.Go("tabs", friends.transform).AddComponent<ToggleGroup>();
        return Enumerable.Range(1, 3).Select(n =>
        {
            var toggle = Kit.Go(n.ToString(), group.transform).AddComponent<Toggle>();
            toggle.isOn = n == 1;
            toggle.group = group;
            var tab = toggle.gameObject.AddComponent<MyFriendspanelToggleBtn>();
            tab.ToggleLabelTx = Label(toggle, "toggleLabel");
            tab.ToggleLabelTx.gameObject.AddComponent<Canvas>();
            // Both listeners receive the toggle itself as their argument, the panel's listener
            // first.
            toggle.onValueChanged.AddPersistentListener(friends, "ToggleBtnValueChange", toggle);
            toggle.onValueChanged.AddPersistentListener(tab, "ToggleValueChange", toggle);
            return tab.ToggleLabelTx;
        }).ToArray();
    }

    /// The search tab: the ID field (it tells the view of each change and of the end of typing),
    /// the own-ID frame, and the result frame hidden until a search finds someone.
    static void AddFriend(AddFriendView view)
    {
        view.idNumberInputField = Kit.Child(view, "idNumberInputField", typeof(InputField)).GetComponent<InputField>();
        // The field's text component is a child label named Text.
        view.idNumberInputField.textComponent = Label(view.idNumberInputField, "Text");
        view.idNumberInputField.onValueChanged.AddPersistentListener(view, "NumberIdInputTxOnValueChange");
        view.idNumberInputField.onEndEdit.AddPersistentListener(view, "NumberIdInputTxOnEndEdit");
        // Both tip labels start inactive inside the field.
        view.enterIdNumberTipLab = Kit.Go("enterIdNumberTipLab", view.idNumberInputField.transform, false);
        view.enterIdNumberTipLabCn = Kit.Go("enterIdNumberTipLabCn", view.idNumberInputField.transform, false);
        view.myIdNumberFrame = Kit.Go("myIdNumberFrame", view.transform);
        view.myIdNumberTx = Label(view.myIdNumberFrame, "myIdNumberTx");
        view.searchResultFrame = Kit.Add<SearchResultFrame>("searchResultFrame", view.transform, false);
    }

    /// The life-gift message: the gift's text, and the send-back text and button hidden until the
    /// gift is taken.
    static MessageCellGotAGiftRequest GiftCell()
    {
        // The explicit references are set before Kit.Fill so the fill keeps them, and the cell
        // then leaves SceneScripts as a prefab.
        var c = Kit.Add<MessageCellGotAGiftRequest>("gotGiftRequestCell", Kit.Prefabs);
        c.receiveGiftTxs = Kit.Go("receiveGiftTxs", c.transform);
        c.descriptTx = Label(c.receiveGiftTxs, "descriptTx");
        c.lifeInReturnTxs = Kit.Go("lifeInReturnTxs", c.transform, false);
        c.lifeInReturnDescriptTx = Label(c.lifeInReturnTxs, "lifeInReturnDescriptTx");
        (c.sendBackBtn = Kit.Go("sendBackBtn", c.transform, false)).AddComponent<Button>();
        c.loadingIcon = Kit.Go("loadingIcon", c.transform, false);
        Kit.Fill(c, 1);
        Kit.SceneScripts.Remove(c);
        return c;
    }

    /// The buy-lives panel, its countdown (on the notice slider) hidden until a life is missing.
    static BuyLivesPanel LivesPanel(Transform parent)
    {
        var lives = Panel<BuyLivesPanel>("buyLivesPanel", parent);
        lives.gameObject.AddComponent<Popup>();
        lives.noticeSlider = Kit.Child(lives, "noticeSlider", typeof(Slider)).GetComponent<Slider>();
        lives.moreLifeTx = Label(lives.noticeSlider, "moreLifeTx");
        lives.nextLifeTimeTx = Label(lives.noticeSlider, "nextLifeTimeTx");
        lives.moreLifeTx.gameObject.SetActive(false);
        lives.nextLifeTimeTx.gameObject.SetActive(false);
        // Makes one Image per life, life0 up to life(MAX_LIFE_NUM - 1), under the panel.
        lives.livesImgArr = Enumerable.Range(0, GameData.MAX_LIFE_NUM).Select(i => Kit.Child(lives, "life" + i, typeof(Image)).GetComponent<Image>()).ToArray();
        return lives;
    }

    /// A prefab of a game script kept out of the scene, filled like the scene's own.
    static T Cell<T>(string name) where T : Component
    {
        // Kit.Add registers a game script, and Fill at depth 1 fills its empty references; fills
        // on newly made game scripts nest up to depth 3. Removing the script afterwards keeps
        // Kit.Make from treating the prefab as the scene's instance.
        var c = Kit.Add<T>(name, Kit.Prefabs);
        Kit.Fill(c, 1);
        Kit.SceneScripts.Remove(c);
        return c;
    }

    /// One button per level on the map, each with its number label two levels down.
    static LevelsMap LevelButtons(Transform parent)
    {
        var levelsMap = Kit.Add<LevelsMap>("levelsMap", parent);
        // Without GameData the count is 0 and no level is made.
        int count = GameData.Instance ? GameData.Instance._levelDataList.item.Count : 0;
        // Levels unlock up to one past the highest level with stars, gaps or not. Stars on levels
        // 1, 2 and 5 give unlocked = 6, so levels 1 to 6 are open and 7 on are locked. With no
        // stars only level 1 is open.
        int unlocked = 1;
        for (int n = 1; n <= count; n++)
        {
            var stars = GameData.Instance.GameSaveData.starData.TryGetValue(n, out var s) ? s : 0;
            if (stars > 0) unlocked = n + 1;
        }
        for (int n = 1; n <= count; n++)
        {
            var level = Kit.Go("Level" + n, levelsMap.transform).AddComponent<MapLevel>();
            level.Number = n;
            level.IsLocked = n > unlocked;
            level.StarsCount = GameData.Instance.GameSaveData.starData.TryGetValue(n, out var s) ? s : 0;
            // Levels are spaced 200 units apart upward: level 3 sits at y = 600.
            level.transform.localPosition = new Vector3(0, n * 200, 0);
            // The number text sits in Label/Number, with MapLevelNumber beside its Text.
            var number = Kit.Go("Number", Kit.Go("Label", level.transform).transform);
            number.AddComponent<Text>();
            number.AddComponent<MapLevelNumber>();
        }
        levelsMap.character = Kit.Go("character", levelsMap.transform).transform;
        return levelsMap;
    }

    /// A goal cell of the level popup: the target's picture and shadow, and its count.
    static GameObject TargetCell(Transform parent, string name)
    {
        // The cell starts inactive. TargetImg is one of the two image names that Screen reports
        // with their sprite name.
        var cell = Kit.Go(name, parent, false);
        var target = Kit.Go("TargeCell", cell.transform);
        Kit.Go("TargetImg", target.transform).AddComponent<Image>();
        Kit.Go("TargetShadow", target.transform).AddComponent<Image>();
        Kit.Go("TargetTx", cell.transform).AddComponent<Text>();
        return cell;
    }

    static void LevelBooster(Transform parent, BoosterType type)
    {
        // A name such as BoosterType_CatBomb gives CatBombBtn. After its parts are set, the button
        // is filled and removed from SceneScripts, so Kit.Make does not hand it to other scripts.
        var b = Kit.Add<LevelBoosterBtn>(type.ToString().Replace("BoosterType_", "") + "Btn", parent);
        b.bType = type;
        b.gameObject.AddComponent<Button>().onClick.AddPersistentListener(b, "BoosterBtnClick");
        b.amout = Kit.Go("amout", b.transform);
        Label(b.amout.transform, "Text");
        Kit.Fill(b, 1);
        Kit.SceneScripts.Remove(b);
    }

    static void RankCells(Component owner, out GameObject cell, out GameObject self)
    {
        // Both rank cell prefabs share one layout: an avatar image inside AvatarFrame and the
        // labels NameTx, HighScoreTx and rankTx.
        GameObject Make(string name)
        {
            var c = Kit.Go(name, Kit.Prefabs);
            Kit.Go("Avatar", Kit.Go("AvatarFrame", c.transform).transform).AddComponent<Image>();
            foreach (var n in new[] { "NameTx", "HighScoreTx", "rankTx" }) Label(c.transform, n);
            return c;
        }
        cell = Make("rankCellPrefabs");
        self = Make("rankCellSelfPrefabs");
    }

    static GameObject SpinWheel()
    {
        var wheel = Kit.Add<SpinWheelScript>("spinWheelPanelPrefab", Kit.Prefabs);
        // The curve runs from 0 at time 0 to 1 at time 1. It leaves the start with slope 2 and
        // arrives flat, so progress is fast early and slows to a stop.
        wheel.AnimationCurve = new AnimationCurve(new Keyframe(0, 0, 0, 2), new Keyframe(1, 1, 0, 0));
        // Makes eight item images, item0 to item7.
        wheel.ItemsImgArr = Enumerable.Range(0, 8).Select(i => Kit.Child(wheel, "item" + i, typeof(Image)).GetComponent<Image>()).ToArray();
        // The wheel object is its own spinWheelObj and carries a Popup as bgPop; the prize item
        // starts hidden with its own Popup.
        wheel.bgPop = wheel.gameObject.AddComponent<Popup>();
        wheel.spinWheelObj = wheel.gameObject;
        wheel.prizeItem = Kit.Go("prizeItem", wheel.transform, false);
        wheel.prizeItem.AddComponent<Popup>();
        Kit.Fill(wheel, 1);
        Kit.SceneScripts.Remove(wheel);
        return wheel.gameObject;
    }

    static void StarRewardItems(StarRewardPanel panel)
    {
        // The item count is read from settings["StarRewardItem"] on each pass, and items are
        // numbered from 1.
        for (int i = 1; i <= settings["StarRewardItem"].Count(); i++)
        {
            var item = Kit.Add<StarRewardItem>("StarRewardItem" + i, panel.transform);
            item.rewardPanel = panel;
            item.getButton = Kit.Go("getButton", item.transform);
            // onClick is set straight to the item's GetBtnClick rather than as a persistent
            // listener. The button lookup in HostGame.Click goes by persistent calls, so it does
            // not match this one.
            item.getButton.AddComponent<AnimatedButton>().onClick = item.GetBtnClick;
            item.getButton.AddComponent<Animator>();
            item.getButtonTx = Label(item.getButton.transform, "getButtonTx");
            item.getButtonTx.gameObject.AddComponent<Outline>();
            Kit.Fill(item, 1);
            Kit.SceneScripts.Remove(item);
        }
    }
}
