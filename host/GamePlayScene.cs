// The GamePlay scene: the board's controller object and its walls, and the in-game canvas with
// UIController, its effects, labels and panels.
using System.Linq;
using Ricimi;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Builds the GamePlay scene under one root: the board's ControllerManager and four wall
    /// colliders, then the canvas's UIController with each reference it reads set by hand, the
    /// booster bar, the popups, the guide and the add-move effect, ending with Finish(root).
    /// </summary>
    static void BuildGamePlay()
    {
        var root = Begin("GamePlay");
        var canvas = Canvas(root);
        var manager = Kit.Add<ControllerManager>("GameBoard", root.transform);
        manager.masterCanvas = canvas.gameObject;
        // Each wall is a thin 2D box. The left and right walls are 0.2 wide by 20 high, and the
        // top and bottom walls are 20 wide by 0.2 high. No position is set for them here.
        foreach (var wall in new[] { "BottomBox", "LeftBox", "RightBox", "TopBox" })
        {
            var w = Kit.Go(wall, root.transform);
            bool side = wall == "LeftBox" || wall == "RightBox";
            w.AddComponent<BoxCollider2D>().size = side ? new Vector2(0.2f, 20) : new Vector2(20, 0.2f);
        }

        // UIController is added directly rather than through Kit.Add, so it is put into
        // Kit.SceneScripts by hand. When it is the only one placed, Kit.Make can then hand this
        // very object to another script's UIController field instead of making a blank one.
        var ui = canvas.gameObject.AddComponent<UIController>();
        Kit.SceneScripts.Add(ui);
        canvas.gameObject.AddComponent<IpadWinLoseCavansAdjuster>();
        ui.effectLayer = Kit.Go("effectLayer", root.transform);
        ui.moveTxt = Label(canvas, "moveTxt");
        ui.scoreTxt = Label(canvas, "scoreTxt");
        ui.starSlider = Kit.Go("starSlider", canvas).AddComponent<Slider>();
        // The target panel and the collect view start inactive; their labels and cells are made
        // inside them.
        var target = Kit.Go("targetScorePanel", canvas, false);
        ui.targetScoreTxt = Label(target.transform, "targetScoreTxt");
        ui.targetScoreDescriptionTx = Label(target.transform, "targetScoreDescriptionTx").gameObject;
        var collect = Kit.Go("collectView", canvas, false);
        // The four collect arrays are parallel: slot i of each holds the picture, the shadow, the
        // count label (starting at "0") and the inactive tick of collectCell i.
        ui.collectImgArr = new GameObject[3];
        ui.collectTxArr = new GameObject[3];
        ui.collectShadowsArr = new GameObject[3];
        ui.collectTicksArr = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            var cell = Kit.Go("collectCell" + i, collect.transform, false);
            ui.collectImgArr[i] = Kit.Go("collectImg", cell.transform);
            ui.collectImgArr[i].AddComponent<Image>();
            ui.collectShadowsArr[i] = Kit.Go("collectShadow", cell.transform);
            ui.collectShadowsArr[i].AddComponent<Image>();
            ui.collectTxArr[i] = Label(cell.transform, "collectTx", "0").gameObject;
            ui.collectTicksArr[i] = Kit.Go("collectTick", cell.transform, false);
        }
        ui.moveHand = Kit.Go("moveHand", canvas, false);
        ui.blockSnowEffect = OutlineEffect("blockSnowEffect");
        ui.blockFireEffect = OutlineEffect("blockFireEffect");
        ui.blockPurpleEffect = OutlineEffect("blockPurpleEffect");
        ui.blockOutlineArr = Sprites("blockOutline", BlockTypes);
        // The hammer animation is a prefab under Kit.Prefabs, so it stays out of the live scene;
        // its Animator starts in the Hit state.
        var hammer = Kit.Go("hammerAniPrefabs", Kit.Prefabs);
        var hammerAnim = Kit.Go("HammerAnime", hammer.transform).AddComponent<Animator>();
        hammerAnim.clips.Add(new AnimationClip("Hit", 0.6f, false, "Completed"));
        hammerAnim.clips.Add(new AnimationClip("Completed", 0.1f));
        hammerAnim.defaultState = "Hit";
        ui.hammerAniPrefabs = hammer;
        ui.unicornChargeEffect = Kit.Go("unicornChargeEffectPrefab", Kit.Prefabs);
        // Slot 0 of the score label prefabs shows a bare number, and slot 1 shows a plus sign
        // before it. Each prefab carries its template in a child named Text.
        ui.scoreLabelPrefabArr = new[] { LabelPrefab("ScoreLabel", "{0}"), LabelPrefab("Booster", "+{0}") };
        ui.chainLabelPrefab = LabelPrefab("ChainLabel", "Chain x{0}");
        ui.praiseLabelPrefab = LabelPrefab("PraiseLabel", "");
        ui.happyTimeLabelPrefab = LabelPrefab("HappyTimeLabel", "Happy Time");
        // One clean effect per block type: with BlockTypes at n, the objects blockCleanEffect0 to
        // blockCleanEffect(n-1) are made, all under the prefab holder.
        ui.blockCleanEffectArr = Enumerable.Range(0, BlockTypes).Select(i => Kit.Go("blockCleanEffect" + i, Kit.Prefabs)).ToArray();
        // The magic effect sits inactive on the effect layer, outside the canvas.
        var magic = Kit.Go("MagicEffect", ui.effectLayer.transform, false);
        magic.AddComponent<MagicArsenal.MagicLoopScript>();
        magic.AddComponent<MagicArsenal.MagicRotation>();
        magic.AddComponent<Light>();
        magic.AddComponent<MagicArsenal.MagicLightFade>();

        var boosters = Kit.Go("boosterBar", canvas);
        boosters.AddComponent<HorizontalLayoutGroup>();
        // The order of this array fixes the order of the buttons array, which the guide uses near
        // the end of this method.
        var types = new[] { BoosterType.BoosterType_Hammer, BoosterType.BoosterType_Switch, BoosterType.BoosterType_Unicorn, BoosterType.BoosterType_BlueCandy, BoosterType.BoosterType_BonusMoves };
        var buttons = types.Select(t =>
        {
            // An enum name such as BoosterType_Hammer gives the object name HammerBtn.
            var b = Kit.Add<BoosterBtn>(t.ToString().Replace("BoosterType_", "") + "Btn", boosters.transform);
            b.boosterType = t;
            // The click listener calls UIController.BoosterBtnClick with this button as its
            // argument. HostGame.Click finds scene buttons by this persistent target and method
            // name.
            b.gameObject.AddComponent<Button>().onClick.AddPersistentListener(ui, "BoosterBtnClick", b);
            // Kit.Fill at depth 1 fills only the references that are still empty. Removing the
            // button from SceneScripts afterwards keeps Kit.Make from handing one of these five
            // buttons to another script's BoosterBtn field.
            Kit.Fill(b, 1);
            Kit.SceneScripts.Remove(b);
            return b;
        }).ToArray();
        var quit = Kit.Go("quitBtn", canvas);
        quit.AddComponent<Button>().onClick.AddPersistentListener(ui, "QuitBtnClick");

        ui.outOfMovePanel = Panel<OutOfMovePanel>("outOfMovePanel", canvas);
        ui.outOfMovePanel.gameObject.AddComponent<Popup>();
        var win = Panel<WinPopupScript>("winPopup", canvas);
        win.starsArr = Enumerable.Range(1, 3).Select(i => Kit.Go("Star" + i, win.transform, false)).ToArray();
        // Each of the four WinPopupScript fields is found by reflection under the same name as its
        // object and gets a GameObject with a Button; only shareBtn starts inactive.
        foreach (var b in new[] { "repeatButton", "nextButton", "levelsButton", "shareBtn" })
            typeof(WinPopupScript).GetField(b).SetValue(win, Kit.Go(b, win.transform, b != "shareBtn").AddComponent<Button>().gameObject);
        ui.winPopup = win;
        ui.losePopup = Panel<LosePopupScript>("losePopup", canvas);
        var result = Panel<GameResultPanel>("gameResultPanel", canvas);
        // The popups move the result panel's score label, and its target label shows on score levels only.
        win.scoreTx = ui.losePopup.scoreTx = result.scoreTx = Label(result, "scoreTx");
        result.targetScoreTx = Label(result, "targetScoreTx");
        result.targetScoreTx.gameObject.SetActive(false);
        // The result panel gets three goal cells, each with inactive Tick and CloseTick children.
        result.collectTargetItemArr = Enumerable.Range(0, 3).Select(i =>
        {
            var cell = TargetCell(result.transform, "collectTargetItem" + i);
            Kit.Go("Tick", cell.transform, false);
            Kit.Go("CloseTick", cell.transform, false);
            return cell;
        }).ToArray();
        ui.quitGamePanel = Panel<QuitGamePanel>("quitGamePanel", canvas);
        ui.quitGamePanel.gameObject.AddComponent<Popup>();
        var boosterShop = Panel<BoosterShop>("boosterShop", canvas);
        boosterShop.gameObject.AddComponent<Popup>();
        // Makes three shop items of three labels each, named item0_0 through item2_2, grouped per
        // item in an ArrayText.
        boosterShop.itemDataArr = Enumerable.Range(0, 3).Select(i => new ArrayText { data = Enumerable.Range(0, 3).Select(j => Label(boosterShop, "item" + i + "_" + j)).ToArray() }).ToArray();
        boosterShop.boosterSPArr = new[] { Kit.Child(boosterShop, "boosterImg", typeof(Image)).GetComponent<Image>() };
        Panel<BoosterLockPanel>("boosterLockPanel", canvas).gameObject.AddComponent<Popup>();
        var shop = Panel<BuyCoinShopPanel>("buyCoinShopPanel", canvas);
        shop.gameObject.AddComponent<Popup>();
        ConnectPanel("purchaseResultPanel", shop.transform);
        // The assignment inside the call stores wechatShareItem on the shop and also makes it the
        // parent of the share-coin label.
        shop.shareGetCoinTx = Label(shop.wechatShareItem = Kit.Go("wechatShareItem", shop.transform), "shareGetCoinTx");
        Panel<MessageNoticePanel>("messageNoticePanel", canvas);
        // Only this copy of the lives panel is marked as being in the game scene; the map scene's
        // copy leaves isInGameScene unset.
        LivesPanel(canvas).isInGameScene = true;
        var guide = Panel<PlayerGuildeScript>("playerGuideScript", canvas);
        guide.isInGame = true;
        // Guide pages 3 to 6 ask for a tap on buttons[0] to buttons[3]. Page 3 points at Hammer, 4
        // at Switch, 5 at Unicorn and 6 at BlueCandy. BonusMoves has no page, and every other page
        // gets null.
        guide.sceneArr = GuideScenes(guide, i => i >= 3 && i <= 6 ? buttons[i - 3].gameObject : null);
        var add = Panel<AddMoveEffect>("addMoveEffect", canvas);
        // Both animated parts carry an AnimationFinishDetacter next to their Animation. The (time,
        // name) pairs after the clip arguments name OnAnimationFinish at 0.4 s for the star, and
        // OnAnimationFinish at 0.1 s and OnAnimationFinish2 at 0.5 s for the move icon.
        add.star = Kit.Go("star", add.transform, false);
        add.star.AddComponent<AnimationFinishDetacter>();
        add.star.AddComponent<Animation>().clip = new AnimationClip("StarFly", 0.4f, false, null, (0.4f, "OnAnimationFinish"));
        add.moveIcon = Kit.Go("moveIcon", add.transform);
        add.moveIcon.AddComponent<AnimationFinishDetacter>();
        add.moveIcon.AddComponent<Animation>().clip = new AnimationClip("MoveIcon", 0.5f, true, null, (0.1f, "OnAnimationFinish"), (0.5f, "OnAnimationFinish2"));
        add.particle = Kit.Go("particle", Kit.Prefabs);
        add.plusTx = Label(add, "plusTx");
        Finish(root);
    }

    /// <summary>
    /// Builds a particle outline effect as a prefab object: a sprite renderer, a particle system
    /// and its renderer sit beside the returned SpriteToParticles component.
    /// </summary>
    static SpriteToParticlesAsset.SpriteToParticles OutlineEffect(string name)
    {
        var g = Kit.Go(name, Kit.Prefabs);
        g.AddComponent<SpriteRenderer>();
        g.AddComponent<ParticleSystem>();
        g.AddComponent<ParticleSystemRenderer>();
        return g.AddComponent<SpriteToParticlesAsset.SpriteToParticles>();
    }

    /// <summary>
    /// Makes a prefab whose child Text holds the template, for example "Chain x{0}" or "+{0}".
    /// </summary>
    static GameObject LabelPrefab(string name, string template)
    {
        var g = Kit.Go(name, Kit.Prefabs);
        Label(g.transform, "Text", template);
        return g;
    }

    /// The guide's pages; a page that asks for a tap on a button shows it through a "mask" that
    /// covers the screen.
    static GameObject[] GuideScenes(PlayerGuildeScript guide, System.Func<int, GameObject> button)
    {
        // Makes 21 inactive pages, numbered 0 to 20. The callback picks each page's needClickBtn
        // and returns null for pages without one. Each page also gets a light mask and a 40 by 40
        // collider on its mask object, and the block-click image starts hidden.
        guide.tapToContinueTx = Label(guide, "tapToContinueTx", "Tap to continue");
        guide.blockClickImg = Kit.Child(guide, "blockClickImg", typeof(Image)).GetComponent<Image>();
        guide.blockClickImg.gameObject.SetActive(false);
        return Enumerable.Range(0, 21).Select(i =>
        {
            var scene = Kit.Go("guideScene" + i, guide.transform, false).AddComponent<PlayerGuildeScene>();
            scene.needClickBtn = button(i);
            scene.lightMask = Kit.Go("lightMask", scene.transform);
            scene.lightMask.AddComponent<SpriteMask>();
            Kit.Go("mask", scene.transform).AddComponent<BoxCollider2D>().size = new Vector2(40, 40);
            return scene.gameObject;
        }).ToArray();
    }
}
