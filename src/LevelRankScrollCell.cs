/*
 * Leaderboard list for the selected level. On enable it shows the player's own row at once,
 * unranked, then asks the server for the board. The reply replaces that row with the other players
 * sorted by score, with the player's row placed where their high score fits and rows numbered in
 * display order. Only the newest request's reply is used, and disabling destroys every row in the
 * container.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LevelRankScrollCell : MonoBehaviour {

    public int selectedLevelNum = 0;
    public GameObject rankCellContainer;
    public GameObject rankCellPrefabs;
    public GameObject rankCellSelfPrefabs;

    /// <summary>
    /// Holds the player's row until it is placed; while a reply is being processed, null means the
    /// player has not been inserted yet.
    /// </summary>
    private GameObject selfRankCell;

    // Each request is numbered, so a reply to an earlier one is dropped.
    private int requestNum;

    private void OnEnable()
    {
        selectedLevelNum = Helper.GD().SelectedLevelNum;
        LoadCurrentLevelLeaderboard();
    }

    private void OnDisable()
    {
        foreach (Transform item in rankCellContainer.transform)
        {
            Destroy(item.gameObject);
        }
    }

    private void LoadCurrentLevelLeaderboard()
    {
        CreateSelfCell();
        RequestAroundMeLeaderboard();
    }

    public void CreateSelfCell(int rank = -1)
    {
        var lvScore = string.Empty;
        var highScore = Helper.SV().GetHighScore(selectedLevelNum);
        // -1 means there is no saved score for this level, so a placeholder is shown.
        if (highScore == -1)
        {
            lvScore = "??????";
        }
        else {
            lvScore = highScore.ToString();
        }
        var pLocalName = Helper.SV().playLocalName;
        var fid = string.Empty;
        var wechatImg = string.Empty;
        // The Facebook identity is used only when the player is not logged in with WeChat; a
        // WeChat login takes the WeChat name and image.
        if (Facebook.Unity.FB.IsLoggedIn && !Helper.SV().isWechatLogin)
        {
            fid = Facebook.Unity.AccessToken.CurrentAccessToken.UserId;
            pLocalName = Helper.SV().playerFacebookName;
        }
        else if (Helper.SV().isWechatLogin)
        {
            wechatImg = Helper.SV().wechatImgURL;
            pLocalName = Helper.SV().wechatName;
        }

        selfRankCell = CreateRankCell(rank, pLocalName, lvScore, Helper.SV().userID, fid, wechatImg, Helper.SV().avatarID);
    }

    private GameObject CreateRankCell(int rank, string playerName, string score, string userID, string fbid = "", string wechatUrl="", int avatarId = 0) {
        GameObject rankCell = null;
        // A row whose user id equals the saved one uses the self prefab. When neither Facebook nor
        // WeChat is logged in, its Facebook id is cleared and the local name is used, so no
        // Facebook avatar is requested for it.
        if (System.String.Equals(Helper.SV().userID, userID))
        {
            rankCell = Instantiate(rankCellSelfPrefabs, rankCellContainer.transform);

            if (!Facebook.Unity.FB.IsLoggedIn && !Helper.SV().isWechatLogin)
            {
                fbid = string.Empty;
                playerName = Helper.SV().playLocalName;
            }
            else if (Helper.SV().isWechatLogin) {
                playerName = Helper.SV().wechatName;
            }

        }
        else {
            rankCell = Instantiate(rankCellPrefabs, rankCellContainer.transform);
        }

        var avatarImg = rankCell.transform.FindDeepChild("Avatar").GetComponent<Image>();
        avatarImg.sprite = Helper.GD().GetAvatarSprite(avatarId);
        if (!System.String.Equals(fbid, string.Empty))
        {
            Helper.GS().GetFacebookAvatarSPByFID((sp) =>
            {
                // The row may be destroyed before the avatar arrives.
                if (sp != null && rankCell != null)
                {
                    avatarImg.sprite = sp;
                }
            }, fbid, false);
        }
        else if (!System.String.Equals(wechatUrl, string.Empty))
        {
            Helper.SM().GetWechatAvatarSP((sp) =>
            {
                if (sp != null && rankCell != null)
                {
                    avatarImg.sprite = sp;
                }
            }, wechatUrl);
        }

        var nameStr = playerName;
        // Names that contain the avatar separator go through GetPlayerRealLocalName before
        // display.
        if (nameStr.Contains(Helper.AvatarIDSeparator)){
            nameStr = Helper.GD().GetPlayerRealLocalName(nameStr);
        }

        rankCell.transform.Find("NameTx").GetComponent<Text>().text = nameStr;
        rankCell.transform.Find("HighScoreTx").GetComponent<Text>().text = score;
        if (rank != -1)
        {
            rankCell.transform.Find("rankTx").GetComponent<Text>().text = rank.ToString();
        }
        else
        {
            rankCell.transform.Find("rankTx").gameObject.SetActive(false);
        }
        return rankCell;
    }

    private void RequestAroundMeLeaderboard()
    {
        // Example: two enables in a row make requests 1 and 2. If reply 1 arrives last, requestNum
        // is 2 and that reply is dropped.
        var thisRequest = ++requestNum;
        Helper.GS().GetCurrentLevelLeaderboard(selectedLevelNum, (dataList) =>
        {
            if (thisRequest == requestNum)
            {
                AroundMeLeaderBoardCallback(dataList);
            }
        });
    }

    public void AroundMeLeaderBoardCallback(List<Dictionary<string, System.Object>> dataList)
    {
        // An empty list leaves the unranked self cell in place. A hidden panel takes no reply.
        if (this != null && this.isActiveAndEnabled && dataList.Count() > 0)
        {
            dataList.Sort(delegate (Dictionary<string, System.Object> data2, Dictionary<string, System.Object> data1)
            {
                // The arguments are compared in reverse, so the list sorts by Score from highest
                // to lowest; for example 50, 200, 120 becomes 200, 120, 50.
                return int.Parse(data1["Score"].ToString()).CompareTo(int.Parse(data2["Score"].ToString()));
            });

            // The unranked placeholder is removed so the player's row can be made again in its
            // ranked place.
            Destroy(selfRankCell);
            selfRankCell = null;

            var highScore = Helper.SV().GetHighScore(selectedLevelNum);
            var count = 0;
            foreach (Dictionary<string, System.Object> rankData in dataList)
            {
                var isPlayer = false;
                var fbid = string.Empty;
                var pExternalIds = (Dictionary<string, System.Object>)rankData["externalIds"];
                if (pExternalIds.ContainsKey("FB"))
                {
                    fbid = pExternalIds["FB"].ToString();
                    if (!System.String.Equals(Helper.SV().localFid, string.Empty) && System.String.Equals(Helper.SV().localFid, fbid))
                    {
                        isPlayer = true;
                    }
                }
                var pUserID = rankData["userId"].ToString();
                // Entries for the player, matched by user id or by the saved Facebook id, are
                // skipped, and the player's row comes from local data instead.
                if (!System.String.Equals(Helper.SV().userID, pUserID) && !isPlayer)
                {
                    count++;
                    var rank = int.Parse(rankData["rank"].ToString());
                    var playerName = rankData["userName"].ToString();
                    var score = rankData["Score"].ToString();
                    if (pExternalIds.ContainsKey("FB"))
                    {
                        fbid = pExternalIds["FB"].ToString();
                    }
                    // The player goes ahead of the first entry whose score is at or below their
                    // high score, takes that entry's number and pushes the entry down one.
                    // Example: a high score of 150 with others at 200 and 120 gives 200 as 1, the
                    // player as 2 and 120 as 3.
                    if (highScore != -1 && selfRankCell == null && highScore >= int.Parse(score))
                    {
                        CreateSelfCell(count);
                        count++;
                    }
                    var wechatUrl = string.Empty;
                    if (rankData.ContainsKey("wechatImg"))
                    {
                        wechatUrl = rankData["wechatImg"].ToString();
                    }
                    var avatarId = 0;
                    if (rankData.ContainsKey("avatarId"))
                    {
                        avatarId = int.Parse(rankData["avatarId"].ToString());
                    }
                    else
                    {
                        // Without an avatarId field, the id is parsed from the player name.
                        avatarId = int.Parse(Helper.GD().GetPlayerRealLocalAvatarID(playerName));
                    }

                    CreateRankCell(count, playerName, score, pUserID, fbid, wechatUrl, avatarId);
                }
            }

            // If the player's score is lower than every other entry, they are appended last; a
            // player with no score is appended last without a rank.
            if (selfRankCell == null)
            {
                CreateSelfCell(highScore != -1 ? count + 1 : -1);
            }
        }

        return;
    }
}
