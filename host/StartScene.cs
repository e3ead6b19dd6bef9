// The Start scene: the GameData object that lives across scenes (with its sounds, prefabs and art)
// and the start canvas.
using System;
using System.Linq;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Each name becomes a child object holding an AudioSource under AudioSourcePlayer, in this
    /// order.
    /// </summary>
    static readonly string[] Sounds =
    {
        "AddMove", "Amazing", "AngelCollect", "Awesome", "BeforeClean", "BlockEffect1", "BlockEffect2Bomb", "BlockEffect2Shoot",
        "BlockEffect3", "BlockHole", "BlockHoleSuck", "BlockIceMelt", "BoosterHammer", "BoosterSwitch", "Bravo", "Button",
        "CoinSpend", "CoinsPop", "Collect", "Drop", "Special3", "SpinWheelEnter", "TipDisappear", "Touch", "Turn", "Unicorn",
        "UnicornFire", "spin", "spinReward"
    };

    /// <summary>
    /// The number of BlockType values sets the size of every per-type sprite array. With N values,
    /// the arrays hold blank sprites named block0 to block(N-1), so each enum value has its own
    /// index.
    /// </summary>
    static readonly int BlockTypes = Enum.GetValues(typeof(BlockType)).Length;

    static void BuildStart()
    {
        var root = Begin("Start");
        // GameData is built with no parent, so it is a root of its own, outside the Start root. It
        // is passed to Finish alongside that root so it also gets filled, has its values applied
        // and is activated.
        var gdRoot = BuildGameData();
        var canvas = Canvas(root);
        var start = Kit.Add<StartUIController>("StartUI", canvas);
        var avatarHolder = Kit.Go("AvatarHolder", start.transform, false);
        var avatar = Kit.Add<TopLeftAvatarCell>("topleftAvatar", avatarHolder.transform);
        start.topleftAvatar = avatar;
        ConnectPanel("facebookConnectPanel", canvas);
        ConnectPanel("wechatConnectPanel", canvas);
        var names = Panel<LocalNameChangePanel>("localNameChangePanel", canvas);
        names.gameObject.AddComponent<Ricimi.Popup>();
        names.nameInput = Kit.Child(names, "nameInput", typeof(InputField)).GetComponent<InputField>();
        names.nameInput.textComponent = Label(names.nameInput, "Text");
        var profile = Panel<FacebookProfilePanel>("facebookProfilePanel", canvas);
        profile.gameObject.AddComponent<Ricimi.Popup>();
        var notice = Panel<NoticePanel>("noticePanel", canvas);
        Kit.Child(notice, "Container");
        var noticePopup = notice.gameObject.AddComponent<Ricimi.Popup>();
        Btn(notice.transform, "closeBtn", (noticePopup, "Close"));
        Btn(notice.transform, "okBtn", (notice, "OkBtnClick"), (noticePopup, "Close"));
        Label(profile.rewardBadge = Kit.Go("rewardBadge", profile.transform, false), "rankTx");
        Label(profile.normalBadge = Kit.Go("normalBadge", profile.transform, false), "rankTx");
        var cell = Kit.Add<ChoiseAvartarCell>("avatarCellPrefab", Kit.Prefabs);
        cell.avatarImg = Kit.Child(cell, "Avatar", typeof(Image)).GetComponent<Image>();
        cell.toggleBtn = cell.gameObject.AddComponent<Toggle>();
        // The prefab cell is taken out of SceneScripts, so Finish does not pass it to Kit.Fill.
        // Because it sits under the root's Prefabs, Apply still reaches it.
        Kit.SceneScripts.Remove(cell);
        // OptionButtons returns the panel, but the controller stores its parent, the
        // optionBtnContainer holder. With onMap false, that holder starts inactive.
        start.optionBtnContainer = OptionButtons(start.transform, false).transform.parent.gameObject;
        // Each field is looked up by name and set to a new inactive object carrying a Button. A
        // name with no matching public field makes GetField return null, and SetValue then throws.
        foreach (var hidden in new[] { "facebookBtn", "wechatBtn", "playBtn", "englishGameName", "chineseGameName" })
            typeof(StartUIController).GetField(hidden).SetValue(start, Kit.Go(hidden, start.transform, false).AddComponent<Button>().gameObject);
        start.LoadingContainer = Kit.Go("LoadingContainer", start.transform);
        // Finish comes last so that fills and serialized values see fully wired objects.
        // Activation happens only after all of that.
        Finish(root, gdRoot);
    }

    /// The canvas every scene draws its UI on, and the event system that reads its clicks.
    static Transform Canvas(GameObject root)
    {
        Kit.Add<EventSystem>("EventSystem", root.transform);
        var canvas = Kit.Go("Canvas", root.transform);
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>();
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1080, 1920);
        return canvas.transform;
    }

    /// The option menu: its fold-out button and the three menu buttons (exit, music, sound).
    static OptionBtnPanel OptionButtons(Transform parent, bool onMap)
    {
        // The holder is active exactly when onMap is true, so in the Start scene the whole menu
        // starts hidden.
        var holder = Kit.Go("optionBtnContainer", parent, !onMap ? false : true);
        var panel = Kit.Add<OptionBtnPanel>("OptionBtnPanel", holder.transform);
        panel.isOnMap = onMap;
        panel.optionBtn = Kit.Go("optionBtn", panel.transform);
        panel.optionBtn.AddComponent<Button>();
        // Each menu button starts inactive with its Animator disabled. A DOTween LocalMove tween
        // takes it to (0, -150, 0) over 0.5 seconds, does not play on its own, and calls
        // OptionBtnMenuFoldAnimComplete when rewound.
        panel.optionMenuBtnArr = new[] { "ExitBtn", "MusicIBtn", "SoundBtn" }.Select(n =>
        {
            var b = Kit.Go(n, panel.transform, false);
            b.AddComponent<Button>();
            b.AddComponent<Animator>().enabled = false;
            var anim = b.AddComponent<DOTweenAnimation>();
            anim.animationType = DOTweenAnimationType.LocalMove;
            anim.endValueV3 = new Vector3(0, -150, 0);
            anim.duration = 0.5f;
            anim.autoPlay = false;
            anim.onRewind = panel.OptionBtnMenuFoldAnimComplete;
            Kit.Child(b.GetComponent<Button>(), "Image", typeof(Image));
            return b;
        }).ToArray();
        return panel;
    }

    static GameObject BuildGameData()
    {
        // The object is created inactive, like the scene root, and stays that way until Finish
        // activates it.
        var go = Kit.Go("GameData", null, false);
        var prefabs = Kit.Go("Prefabs", go.transform, false).transform;
        var gd = go.AddComponent<GameData>();
        go.AddComponent<cn.sharesdk.unity3d.ShareSDK>();
        var player = Kit.Go("AudioSourcePlayer", go.transform).AddComponent<AudioSourcePlayer>();
        foreach (var s in Sounds) Kit.Go(s, player.transform).AddComponent<AudioSource>();
        gd.audioSourcePlayer = player;
        gd.BGMOpen = Kit.Go("BGMOpen", go.transform).AddComponent<AudioSource>();
        gd.BGMPlaying = Kit.Go("BGMPlaying", go.transform).AddComponent<AudioSource>();
        // Both background music sources are set to loop.
        gd.BGMOpen.loop = gd.BGMPlaying.loop = true;

        gd._levelDataList = ScriptableObject.CreateInstance<LevelDataList>();
        // With Replace, lists in the JSON replace any the new LevelDataList created itself rather
        // than being added to them.
        JsonConvert.PopulateObject(levelJson, gd._levelDataList, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });

        gd._blockSprites = Sprites("block", BlockTypes);
        gd._blockEyeCloseSprites = Sprites("blockEyeClose", BlockTypes);
        gd._blockShadowSprite = Sprites("blockShadow", BlockTypes);
        gd._iceSprites = Sprites("ice", 8);
        gd._iconSprites = Sprites("icon", 8);
        gd._balloonSprites = Sprites("balloon", 4);
        gd.iceBubleArr = Sprites("iceBubble", 4);
        gd.boosterBombSpArr = Sprites("boosterBomb", 8);
        gd.avatarArr = Sprites("avatar", 14);
        gd.boosterSpArr = Sprites("booster", 8);
        // Any public field typed exactly Sprite gets a blank sprite named after the field. Array
        // fields do not match the type check and keep the arrays set above.
        foreach (var f in typeof(GameData).GetFields().Where(f => f.FieldType == typeof(Sprite)))
            f.SetValue(gd, Sprite.Blank(f.Name));

        // The block, tile, effect icon, wings and loading prefabs all sit under GameData's
        // inactive Prefabs child.
        gd._blockPrefabs = BlockPrefab(prefabs);
        gd._blockTilePrefabs = TilePrefab(prefabs);
        var icon = Kit.Go("BlockEffectIcon", prefabs).AddComponent<BlockEffectIcon>();
        icon.gameObject.AddComponent<SpriteRenderer>();
        icon._blockIconSP = Sprites("blockEffectIcon", 4);
        gd._blockEffectIconPrefabs = icon.gameObject;
        gd.angelWingsPrefabs = Kit.Go("AngelWings", prefabs);
        foreach (var side in new[] { "LeftWing", "RightWing" })
            Kit.Go(side, gd.angelWingsPrefabs.transform).AddComponent<Animator>().enabled = false;
        gd.loadingPrefabs = Kit.Go("Loading", prefabs);
        return go;
    }

    static GameObject BlockPrefab(Transform prefabs)
    {
        var block = Kit.Go("Block", prefabs);
        block.tag = "Block";
        block.AddComponent<BlockScript>();
        // The block gets a static 2D body with a 1.3 by 1.3 box collider, and its tag is "Block".
        block.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        block.AddComponent<BoxCollider2D>().size = new Vector2(1.3f, 1.3f);
        var b = block.GetComponent<BlockScript>();
        b._sprite = Kit.Go("_sprite", block.transform);
        b._sprite.AddComponent<SpriteRenderer>();
        var animator = b._sprite.AddComponent<Animator>();
        // Three named clips are added: DropDown and ItemMove last 0.3 seconds, AnimClean lasts 0.5
        // seconds.
        animator.clips.Add(new AnimationClip("DropDown", 0.3f));
        animator.clips.Add(new AnimationClip("ItemMove", 0.3f));
        animator.clips.Add(new AnimationClip("AnimClean", 0.5f, true));
        b._shadow = Kit.Go("_shadow", block.transform);
        b._shadow.AddComponent<SpriteRenderer>();
        // The ice overlay starts inactive, while the sprite, shadow and text children start
        // active.
        b.iceSprite = Kit.Go("iceSprite", block.transform, false);
        b.iceSprite.AddComponent<SpriteRenderer>();
        b.text = Kit.Go("text", block.transform);
        b.text.AddComponent<MeshRenderer>();
        return block;
    }

    static GameObject TilePrefab(Transform prefabs)
    {
        var tile = Kit.Go("BlockTile", prefabs).AddComponent<BlockTile>();
        // The tile's collider is added but disabled.
        tile.gameObject.AddComponent<BoxCollider2D>().enabled = false;
        tile.tileSp = Kit.Go("tileSp", tile.transform);
        tile.tileSp.AddComponent<SpriteRenderer>();
        // All four corner pieces start inactive.
        tile.bottomRightAddAngle = Kit.Go("bottomRightAddAngle", tile.transform, false);
        tile.bottomLeftAddAngle = Kit.Go("bottomLeftAddAngle", tile.transform, false);
        tile.topLeftAddAngle = Kit.Go("topLeftAddAngle", tile.transform, false);
        tile.topRightAddAngle = Kit.Go("topRightAddAngle", tile.transform, false);
        // This walks only the tile's direct children. tileSp already has a SpriteRenderer, so only
        // the four corner objects gain one here.
        foreach (Transform corner in tile.transform) if (corner.GetComponent<SpriteRenderer>() == null) corner.gameObject.AddComponent<SpriteRenderer>();
        // The three corner sprite choices are blank sprites named after their roles.
        tile.tileAngelSp = Sprite.Blank("tileAngel");
        tile.tileAngelSpecialSp = Sprite.Blank("tileAngelSpecial");
        tile.tileAngelRoundSp = Sprite.Blank("tileAngelRound");
        return tile.gameObject;
    }
}
