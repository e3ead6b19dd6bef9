/*
 * Drives the level-map screen. Once the shared game data object exists, it subscribes to that
 * object's change events and show-commands and keeps the life, coin, spin-wheel and message
 * widgets in step with them. OnDisable drops those subscriptions again. After the map reports that
 * it is initialized, the controller scrolls to the current level, optionally walks the character
 * on to the next level, and places friend avatars on their levels. Most button handlers follow one
 * pattern: turn off map clicks, give the popup a close callback that turns them back on, then
 * activate the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using Newtonsoft.Json;
using Ricimi;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using Facebook.Unity;
using Random = System.Random;

public class MapUIController : MonoBehaviour
{
    public LevelSelectedPopup levelSelectedPopup;
    public Text lifeTx;
    public Text lifeTimeTx;
    public BuyLivesPanel buyLivesPanel;
    public MessagePanel msgPanel;
    public GameObject msgBtn;
    public TopLeftAvatarCell avatarCell;
    public RankPanel totalLevelRankPanel;
    public LevelsMap levelsMap;
    public TopLeftAvatarCell mapAvatarImg;
    public BuyCoinShopPanel coinShopPanel;
    public Text coinTx;
    public BoosterShop boosterShop;
    public BoosterLockPanel boosterLockPanel;
    public GameObject spinWheelPanelPrefab;
    public GameObject spinWheelBtn;
    public GameObject starRewardPanel;
    public GameObject mapContent;
    public ScrollRect mapScrollRect;
    public PlayerGuildeScript playerGuildPanel;
    public HowToPlayPanel howToPlayPanel;
    public GameObject topPanel;
    public bool isInit;
    public AdPanel adPanel;
    public MessageNoticePanel messageNoticePanel;
    public MyFriendsPanel myfriednsPanel;
    public DialogMessagePanel dialogMessagePanel;
    public GameObject friendsAvatarContainer;
    public FriendAvatar friendAvatarPrefab;
    public GameObject newGamePromoteIcon;
    public GameObject newGamePromotePanel;
    public Font youyuanFont;
    public Font defaultFont;
    // Use this for initialization
    void Start ()
	{
	    Helper.GD().PlayBGMOpen();
        RectTransform rectTrans = GetComponent<RectTransform>();
        if (Helper.GD().deviceType == DeviceType.IphoneX) {
            // On IphoneX devices the top bar is moved 125 units down in its parent's space.
            topPanel.transform.localPosition -= new Vector3(0,125);
        }

        // Setup is deferred to InitDelay, which first waits until Helper.GD() is non-null before
        // touching any of its events.
        StartCoroutine(InitDelay());
	}

    IEnumerator InitDelay() {
        yield return new WaitUntil(() => Helper.GD() != null);
        Helper.GD().lifeNumChangeAct += LifeNumChangeHandler;
        // Save-data changes also go to LifeNumChangeHandler, so any save change refreshes the life
        // display; the direct call after it syncs the display once now.
        Helper.GD().saveDataChangeAct += LifeNumChangeHandler;
        LifeNumChangeHandler();

        LevelsMap.LevelReached += LevelReached;
        LevelsMap.LevelSelected += SelectedLevel;
        Helper.GS().facebookLoginCompleteAct += FacebookLoginAction;
        Helper.SM().wechatLoginCompleteAct += WechatLoginAction;
        avatarCell.RefreshAvatarSp();
        mapAvatarImg.RefreshAvatarSp();
        StartCoroutine(CharacterMoveWork());

        coinTx.text = Helper.SV().coinNum.ToString();
        Helper.GD().coinNumChangeAct += CoinNumChange;

        Helper.GD().setLevelMapClickEnableAct += SetLevelsMapIsClickEnabled;
        Helper.GD().showBuyBoosterPanelCommand += ShowBuyBoosterPanelHander;
        Helper.GD().showBoosterLockPanelCommand += ShowBoosterLockPanelHander;
        
        Helper.GD().showPlayGuideCommand += ShowPlayerGuildPanelHandler;
        Helper.GD().spinWheelChangeAct += SpinWheelChangeHandler;
        Helper.GD().showBuyCoinPanelCommand += ShowBuyCoinHander;

        Helper.GD().showMessageNoticePanelCommand += ShowMessageNotcicePanelHandler;

        Helper.GD().messageDataChangeAct += MessageDataChangeHandler;
        // When the remote "spinClose" flag is set, the button keeps whatever active state it has
        // in the scene.
        bool isCloseSpinWheel = RemoteSettings.GetBool("spinClose");
        if (!isCloseSpinWheel) {
            spinWheelBtn.SetActive(Helper.GD().isSpinWheelEnable);
        }
        // The promote icon needs IsOpenAD, which counts as true when the remote value is absent,
        // and no earlier ad click recorded in save data.
        bool isOpenAd = RemoteSettings.GetBool("IsOpenAD", true);
        if (isOpenAd && !Helper.SV().isClickAd) {
            newGamePromoteIcon.SetActive(true);
        }else {
            newGamePromoteIcon.SetActive(false);
        }

        RefreshMessageBtnNumberLab();

        Helper.GD().currentDialogMessagePanel = dialogMessagePanel;

        Helper.GS().RefreshTimeOnline();

        // isInit becomes true only after every subscription and widget sync above; friend avatars
        // and the clipboard friend flow are started afterwards.
        isInit = true;
        UnityEngine.Debug.Log("map ui controler init completed");
        StartCoroutine(InitFriendsAvatar());

        ClipBoardAddFriendWork();
    }

    public void ClipBoardAddFriendWork() {
        if (Helper.GD().isAddFriendFromClipBoard) {
            myfriednsPanel.gameObject.SetActive(true);
        }
    }

    public void NewGamePromoteIconClick() {
        newGamePromotePanel.SetActive(true);
        newGamePromoteIcon.SetActive(false);
    }

    /// <summary>
    /// Waits for the map, then requests the friends list. The callback places at most one avatar
    /// per level above 1, at that level's button position, and skips levels that are not on the map
    /// as well as the player's own entry.
    /// </summary>
    IEnumerator InitFriendsAvatar() {
        yield return new WaitUntil(LevelsMap.IsInitComplete);
        Dictionary<int, bool> friendDataRec = new Dictionary<int, bool>();
        Helper.GS().GetFriendsList(delegate(List<Dictionary<string,object>> friendsList) {
            foreach (Dictionary<string,object> friendData in friendsList ) {
                int level = Int32.Parse(Helper.CheckAndGetStr("level", friendData));
                // A level is recorded in friendDataRec only after an avatar is placed there, so
                // the player's own entry at a level does not block a friend at the same level.
                if (level > 1 && !friendDataRec.ContainsKey(level)) {
                    var mapLevel = levelsMap.GetLevel(level);
                    if (mapLevel != null) {
                        string friendUserid = Helper.CheckAndGetStr("userId", friendData);
                        if (string.Equals(friendUserid, Helper.SV().userID)) {
                            continue;
                        }
                        FriendAvatar friendAvatar = Instantiate(friendAvatarPrefab, friendsAvatarContainer.transform);
                        string aid = Helper.CheckAndGetStr("AvatarId", friendData);
                        // An empty AvatarId is treated as avatar 0, so Int32.Parse receives a
                        // number.
                        if (aid.Length == 0) {
                            aid = "0";
                        }
                        friendAvatar.transform.position = mapLevel.transform.position;
                        Helper.AvatarProcess(friendAvatar.avatarImg, friendData, Int32.Parse(aid));
                        friendAvatar.gameObject.SetActive(true);
                        friendDataRec[level] = true;
                    }
                }
            }
        });
    }

    void MessageDataChangeHandler() {
        RefreshMessageBtnNumberLab();
    }

    /// <summary>
    /// Shows the message button with the list count on its child "Text" label; a null or empty list
    /// hides the button.
    /// </summary>
    void RefreshMessageBtnNumberLab() {
        if (Helper.GD().messageList != null && Helper.GD().messageList.Count > 0) {
            msgBtn.SetActive(true);
            msgBtn.transform.Find("Text").GetComponent<Text>().text = Helper.GD().messageList.Count.ToString();
        }else {
            msgBtn.SetActive(false);
        }
    }

    void ShowMessageNotcicePanelHandler(string msg) {
        messageNoticePanel.messageTx.text = msg;
        messageNoticePanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// This is the command path: it shows no popup background and leaves map clicks and the close
    /// callback untouched, unlike CoinShopBtnClick.
    /// </summary>
    void ShowBuyCoinHander () {
        coinShopPanel.GetComponent<Popup>().isAddBG = false;
        coinShopPanel.gameObject.SetActive(true);
    }

    void ShowBuyBoosterPanelHander(BoosterType bType) {
        boosterShop.bType = bType;
        boosterShop.gameObject.SetActive(true);
    }

    void ShowBoosterLockPanelHander(BoosterType bType) {
        boosterLockPanel.boosterType = bType;
        boosterLockPanel.gameObject.SetActive(true);
    }

    void OnDisable()
    {
        // Undoes each subscription made in InitDelay; otherwise the static LevelsMap events and
        // the shared game data would keep calling into this object.
        LevelsMap.LevelReached -= LevelReached;
        LevelsMap.LevelSelected -= SelectedLevel;
        Helper.GD().lifeNumChangeAct -= LifeNumChangeHandler;
        Helper.GD().saveDataChangeAct -= LifeNumChangeHandler;
        
        Helper.GS().facebookLoginCompleteAct -= FacebookLoginAction;
        Helper.SM().wechatLoginCompleteAct -= WechatLoginAction;
        Helper.GD().coinNumChangeAct -= CoinNumChange;
        Helper.GD().setLevelMapClickEnableAct -= SetLevelsMapIsClickEnabled;
        Helper.GD().spinWheelChangeAct -= SpinWheelChangeHandler;
        Helper.GD().showBuyCoinPanelCommand -= ShowBuyCoinHander;

        Helper.GD().showBuyBoosterPanelCommand -= ShowBuyBoosterPanelHander;
        Helper.GD().showBoosterLockPanelCommand -= ShowBoosterLockPanelHander;
        Helper.GD().showPlayGuideCommand -= ShowPlayerGuildPanelHandler;

        Helper.GD().showMessageNoticePanelCommand -= ShowMessageNotcicePanelHandler;

        Helper.GD().messageDataChangeAct -= MessageDataChangeHandler;
    }

    public void HelpBtnClick () {
        howToPlayPanel.closeAct = () => {
            levelsMap.IsClickEnabled = true;
        };
        levelsMap.IsClickEnabled = false;
        howToPlayPanel.gameObject.SetActive(true);
    }

    void ShowPlayerGuildPanelHandler (PlayerGuideType gType) {
        if (playerGuildPanel != null) {
            playerGuildPanel.guideType = gType;
            playerGuildPanel.gameObject.SetActive(true);
        }
    }

    void SpinWheelChangeHandler() {
        // As in InitDelay, the remote "spinClose" flag leaves the button as it is.
        if (!RemoteSettings.GetBool("spinClose")) {
            spinWheelBtn.SetActive(Helper.GD().isSpinWheelEnable);
        }
    }

    void CoinNumChange() {
        coinTx.text = Helper.GD().GetCoinNum().ToString();
    }

    /// <summary>
    /// Runs once the map is built. It scrolls to the current level; if a walk is pending, it locks
    /// map clicks and vertical scrolling and clears the flag so the walk happens once. LevelReached
    /// unlocks both when the character arrives.
    /// </summary>
    IEnumerator CharacterMoveWork () {
        yield return new WaitUntil(LevelsMap.IsInitComplete);
        MoveMapContentToRightPosition();

        if (Helper.GD().isMapCharacterWalk) {
            levelsMap.IsClickEnabled = false;
            mapScrollRect.vertical = false;
            Helper.GD().isMapCharacterWalk = false;
            Action gotoNextLevel = delegate() {
                LevelsMap.GoToLevel(Helper.GD().SelectedLevelNum + 1);            
            };
            // The move to the level after SelectedLevelNum starts after the delay of 1 passed to
            // DoActionWithDelay.
            Helper.GD().DoActionWithDelay(1, gotoNextLevel);
        }
    }

    void RefreshMsgBtn() {
    }

    void FacebookLoginAction () {
        // Avatars are refreshed only when the login actually left the player logged in.
        if (FB.IsLoggedIn) {
            avatarCell.RefreshAvatarSp();
            mapAvatarImg.RefreshAvatarSp();
        }
    }

    void WechatLoginAction () {
        if (Helper.SV().isWechatLogin) {
            avatarCell.RefreshAvatarSp();
            mapAvatarImg.RefreshAvatarSp();
        }
    }

    /// <summary>
    /// At or above MAX_LIFE_NUM the label shows the localized "Full", switching to youyuanFont only
    /// for Chinese (Simplified). Below the maximum only the default font is restored, because
    /// Update writes the countdown text.
    /// </summary>
    void LifeNumChangeHandler () {
        lifeTx.text = Helper.SV().lifeNum.ToString();
        if (Helper.SV().lifeNum >= GameData.MAX_LIFE_NUM) {
            LocalizedString msgTx = "Full";
            string currentLang = LocalizationManager.CurrentLanguage;
            if (string.Equals(currentLang, "Chinese (Simplified)")) {
                lifeTimeTx.font = youyuanFont;
            }
            lifeTimeTx.text = (string)msgTx;
        }else {
            lifeTimeTx.font = defaultFont;
        }
    }

    public void HeartCellBtnClick() {
        buyLivesPanel.disableCallBak = () => {
            levelsMap.IsClickEnabled = true;
        };
        levelsMap.IsClickEnabled = false;
        buyLivesPanel.gameObject.SetActive(true);
    }

    public void CoinShopBtnClick() {
        coinShopPanel.disableCallBak = () => {
            levelsMap.IsClickEnabled = true;
        };
        levelsMap.IsClickEnabled = false;
        // The button path shows the popup background and ties the map-click lock to the popup's
        // close callback.
        coinShopPanel.GetComponent<Popup>().isAddBG = true;
        coinShopPanel.gameObject.SetActive(true);
    }

    public void StarRewardBtnClick() {
        starRewardPanel.SetActive(true);
    }

    public void MyFriendBtnClick() {
        myfriednsPanel.gameObject.SetActive(true);
    }

    // Update is called once per frame
    void Update () {
	    // sec is the refill time minus the whole seconds counted so far, shown as mm:ss; for
	    // example, sec = 125 gives "02:05". Minutes of 100 or more print three digits, since
	    // PadLeft only pads.
	    if (Helper.GD().isLiveTimeCountDown) {
	        var sec = (GameData.LIFE_REFILL_TIME - (int)Helper.SV().liveCountDownTime);
			string timeStr = String.Format("{0}", (sec / 60)).PadLeft(2, '0') + ":"+ String.Format("{0}", (sec % 60)).PadLeft(2, '0');
	        // The Text is reassigned only when the displayed string changes, not every frame.
	        if (!string.Equals(timeStr, lifeTimeTx.text)) {
                lifeTimeTx.text = timeStr;
            }
        }
	}

    void LevelReached(object sender, LevelReachedEventArgs e)
    {
        // Always restores the map clicks and vertical scrolling that CharacterMoveWork locked,
        // even when no popup follows.
        levelsMap.IsClickEnabled = true;
        mapScrollRect.vertical = true;
        if (Helper.GD().isNextBtnClick) {

            Action showLevelSelectedPopup = delegate() {
                // The null checks cover the popup or map being destroyed during the 0.3 delay;
                // isNextBtnClick is cleared only when the popup actually opens.
                if (levelSelectedPopup != null && levelsMap != null) {
                    
                    Helper.GD().isNextBtnClick = false;
                    levelSelectedPopup.selectedLevelNum = e.Number;
                    levelSelectedPopup.disableCallBak = () => {
                        levelsMap.IsClickEnabled = true;
                    };
                    levelsMap.IsClickEnabled = false;
                    levelSelectedPopup.gameObject.SetActive(true);
                }
            };
            Helper.GD().DoActionWithDelay(0.3f, showLevelSelectedPopup);
        }
    }

    void SelectedLevel (object sender, LevelReachedEventArgs e) {
        // With at least one life, the level popup opens with map clicks locked until it closes;
        // with none, only the buy-lives panel is shown.
        Helper.GD().audioSourcePlayer.PlayWithName("Button");
        if (Helper.GD().LifeNum > 0) {
            levelSelectedPopup.selectedLevelNum = e.Number;
            levelSelectedPopup.disableCallBak = () => {
                levelsMap.IsClickEnabled = true;
            };
            levelsMap.IsClickEnabled = false;
            levelSelectedPopup.gameObject.SetActive(true);
        }else {
            buyLivesPanel.gameObject.SetActive(true);
        }
    }

    void MoveMapContentToRightPosition() {
        int lastLevelNum = 0;
        // Uses the last unlocked level while SelectedLevelNum still equals the default, otherwise
        // the selected level.
        if (Helper.GD().SelectedLevelNum == Helper.DEFAULT_LEVEL_SELECTED_NUM) {
            lastLevelNum = levelsMap.lastUnlockedNumber;
        }else {
            lastLevelNum = Helper.GD().SelectedLevelNum;    
        }
        var lastMapLevel = levelsMap.GetLevel(lastLevelNum);
        var levelBtnPosInMap = mapContent.transform.parent.InverseTransformPoint(lastMapLevel.transform.position);
        // The level button's position is taken in the content parent's space, and the content is
        // shifted by the difference so that the button lands at y = -1256 there.
        float distanceToZero = -1256f - levelBtnPosInMap.y;
        var contentRectTrans = mapContent.GetComponent<RectTransform>();
        float cpy = contentRectTrans.localPosition.y + distanceToZero;
        float cMaxy = GetComponent<RectTransform>().rect.height;
        // The content y is capped at minus this object's rect height; for example, with a height
        // of 1920 a computed -1000 becomes -1920, while -3256 is kept.
        if (cpy > -cMaxy) {
            cpy = -cMaxy;
        }
        mapContent.transform.localPosition = new Vector3(0, cpy, 0);
    }
    

    public void MailBtnClick() {
        msgPanel.gameObject.SetActive(true);
    }

    public void TestBtnClick() {
        // Adds one life through the LifeNum property.
        Helper.GD().LifeNum += 1;
    }

    public void TestBtn2Click() {
        BoosterType bType = BoosterType.BoosterType_BonusMoves;
        // Adds one BonusMoves booster by reading the current count and writing it back plus one.
        Helper.GD().SetBoosterNumByType(bType, Helper.GD().GetBoosterNumByType(bType) + 1);
    }

    public void QuitBtnClick() {
        Transition.LoadLevel("Start", 0.5f);
    }

    public void AvatarBtnClick() {
        totalLevelRankPanel.disableCallBak = () => {
            levelsMap.IsClickEnabled = true;
        };
        levelsMap.IsClickEnabled = false;
        totalLevelRankPanel.gameObject.SetActive(true);
    }

    public void SetLevelsMapIsClickEnabled(bool isEnable) {
        // Target of setLevelMapClickEnableAct, letting other code lock or unlock map clicks.
        levelsMap.IsClickEnabled = isEnable;
    }

	public void SpinWheelBtnClick() {
        // The remote flag is checked again at click time; each click instantiates a new wheel
        // panel under the child "UIs".
        bool isCloseSpinWheel = RemoteSettings.GetBool("spinClose");
        if (!isCloseSpinWheel) {
		    Instantiate(spinWheelPanelPrefab, transform.Find("UIs").transform);
        }
    }
}
