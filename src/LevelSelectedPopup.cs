/*
 * Drives the popup shown after a level is picked on the map. When enabled, it clears old content,
 * shows the earned stars, picks either the ranking panel or a Facebook or WeChat connect prompt,
 * and lays out the level's goals as collect targets or a target score. It may also start a booster
 * guide the first time that level is opened. The connect buttons start a login whose result comes
 * back through the login-complete actions subscribed in OnEnable and removed in OnDisable. Rank
 * rows are built by CreateRankCell into rankCellContainer, and CreateSelfCell adds the local
 * player's row.
 */
using System;
using System.Linq;
using Facebook.Unity;
using I2.Loc;
using Ricimi;
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectedPopup : MonoBehaviour
{
    public Color transitionColor;
    /// <summary>
    /// Must be set before the popup is enabled, since OnEnable reads it for the stars, the shared
    /// SelectedLevelNum, the label text and the guide lookup.
    /// </summary>
    public int selectedLevelNum;
    public GameObject rankCellContainer;
    public GameObject rankCellPrefabs;
    public GameObject rankCellSelfPrefabs;
    public GameObject facebookPromptConnectPanel;
    public GameObject wechatPromptConnectPanel;
    public GameObject levelRankPanel;
    public ConnectFacebookPanel connectFacebookPanel;
    public ConnectFacebookPanel connectWechatPanel;
    public Action disableCallBak;

    /// <summary>
    /// Indexed by goal layout: [0] for three collect targets, [1] for two, [2] for one and [3] for
    /// target-score levels, so it needs at least four entries.
    /// </summary>
    public float[] targetBoxBGWidthArr;
    /// <summary>
    /// Cell i shows the i-th key of collectTargetDic, so there must be at least as many cells as
    /// the level has collect targets.
    /// </summary>
    public GameObject[] collectTargetCellArr;
    public Image targetBoxBg;
    public Text targetScoreTx;
    public Text playLevelTxt;
    /// <summary>
    /// Set in Awake and used in OnEnable as a format string whose {0} receives selectedLevelNum.
    /// </summary>
    private LocalizedString playLevelStr;

    /// <summary>
    /// Holds the row made by CreateSelfCell; that row sits in rankCellContainer, so Reset destroys
    /// it along with the other rows.
    /// </summary>
    private GameObject selfRankCell;
    private bool isClose;
    private bool isLoadLeaderboardTryAgain;
    private bool isLoadLeaderboardData;

    public Action closeCallBak;

    private void Awake()
    {
        playLevelStr = "Play level";
    }

    // Start is called before the first frame update
    private void Start()
    {
    }

    public void OnEnable()
    {
        // These handlers are removed again in OnDisable, so each enable adds exactly one handler
        // of each kind; without the removal, a reopened popup would react to a single login
        // several times.
        Helper.GS().facebookLoginCompleteAct += FacebookLoginHandler;
        Helper.SM().wechatLoginCompleteAct += WechatLoginHandler;

        Helper.GD().SelectedLevelNum = selectedLevelNum;
        isClose = false;
        // Reset runs before any panel is chosen, so rows and goal cells left from an earlier
        // opening are cleared; the SetActive calls below rely on every panel starting hidden.
        Reset();

        // The localized text is the format string, e.g. a text of 'Play level {0}' with level 12
        // gives 'Play level 12'.
        Helper.DW(0f,
            () => { playLevelTxt.text = string.Format(playLevelStr, selectedLevelNum); });

        int starData = Helper.SV().GetStarData(selectedLevelNum);
        GetComponent<PlayPopup>().SetAchievedStars(starData);
        // The ranking panel shows when the level has a star record (GetStarData is not -1) or the
        // player is logged in to Facebook or WeChat. Otherwise a connect prompt appears: WeChat
        // when isChinese is set, Facebook if not. Example: an unplayed level (-1) with no login
        // and isChinese false shows the Facebook prompt.
        if (starData != -1 || FB.IsLoggedIn || Helper.SV().isWechatLogin) levelRankPanel.SetActive(true);
        else if (Helper.GD().isChinese) wechatPromptConnectPanel.SetActive(true);
        else facebookPromptConnectPanel.SetActive(true);


        Helper.GD().SelectedLevelNum = selectedLevelNum;

        if (Helper.SD().type == LevelType.CollectBalloon)
        {
            var sortedKeys = GameData.SD().collectTargetDic.dictionary.Keys.ToList();
            for (int i = 0; i < sortedKeys.Count(); i++)
            {
                var tk = sortedKeys[i];
                // Each key is a list of colon-separated integers whose first part is the block ID,
                // so a key such as '3:2' gives blockID 3; a non-numeric part makes Convert.ToInt32
                // throw FormatException.
                int[] keyParts = Array.ConvertAll(tk.Split(':'), new Converter<string, int>(Convert.ToInt32));
                int blockID = keyParts[0];

                var _targetSprite = Helper.GD()._blockSprites[blockID];
                var targetCell = collectTargetCellArr[i];
                targetCell.SetActive(true);

                // The child names TargeCell, TargetShadow, TargetImg and TargetTx must match the
                // prefab exactly, because Find returns null for a missing child and the next
                // access then throws.
                var targetShadow = targetCell.transform.Find("TargeCell").transform.Find("TargetShadow")
                    .GetComponent<Image>();
                var targetImg = targetCell.transform.Find("TargeCell").transform.Find("TargetImg")
                    .GetComponent<Image>();
                targetImg.sprite = _targetSprite;
                targetImg.SetNativeSize();
                // Block IDs 0 to 6 take the shadow sprite at the same index of _blockShadowSprite,
                // and IDs 7 and above hide the shadow; e.g. ID 3 gets shadow sprite 3, while ID 8
                // shows none.
                if (blockID < 7)
                {
                    targetShadow.sprite = Helper.GD()._blockShadowSprite[blockID];
                }
                else
                {
                    targetShadow.gameObject.SetActive(false);
                }

                int? targetCount = GameData.SD().collectTargetDic.dictionary[tk];
                var txt = targetCell.transform.Find("TargetTx").GetComponent<Text>();
                // The required count is shown with an x prefix, e.g. 15 becomes 'x15'.
                txt.text = "x" + targetCount;
            }


            if (sortedKeys.Count() == 3)
                targetBoxBg.rectTransform.sizeDelta = new Vector2(targetBoxBGWidthArr[0], targetBoxBg.rectTransform.sizeDelta.y);

            // Box width follows the target count: three targets use targetBoxBGWidthArr[0], two
            // use [1] and one uses [2], while any other count leaves the width as it was.
            switch (sortedKeys.Count())
            {
                case 3:
                    targetBoxBg.rectTransform.sizeDelta =
                        new Vector2(targetBoxBGWidthArr[0], targetBoxBg.rectTransform.sizeDelta.y);
                    break;
                case 2:
                    targetBoxBg.rectTransform.sizeDelta =
                        new Vector2(targetBoxBGWidthArr[1], targetBoxBg.rectTransform.sizeDelta.y);

                    break;
                case 1:
                    targetBoxBg.rectTransform.sizeDelta =
                        new Vector2(targetBoxBGWidthArr[2], targetBoxBg.rectTransform.sizeDelta.y);
                    break;
            }
        }
        else if (Helper.SD().type == LevelType.TargetScore)
        {
            targetScoreTx.gameObject.SetActive(true);
            // The score sits inside a rich-text colour tag, so the Text component needs rich text
            // enabled or the tag shows literally.
            targetScoreTx.text = $"Score: <color=#57C87AFF>{Helper.SD().targetScore}</color>";
            targetBoxBg.rectTransform.sizeDelta =
                new Vector2(targetBoxBGWidthArr[3], targetBoxBg.rectTransform.sizeDelta.y);
        }


        //Check is there any boosters introduction need unlocked here
        var gData = Helper.GD().playGuideLevelSelectSettingData;
        // A level number can map to a guide type. The guide starts only the first time, because
        // the type's id is recorded in showPlayerGuideRecordDic and later openings skip it once
        // the key exists.
        var levelUnlockList = gData.Keys.ToList();
        foreach (var gLevel in levelUnlockList)
        {
            if (selectedLevelNum == gLevel)
            {
                var gType = gData[gLevel];
                if (!Helper.SV().showPlayerGuideRecordDic.ContainsKey((int)gType))
                {
                    Helper.GD().UnlockBoosterWithLevel(selectedLevelNum);
                    Helper.SV().showPlayerGuideRecordDic[(int)gType] = true;

                    Helper.DW(0.5f, () =>
                    {
                        // The popup may be destroyed before this callback runs, and Unity's
                        // overloaded null check on this keeps GetComponent from touching a
                        // destroyed object.
                        if (this != null)
                        {
                            GetComponent<PlayPopup>().m_background.SetActive(false);
                            Helper.GD().showPlayGuideCommand(gType);
                        }
                    });
                }
            }
        }
    }

    public void Reset()
    {
        // Destroy takes effect at the end of the frame, so the container still lists the old rows
        // until then; the flags below are cleared so each opening starts from the same state.
        foreach (Transform child in rankCellContainer.transform) Destroy(child.gameObject);

        levelRankPanel.SetActive(false);
        facebookPromptConnectPanel.SetActive(false);
        wechatPromptConnectPanel.SetActive(false);

        foreach (var targetCell in collectTargetCellArr)
            targetCell.SetActive(false);
        targetScoreTx.gameObject.SetActive(false);

        isLoadLeaderboardTryAgain = false;
        isLoadLeaderboardData = false;
    }

    public void OnDisable()
    {
        // Removing a handler that is not subscribed has no effect, so these lines can run even if
        // OnEnable did not add the handlers.
        if (disableCallBak != null) disableCallBak();
        Helper.GS().facebookLoginCompleteAct -= FacebookLoginHandler;
        Helper.SM().wechatLoginCompleteAct -= WechatLoginHandler;
    }

    /// <summary>
    /// A missing high score (-1) shows as '??????'. With a Facebook login, the Facebook user id and
    /// name replace the local name so the avatar can be fetched. Passing Helper.SV().userID makes
    /// CreateRankCell choose the self prefab, and the default rank -1 hides the rank label.
    /// </summary>
    public void CreateSelfCell(int rank = -1)
    {
        var highScore = string.Empty;
        var scoreData = Helper.SV().GetHighScore(selectedLevelNum);
        if (scoreData == -1) highScore = "??????";
        else highScore = scoreData.ToString();

        var localPlayerName = Helper.SV().playLocalName;
        var fbid = string.Empty;
        if (FB.IsLoggedIn)
        {
            fbid = AccessToken.CurrentAccessToken.UserId;
            localPlayerName = Helper.SV().playerFacebookName;
        }

        selfRankCell = CreateRankCell(rank, localPlayerName, highScore, Helper.SV().userID, fbid);
    }

    public void CloseBtnClick()
    {
        GetComponent<Popup>().Close();
        // closeCallBak is handed to Helper.DW with 0.5f after Close is requested, and only when
        // one is set.
        if (closeCallBak != null) Helper.DW(0.5f, closeCallBak);
    }

    private GameObject CreateRankCell(int rank, string playerName, string score, string userID, string fbid = "")
    {
        GameObject rankCell = null;
        // A row whose userID equals the saved one uses the self prefab; without a Facebook login,
        // its fbid is cleared and the local name is used, whatever values were passed in.
        if (string.Equals(Helper.SV().userID, userID))
        {
            rankCell = Instantiate(rankCellSelfPrefabs, rankCellContainer.transform);
            if (!FB.IsLoggedIn)
            {
                fbid = string.Empty;
                playerName = Helper.SV().playLocalName;
            }
        }
        else
        {
            rankCell = Instantiate(rankCellPrefabs, rankCellContainer.transform);
        }

        // The sprite arrives through a callback, and by then Reset may have destroyed rankCell;
        // Unity's null check stops the callback from touching a destroyed row. A null sprite
        // leaves the prefab's default image.
        Helper.GS().GetFacebookAvatarSPByFID(sp =>
        {
            if (sp != null && rankCell != null)
                rankCell.transform.FindDeepChild("Avatar").GetComponent<Image>().sprite = sp;
        }, fbid, false);

        var contentName = playerName;
        // Names containing Helper.AvatarIDSeparator pass through GetPlayerRealLocalName before
        // display; other names are shown as given.
        if (contentName.Contains(Helper.AvatarIDSeparator))
        {
            contentName = Helper.GD().GetPlayerRealLocalName(contentName);
        }

        rankCell.transform.Find("NameTx").GetComponent<Text>().text = contentName;
        rankCell.transform.Find("HighScoreTx").GetComponent<Text>().text = score;

        // Rank -1 means no rank is known, so the label is hidden rather than showing '-1'.
        if (rank != -1)
            rankCell.transform.Find("rankTx").GetComponent<Text>().text = rank.ToString();
        else
            rankCell.transform.Find("rankTx").gameObject.SetActive(false);

        return rankCell;
    }

    public void FacebookBtnClick()
    {
        // The panel starts in the Connecting state; FacebookLoginHandler sets it to Success or
        // Failed when facebookLoginCompleteAct is invoked.
        connectFacebookPanel.State = ConectFacebookState.Connecting;
        connectFacebookPanel.gameObject.SetActive(true);

        GameSparks.Core.GS.Reset();
        Helper.GS().FacebookConnect_bttn();
    }

    public void FacebookLoginHandler()
    {
        // Success swaps the connect prompt for the ranking panel; failure only marks the status
        // panel and leaves the prompt visible.
        if (FB.IsLoggedIn)
        {
            connectFacebookPanel.State = ConectFacebookState.Success;
            levelRankPanel.SetActive(true);
            facebookPromptConnectPanel.SetActive(false);
        }
        else
        {
            connectFacebookPanel.State = ConectFacebookState.Failed;
        }
    }

    public void WechatBtnClick()
    {
        // Mirrors FacebookBtnClick, with WechatLoginHandler reporting the outcome through
        // connectWechatPanel.
        connectWechatPanel.State = ConectFacebookState.Connecting;
        connectWechatPanel.gameObject.SetActive(true);

        GameSparks.Core.GS.Reset();
        Helper.SM().WechatAuth();
    }

    public void WechatLoginHandler()
    {
        // Success is read from the same isWechatLogin flag that OnEnable checks when choosing a
        // panel.
        if (Helper.SV().isWechatLogin)
        {
            connectWechatPanel.State = ConectFacebookState.Success;
            levelRankPanel.SetActive(true);
            wechatPromptConnectPanel.SetActive(false);
        }
        else
        {
            connectWechatPanel.State = ConectFacebookState.Failed;
        }
    }


    public void PlayBtnClick()
    {
        // Loads the GamePlay scene through Transition with 0.5f; the level to play was stored in
        // Helper.GD().SelectedLevelNum during OnEnable.
        Transition.LoadLevel("GamePlay", 0.5f);
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
