using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using Ricimi;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// GamePlay canvas controller: holds the in-game labels, counters and effect prefabs that the game
/// controllers read, shows score, chain and praise labels and the block and booster effects on the
/// effect layer, arms the in-game boosters, spends the bonus moves checked in the level popup,
/// shows the in-game guides, and runs the end of a level (win, lose, quit, repeat, next). Handlers
/// subscribed in InitDelay are removed in OnDisable.
/// </summary>
public class UIController : MonoBehaviour
{
    //---HUD
    public Text moveTxt;
    public Text scoreTxt;
    public Slider starSlider;
    public Text targetScoreTxt;
    public GameObject targetScoreDescriptionTx;
    public GameObject[] collectImgArr;
    public GameObject[] collectTxArr;
    public GameObject[] collectShadowsArr;
    public GameObject[] collectTicksArr;
    public GameObject moveHand;
    public GameObject effectLayer;

    //---block outline effects, pooled by GameData; blockOutlineArr is indexed by BlockType
    public SpriteToParticlesAsset.SpriteToParticles blockSnowEffect;
    public SpriteToParticlesAsset.SpriteToParticles blockFireEffect;
    public SpriteToParticlesAsset.SpriteToParticles blockPurpleEffect;
    public Sprite[] blockOutlineArr;

    //---booster effect prefabs
    public GameObject hammerAniPrefabs;
    public GameObject unicornChargeEffect;
    public GameObject boosterHammerExploreEffectPrefab;
    public GameObject boosterSwitchSelectEffectPrefab;
    public GameObject boosterSwitchEffectPrefab;
    public GameObject boosterUnicornEffectPrefab;
    public GameObject boosterUnicornMissileEffectPrefab;
    public GameObject boosterPortalEffectPrefab;

    //---block effect prefabs; blockCleanEffectArr is indexed by BlockType
    public GameObject blockLightningEffectPrefab;
    public GameObject levelBoosterCrossBombEffectPrefab;
    public GameObject levelBoosterExplodeEffectPrefab;
    public GameObject blockSnowBoomEffectPrefab;
    public GameObject fireBallChargeEffectPrefab;
    public GameObject fireBallPrefab;
    public GameObject blockFireBallImpactEffectPrefab;
    public GameObject[] blockCleanEffectArr;
    public GameObject iceCleanEffectPrefab;

    /// <summary>
    /// Seconds before an effect that its caller never destroys is removed from the effect layer.
    /// </summary>
    public float effectLifeTime = 2f;

    //---label prefabs, each with a Text child whose own text is the format template
    public GameObject[] scoreLabelPrefabArr;
    public GameObject chainLabelPrefab;
    public GameObject praiseLabelPrefab;
    public GameObject happyTimeLabelPrefab;
    public Color[] blockLabelColorArr;
    public float labelFloatDistance = 1f;
    public float labelFloatTime = 0.8f;

    //---panels on the GamePlay canvas
    public OutOfMovePanel outOfMovePanel;
    public WinPopupScript winPopup;
    public LosePopupScript losePopup;
    public GameResultPanel gameResultPanel;
    public QuitGamePanel quitGamePanel;
    public BoosterShop boosterShop;
    public BoosterLockPanel boosterLockPanel;
    public BuyCoinShopPanel buyCoinShopPanel;
    public MessageNoticePanel messageNoticePanel;
    public PlayerGuildeScript playerGuideScript;
    public AddMoveEffect addMoveEffect;

    /// <summary>
    /// Share of the three-star score that earns two stars; the full three-star score earns three,
    /// and any win earns at least one.
    /// </summary>
    public float twoStarRate = 0.5f;

    private BoosterBtn usingBoosterBtn;
    private bool isLevelEnd;

    void Awake()
    {
        // GamePlayState outlives the scene on GameData, so a level that ended in LevelComplete or
        // LevelFailed would leave the next one locked without this reset.
        if (Helper.GD() != null)
        {
            Helper.GD().gamePlayState = GamePlayState.GamePlayNormal;
        }
    }

    void Start()
    {
        StartCoroutine(InitDelay());
    }

    IEnumerator InitDelay()
    {
        yield return new WaitUntil(() => Helper.GD() != null);
        Helper.GD().PlayBGMPlaying();

        Helper.GD().showBuyCoinPanelCommand += ShowBuyCoinHandler;
        Helper.GD().showBuyBoosterPanelCommand += ShowBuyBoosterPanelHandler;
        Helper.GD().showBoosterLockPanelCommand += ShowBoosterLockPanelHandler;
        Helper.GD().showPlayGuideCommand += ShowPlayerGuidePanelHandler;
        Helper.GD().showMessageNoticePanelCommand += ShowMessageNoticePanelHandler;

        quitGamePanel.endLevelBtnClickAct = EndLevelAct;

        // The level's guide waits for the board and for the booster buttons' first refresh, so a
        // booster unlocked here shows its button for the guide to point at.
        yield return new WaitUntil(() => Helper.GC() != null && Helper.SD() != null);
        yield return null;
        PlayGuideWork();

        // Bonus moves checked in the level popup are spent as the level starts; the bombs are
        // spent by the game controller on the first move.
        var bonusType = BoosterType.BoosterType_BonusMoves;
        int bonusNum = Helper.GD().GetBoosterNumByType(bonusType);
        if (bonusNum > 0 && Helper.GD().GetBoosterIsCheckByType(bonusType))
        {
            Helper.GD().SetBoosterNumByType(bonusType, bonusNum - 1);
            addMoveEffect.gameObject.SetActive(true);
        }
    }

    void OnDisable()
    {
        if (Helper.GD() == null)
        {
            return;
        }
        Helper.GD().showBuyCoinPanelCommand -= ShowBuyCoinHandler;
        Helper.GD().showBuyBoosterPanelCommand -= ShowBuyBoosterPanelHandler;
        Helper.GD().showBoosterLockPanelCommand -= ShowBoosterLockPanelHandler;
        Helper.GD().showPlayGuideCommand -= ShowPlayerGuidePanelHandler;
        Helper.GD().showMessageNoticePanelCommand -= ShowMessageNoticePanelHandler;

        // The booster commands point at this scene's controllers, so they go with it.
        Helper.GD().currentUsingBoosterCommand = null;
        Helper.GD().currentUsingBoosterCompletedCommand = null;
    }

    #region Guides and panels

    /// <summary>
    /// Each in-game guide shows once: it fires when this level has a guide whose type is not yet in
    /// showPlayerGuideRecordDic, and the type is recorded right away, as the level popup does for
    /// the map's guides.
    /// </summary>
    void PlayGuideWork()
    {
        int levelNum = Helper.GD().SelectedLevelNum;
        var gData = Helper.GD().playGuideSettingData;
        if (!gData.ContainsKey(levelNum))
        {
            return;
        }
        var gType = gData[levelNum];
        if (Helper.SV().showPlayerGuideRecordDic.ContainsKey((int)gType))
        {
            return;
        }
        // Booster guides point at the booster's button, which shows only once it is unlocked.
        Helper.GD().UnlockBoosterWithLevel(levelNum);
        Helper.SV().showPlayerGuideRecordDic[(int)gType] = true;
        Helper.DW(0.5f, () =>
        {
            if (this != null && Helper.GD().showPlayGuideCommand != null)
            {
                Helper.GD().showPlayGuideCommand(gType);
            }
        });
    }

    void ShowPlayerGuidePanelHandler(PlayerGuideType gType)
    {
        if (playerGuideScript != null)
        {
            // Play is held while the guide is open; closing it gives play back unless the level
            // moved on meanwhile.
            if (Helper.GD().gamePlayState == GamePlayState.GamePlayNormal)
            {
                Helper.GD().gamePlayState = GamePlayState.prepare;
            }
            playerGuideScript.closeAct = () =>
            {
                if (Helper.GD() != null && Helper.GD().gamePlayState == GamePlayState.prepare)
                {
                    Helper.GD().gamePlayState = GamePlayState.GamePlayNormal;
                }
            };
            playerGuideScript.guideType = gType;
            playerGuideScript.gameObject.SetActive(true);
        }
    }

    void ShowBuyCoinHandler()
    {
        // Like the map's, the coin shop opened by command shows no backdrop of its own.
        buyCoinShopPanel.GetComponent<Popup>().isAddBG = false;
        buyCoinShopPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Play is held while the shop or the lock panel is open; both give it back when they close.
    /// </summary>
    void ShowBuyBoosterPanelHandler(BoosterType bType)
    {
        Helper.GD().gamePlayState = GamePlayState.prepare;
        boosterShop.bType = bType;
        boosterShop.gameObject.SetActive(true);
    }

    void ShowBoosterLockPanelHandler(BoosterType bType)
    {
        Helper.GD().gamePlayState = GamePlayState.prepare;
        boosterLockPanel.boosterType = bType;
        boosterLockPanel.gameObject.SetActive(true);
    }

    void ShowMessageNoticePanelHandler(string msg)
    {
        messageNoticePanel.messageTx.text = msg;
        messageNoticePanel.gameObject.SetActive(true);
    }

    #endregion

    #region Boosters

    /// <summary>
    /// A locked booster opens the lock panel and an empty one the booster shop. An owned one is
    /// armed, or disarmed when it is the one already armed; bonus moves are spent at once and play
    /// the add-move effect. Only taken while play is normal or a booster is armed.
    /// </summary>
    public void BoosterBtnClick(BoosterBtn btn)
    {
        var state = Helper.GD().gamePlayState;
        if (state != GamePlayState.GamePlayNormal && state != GamePlayState.UsingBooster)
        {
            return;
        }
        Helper.GD().audioSourcePlayer.PlayWithName("Button");

        var bType = btn.boosterType;
        bool isSameBtn = usingBoosterBtn == btn;
        CancelUsingBooster();
        if (isSameBtn)
        {
            return;
        }

        int num = Helper.GD().GetBoosterNumByType(bType);
        if (btn.isLock || num < 0)
        {
            if (Helper.GD().showBoosterLockPanelCommand != null)
            {
                Helper.GD().showBoosterLockPanelCommand(bType);
            }
        }
        else if (num == 0)
        {
            if (Helper.GD().showBuyBoosterPanelCommand != null)
            {
                Helper.GD().showBuyBoosterPanelCommand(bType);
            }
        }
        else if (bType == BoosterType.BoosterType_BonusMoves)
        {
            // One effect at a time: it hides itself once its five moves are added.
            if (!addMoveEffect.gameObject.activeSelf)
            {
                Helper.GD().SetBoosterNumByType(bType, num - 1);
                addMoveEffect.gameObject.SetActive(true);
            }
        }
        else
        {
            UseBooster(btn);
        }
    }

    /// <summary>
    /// Arms the booster: the next tap on the board goes through currentUsingBoosterCommand to the
    /// game controller's effect, and the effect's end spends one through
    /// currentUsingBoosterCompletedCommand. A tap on empty space disarms the hammer and the switch;
    /// the unicorn and the blue candy need no target and start on any tap.
    /// </summary>
    void UseBooster(BoosterBtn btn)
    {
        var bType = btn.boosterType;
        usingBoosterBtn = btn;
        btn.isUsing = true;
        Helper.GD().gamePlayState = GamePlayState.UsingBooster;

        Helper.GD().currentUsingBoosterCommand = (block, pos) =>
        {
            if (block == null && (bType == BoosterType.BoosterType_Hammer || bType == BoosterType.BoosterType_Switch))
            {
                CancelUsingBooster();
                return;
            }
            Helper.GC().BoosterEffect(bType, block, pos);
        };

        Helper.GD().currentUsingBoosterCompletedCommand = () =>
        {
            int num = Helper.GD().GetBoosterNumByType(bType);
            if (num > 0)
            {
                Helper.GD().SetBoosterNumByType(bType, num - 1);
            }
            ClearUsingBooster();
            if (Helper.GD().gamePlayState == GamePlayState.UsingBooster || Helper.GD().gamePlayState == GamePlayState.PlayingBoosterEffect)
            {
                Helper.GD().gamePlayState = GamePlayState.GamePlayNormal;
            }
        };
    }

    /// <summary>
    /// Disarms the armed booster, if any, before its effect starts; a switch also drops its first
    /// pick.
    /// </summary>
    void CancelUsingBooster()
    {
        if (usingBoosterBtn == null)
        {
            return;
        }
        if (usingBoosterBtn.boosterType == BoosterType.BoosterType_Switch && Helper.GC() != null)
        {
            Helper.GC().BoosterEffect(BoosterType.BoosterType_Switch, null, Vector2.zero);
        }
        ClearUsingBooster();
        if (Helper.GD().gamePlayState == GamePlayState.UsingBooster)
        {
            Helper.GD().gamePlayState = GamePlayState.GamePlayNormal;
        }
    }

    void ClearUsingBooster()
    {
        if (usingBoosterBtn != null)
        {
            usingBoosterBtn.isUsing = false;
        }
        usingBoosterBtn = null;
        Helper.GD().currentUsingBoosterCommand = null;
        Helper.GD().currentUsingBoosterCompletedCommand = null;
    }

    #endregion

    #region Labels

    /// <summary>
    /// Floats a score label up from pos. The label is the score label prefab named labelName, or
    /// the first one; with isTypeColor its text takes the block type's colour.
    /// </summary>
    public void ShowScoreLabelAt(Vector2 pos, int score, BlockType bType, bool isTypeColor = true, string labelName = "")
    {
        GameObject prefab = scoreLabelPrefabArr[0];
        foreach (var item in scoreLabelPrefabArr)
        {
            if (item != null && string.Equals(item.name, labelName))
            {
                prefab = item;
                break;
            }
        }
        var label = CreateLabel(prefab, score, isTypeColor ? bType : BlockType.empty);
        label.transform.position = pos;
        FloatLabel(label);
    }

    /// <summary>
    /// Floats a chain label, filled with the number of blocks in the group, up from pos.
    /// </summary>
    public void ShowChainLabelAt(Vector2 pos, BlockType bType, int count)
    {
        var label = CreateLabel(chainLabelPrefab, count, bType);
        label.transform.position = pos;
        FloatLabel(label);
    }

    /// <summary>
    /// Pops the translated praise ("Bravo", "Amazing!", "Awesome!!") at the praise prefab's own
    /// place on the effect layer.
    /// </summary>
    public void ShowPraiseTxt(string praiseStr)
    {
        var label = Instantiate(praiseLabelPrefab, effectLayer.transform);
        LocalizedString lStr = praiseStr;
        label.GetComponentInChildren<Text>(true).text = lStr;
        PopLabel(label, 1.2f);
    }

    public void HappyTimeLabelWork()
    {
        var label = Instantiate(happyTimeLabelPrefab, effectLayer.transform);
        var tx = label.GetComponentInChildren<Text>(true);
        LocalizedString lStr = tx.text;
        tx.text = lStr;
        PopLabel(label, 2f);
    }

    /// <summary>
    /// Makes a label on the effect layer. The Text child's own text is the template: "{0}" takes
    /// the value, and a template without it shows the value alone. BlockType.empty keeps the
    /// prefab's colour.
    /// </summary>
    GameObject CreateLabel(GameObject prefab, object value, BlockType colorType)
    {
        var label = Instantiate(prefab, effectLayer.transform);
        label.SetActive(true);
        var tx = label.GetComponentInChildren<Text>(true);
        LocalizedString template = tx.text;
        string templateStr = template;
        if (templateStr != null && templateStr.Contains("{0}"))
        {
            tx.text = string.Format(templateStr, value);
        }
        else
        {
            tx.text = value.ToString();
        }
        if (colorType != BlockType.empty && blockLabelColorArr != null && (int)colorType < blockLabelColorArr.Length)
        {
            tx.color = blockLabelColorArr[(int)colorType];
        }
        return label;
    }

    void FloatLabel(GameObject label)
    {
        Vector3 scale = label.transform.localScale;
        label.transform.localScale = Vector3.zero;
        label.transform.DOScale(scale, 0.15f).SetEase(Ease.OutBack);
        Vector3 target = label.transform.position + new Vector3(0, labelFloatDistance, 0);
        label.transform.DOMove(target, labelFloatTime).SetEase(Ease.Linear);
        DestroyLater(label, labelFloatTime + 0.1f);
    }

    void PopLabel(GameObject label, float showTime)
    {
        label.SetActive(true);
        Vector3 scale = label.transform.localScale;
        label.transform.localScale = Vector3.zero;
        label.transform.DOScale(scale, 0.3f).SetEase(Ease.OutBack);
        Helper.DW(showTime, () =>
        {
            if (label != null)
            {
                label.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack);
            }
        });
        DestroyLater(label, showTime + 0.3f);
    }

    void DestroyLater(GameObject obj, float delay)
    {
        Helper.DW(delay, () =>
        {
            if (obj != null)
            {
                Destroy(obj);
            }
        });
    }

    #endregion

    #region Effects

    /// <summary>
    /// The burst of a cleaned block, from blockCleanEffectArr by its type, plus the ice burst when
    /// it had an ice layer. A collectable ice bubble flies to its counter instead, and a block hit
    /// by an effect bursts larger.
    /// </summary>
    public void ShowCleanEffectAt(Vector2 pos, BlockType bType, IceType bIceType, bool isIceBubbleCollectable, bool isHitByEffect)
    {
        if (isIceBubbleCollectable)
        {
            return;
        }
        float scale = isHitByEffect ? 1.3f : 1f;
        if (blockCleanEffectArr != null && (int)bType < blockCleanEffectArr.Length && blockCleanEffectArr[(int)bType] != null)
        {
            var effect = CreateEffect(blockCleanEffectArr[(int)bType], effectLifeTime);
            effect.transform.position = pos;
            effect.transform.localScale *= scale;
        }
        if ((bIceType == IceType.ice || bIceType == IceType.ice7) && iceCleanEffectPrefab != null)
        {
            var iceEffect = CreateEffect(iceCleanEffectPrefab, effectLifeTime);
            iceEffect.transform.position = pos;
            iceEffect.transform.localScale *= scale;
        }
    }

    public void PlayLevelBoosterExplodeEffectAt(Vector3 pos)
    {
        CreateEffect(levelBoosterExplodeEffectPrefab, effectLifeTime).transform.position = pos;
    }

    public void PlayBlockEffectSnowBoomEffectAt(Vector3 pos)
    {
        CreateEffect(blockSnowBoomEffectPrefab, effectLifeTime).transform.position = pos;
    }

    // The caller destroys these when its effect ends.
    public GameObject GetBoosterSwitchSelectEffect() { return CreateEffect(boosterSwitchSelectEffectPrefab, 0); }
    public GameObject GetBoosterUnicornEffect() { return CreateEffect(boosterUnicornEffectPrefab, 0); }
    public GameObject GetBoosterUnicornMissileEffect() { return CreateEffect(boosterUnicornMissileEffectPrefab, 0); }
    public GameObject GetBoosterPortalEffect() { return CreateEffect(boosterPortalEffectPrefab, 0); }
    public GameObject GetFireBallChargeEffect() { return CreateEffect(fireBallChargeEffectPrefab, 0); }
    public GameObject GetAFireBall() { return CreateEffect(fireBallPrefab, 0); }

    // The caller leaves these, so they go after effectLifeTime.
    public GameObject GetBoosterSwitchEffect() { return CreateEffect(boosterSwitchEffectPrefab, effectLifeTime); }
    public GameObject GetBoosterHammerExploreEffect() { return CreateEffect(boosterHammerExploreEffectPrefab, effectLifeTime); }
    public GameObject GetBlockLightningEffect() { return CreateEffect(blockLightningEffectPrefab, effectLifeTime); }
    public GameObject GetLevelBoosterCrossBombEffect() { return CreateEffect(levelBoosterCrossBombEffectPrefab, effectLifeTime); }
    public GameObject GetBlockFireBallImpactEffect() { return CreateEffect(blockFireBallImpactEffectPrefab, effectLifeTime); }

    /// <summary>
    /// A live copy of the prefab on the effect layer; a lifeTime above 0 removes it after that many
    /// seconds.
    /// </summary>
    GameObject CreateEffect(GameObject prefab, float lifeTime)
    {
        var effect = Instantiate(prefab, effectLayer.transform);
        effect.SetActive(true);
        if (lifeTime > 0)
        {
            DestroyLater(effect, lifeTime);
        }
        return effect;
    }

    #endregion

    #region Level flow

    public void ShowOutOfMovePanel()
    {
        outOfMovePanel.gameObject.SetActive(true);
    }

    public void ShowLevelFailedEffect()
    {
        if (isLevelEnd)
        {
            return;
        }
        isLevelEnd = true;
        Helper.GD().gamePlayState = GamePlayState.LevelFailed;
        losePopup.gameObject.SetActive(true);
        gameResultPanel.gameObject.SetActive(true);
        Helper.GD().SaveGameData();
    }

    /// <summary>
    /// Turns the score into 1 to 3 stars against the three-star score (moves times star factor, the
    /// star slider's full value), shows the result and win popups, then keeps the best stars and
    /// high score, saves, and sends the level progress and score to the server. The popups open
    /// before the records change, because the win popup tells a first clear by the missing star
    /// record.
    /// </summary>
    public void ShowLevelCompleteEffect()
    {
        if (isLevelEnd)
        {
            return;
        }
        isLevelEnd = true;
        Helper.GD().gamePlayState = GamePlayState.LevelComplete;

        int levelNum = Helper.GD().SelectedLevelNum;
        int score = Helper.GC().CurrentPlayerScore;
        int starNum = GetStarNumByScore(score);
        Helper.GD()._currentStarNum = starNum;

        gameResultPanel.gameObject.SetActive(true);
        winPopup.gameObject.SetActive(true);

        if (starNum > Helper.SV().GetStarData(levelNum))
        {
            Helper.SV().SetStarData(levelNum, starNum);
        }
        if (score > Helper.SV().GetHighScore(levelNum))
        {
            Helper.SV().SetHighScore(levelNum, score);
        }
        Helper.GD().SaveGameData();

        Helper.GS().UploadTotalLevelLeaderboard(Helper.GetPlayerLevelProgress());
        Helper.GS().SendLevelScore(levelNum, Helper.SV().GetHighScore(levelNum));
    }

    /// <summary>
    /// For example, with 30 moves and a star factor of 40 the three-star score is 1200: 1200 or more
    /// gives 3 stars, 600 or more 2, anything less 1.
    /// </summary>
    int GetStarNumByScore(int score)
    {
        float threeStarNum = GameData.SD().levelMoveNum * GameData.SD().starFactor;
        float rate = threeStarNum > 0 ? score / threeStarNum : 1f;
        if (rate >= 1f)
        {
            return 3;
        }
        if (rate >= twoStarRate)
        {
            return 2;
        }
        return 1;
    }

    /// <summary>
    /// The in-game quit button: opens the quit panel, whose end button runs EndLevelAct.
    /// </summary>
    public void QuitBtnClick()
    {
        Helper.GD().audioSourcePlayer.PlayWithName("Button");
        quitGamePanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Ends the level where it stands (a life was already spent by the first move) and goes to the
    /// map.
    /// </summary>
    void EndLevelAct()
    {
        isLevelEnd = true;
        Helper.GD().gamePlayState = GamePlayState.LevelFailed;
        quitGamePanel.gameObject.SetActive(false);
        GotoLevelsMap();
    }

    public void GotoLevelsMap()
    {
        Helper.GD().SaveGameData();
        Transition.LoadLevel("Map", 0.5f);
    }

    /// <summary>
    /// Plays the level again, or goes to the map's lives panel when no life is left.
    /// </summary>
    public void RepeatGame()
    {
        if (Helper.GD().LifeNum <= 0)
        {
            GotoLevelsMapWithLivesPanel();
            return;
        }
        Helper.GD().SaveGameData();
        // Setting the number again refreshes the selected level data.
        Helper.GD().SelectedLevelNum = Helper.GD().SelectedLevelNum;
        Transition.LoadLevel("GamePlay", 0.5f);
    }

    /// <summary>
    /// Goes to the map, where the character walks to the next level and its level popup opens
    /// (isNextBtnClick); after the last level only to the map, and with no life left to the map's
    /// lives panel.
    /// </summary>
    public void GotoNextGame()
    {
        if (Helper.GD().LifeNum <= 0)
        {
            GotoLevelsMapWithLivesPanel();
            return;
        }
        if (Helper.GD().SelectedLevelNum < Helper.GD()._levelDataList.item.Count)
        {
            Helper.GD().isMapCharacterWalk = true;
            Helper.GD().isNextBtnClick = true;
        }
        GotoLevelsMap();
    }

    /// <summary>
    /// Goes to the map and opens its lives panel once the map is ready. The wait runs on GameData,
    /// which outlives this scene.
    /// </summary>
    void GotoLevelsMapWithLivesPanel()
    {
        GotoLevelsMap();
        Helper.DE(() =>
        {
            var mapUIController = FindObjectOfType<MapUIController>();
            return mapUIController != null && mapUIController.isInit;
        }, () =>
        {
            FindObjectOfType<MapUIController>().HeartCellBtnClick();
        });
    }

    #endregion
}
