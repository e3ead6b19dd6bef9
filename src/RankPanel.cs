/*
 * Shows a leaderboard popup. Each time RankPanel is enabled it requests an around-me leaderboard
 * for "TotalLevel" with 10 entries, builds one RankCell per returned entry under rankContainer,
 * and destroys them all on disable. isGetData stops the list from being built twice if more than
 * one response arrives. Each RankCell fills in name, level, country and avatar, highlights the
 * local user's row, and picks badge and reward visuals from the entry's 1-based position in the
 * response.
 */
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

using Ricimi;

using UnityEngine.EventSystems;
using System;
using Facebook.Unity;


public class RankCell : MonoBehaviour
{

    public Image avatar;
    public Image avatarFrame;


    public Image bg;

    public GameObject reward1;
    public GameObject reward2;
    public GameObject reward3;

    public GameObject flower;


    public GameObject badgeAward; // 前三名
    public GameObject badgeNormal; // 后面名

    public Text nameTx;
    public Text LevelTx;

    public Text LocationTx;


    /// <summary>
    /// Indexes 0 to 2 hold the badge sprites for positions 1 to 3.
    /// </summary>
    public Sprite[] badgeSPArr;

    public Sprite pinkBGFrameSP;


    // Use this for initialization
    void Start()
    {
    }


    public void InitCell(string playerName, string lvNum, string location, string fbid, string userID, int rank, string wechatImg, int avatarId = 0)
    {
        // The static String.Equals tolerates a null userID.
        if (String.Equals(userID, Helper.SV().userID))
        {
            // 如果是自己的话，就显示一个特殊颜色
            bg.sprite = pinkBGFrameSP;


            Color statusColor;
            statusColor = new Color();
            // Parses the #RRGGBBAA form. If parsing fails, LocationTx keeps its existing colour.
            if (ColorUtility.TryParseHtmlString("#FF7D96FF", out statusColor))
            {
                LocationTx.color = statusColor;
            }


            /* FB登陆 */
            if (!FB.IsLoggedIn && !Helper.SV().isWechatLogin)
            {
                playerName = Helper.SV().playLocalName;
                fbid = string.Empty;
                wechatImg = string.Empty;

                Debug.Log("FB is not loggin");
            }
            else if (Helper.SV().isWechatLogin)
            {
                playerName = Helper.SV().wechatName;
                Debug.Log("FB is loggin");
            }

        }
        string tempPlayerName = playerName;

        // Names containing the avatar separator are passed through GetPlayerRealLocalName before
        // display.
        if (tempPlayerName.Contains(Helper.AvatarIDSeparator))
        {
            tempPlayerName = Helper.GD().GetPlayerRealLocalName(tempPlayerName);
        }

        nameTx.text = tempPlayerName;
        LevelTx.text = lvNum;

        // 如果是国家的话就变成语言
        try
        {
            // RegionInfo accepts country codes, for example "US" becomes "United States". An
            // unknown or null value throws, the catch swallows the exception, and the raw string
            // is shown instead.
            RegionInfo r = new RegionInfo(location);

            location = r.EnglishName;

        }
        catch
        {


        }

        LocationTx.text = location;

        // 默认的用户头像
        avatar.sprite = Helper.GD().GetAvatarSprite(avatarId);

        //FB头像
        if (!string.Equals(fbid, string.Empty))
        {
            // A Facebook id takes priority over a WeChat image when both are present. The default
            // avatar set above remains until the asynchronous fetch returns.
            Helper.GS().GetFacebookAvatarSPByFID((Sprite sp) =>
            {
                // Unity's overloaded this != null turns false once the cell is destroyed, which
                // RankPanel.OnDisable does. Without this check, a late avatar could be written to
                // a dead cell.
                if (this != null && sp != null && avatar != null)
                {
                    avatar.sprite = sp;
                }
            }, fbid);
        }
        else if (!string.Equals(wechatImg, string.Empty))
        {
            //微信头像
            Helper.SM().GetWechatAvatarSP((Sprite sp) =>
            {
                if (this != null && sp != null && avatar != null)
                {
                    avatar.sprite = sp;
                }
            }, wechatImg);
        }


        GameObject badge = null;


        // Any rank of 3 or lower takes the award badge. Only 1, 2 and 3 get a sprite and a reward
        // object from the switch below.
        if (rank <= 3)
        {
            badge = badgeAward;
            badgeAward.SetActive(true);
        }
        else
        {
            badge = badgeNormal;
            badgeNormal.SetActive(true);
        }

        // The badge must have children named "rankTx" and "Image".
        Text rankTx = badge.transform.Find("rankTx").GetComponent<Text>();

        Sprite badgeSP = null;

        switch (rank)
        {
            case 1:
                badgeSP = badgeSPArr[0];
                reward1.SetActive(true);
                break;
            case 2:
                badgeSP = badgeSPArr[1];
                reward2.SetActive(true);
                break;
            case 3:
                badgeSP = badgeSPArr[2];
                reward3.SetActive(true);
                break;

        }
        // Shows the rank passed in, which RankPanel sets to the entry's position in the response.
        rankTx.text = rank.ToString();
        if (badgeSP != null)
        {
            badge.transform.Find("Image").GetComponent<Image>().sprite = badgeSP;
        }
    }


    // Update is called once per frame
    void Update()
    {

    }
}

public class RankPanel : MonoBehaviour
{

    public RankCell rankCellPrefab;

    public GameObject rankContainer;

    public System.Action disableCallBak;

    public GameObject loadingIcon;


    /// <summary>
    /// Reset on every enable so the first response after opening builds the list and later
    /// responses are ignored.
    /// </summary>
    public bool isGetData;

    // Use this for initialization
    void Start()
    {
        if (Helper.GD().deviceType == DeviceType.Ipad)
        {
            transform.parent.localScale = new Vector3(0.9f, 0.9f, 0.9f);
            GetComponent<Popup>().m_background.transform.localScale = new Vector3(2, 2, 2);
        }

    }


    void OnEnable()
    {
        isGetData = false;
        loadingIcon.SetActive(true);
        // The response arrives through AroundMeLeaderBoardCallback.
        RequestAroundMeLeaderboard();

    }

    void RequestAroundMeLeaderboard()
    {
        Helper.GD().gameSparkManager.GetAroundValueLeaderboardRequest("TotalLevel", 10, AroundMeLeaderBoardCallback);
    }

    void OnDisable()
    {
        // Cells are destroyed so the next enable starts with an empty container. Destroy takes
        // effect at the end of the frame.
        foreach (Transform child in rankContainer.transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        if (disableCallBak != null)
        {
            disableCallBak();
        }
    }


    /// <summary>
    /// Returns early if the list was already built. A response with one entry or fewer triggers the
    /// around-me request instead, whose result lands in AroundMeLeaderBoardCallback.
    /// </summary>
    public void LevelLeaderBoardCallback(GameSparks.Api.Responses.LeaderboardDataResponse response)
    {
        if (isGetData)
        {
            return;
        }
        if (this != null && this.isActiveAndEnabled)
        {
            GameSparks.Api.Responses.LeaderboardDataResponse leaderBoardResponse = response;

            // 这里减掉了搜索不到的自己
            if (leaderBoardResponse.Data.Count() > 1)
            {
                loadingIcon.SetActive(false);
                isGetData = true;
                // The cell receives this 1-based position, not the server rank read into r.
                int rank = 0;
                foreach (var player in leaderBoardResponse.Data)
                {
                    rank++;
                    int r = (int)player.Rank.Value;
                    string playerName = player.UserName;
                    string lv = player.JSONData["LVNumber"].ToString();
                    string country = player.Country;
                    string fbid = string.Empty;
                    if (player.ExternalIds.ContainsKey("FB"))
                    {

                        fbid = player.ExternalIds.GetString("FB");
                    }

                    string userID = player.UserId;


                    var rankCell = Instantiate(rankCellPrefab, rankContainer.transform);
                    rankCell.InitCell(playerName, lv, country, fbid, userID, rank, string.Empty, 0);

                }
            }
            else
            {
                RequestAroundMeLeaderboard();
            }

        }
    }

    /// <summary>
    /// Each item must be a Dictionary&lt;string, object&gt; with rank, userName, LVNumber, country,
    /// externalIds and userId; wechatImg and avatarId are optional. The list order sets the
    /// displayed position, so for example the third dictionary becomes rank 3 with the award badge
    /// and reward3.
    /// </summary>
    public void AroundMeLeaderBoardCallback(List<object> dataList)
    {
        if (isGetData)
        {
            return;
        }


        if (this != null && this.isActiveAndEnabled)
        {
            Debug.Log("the count " + dataList.Count);

            // An empty list leaves the loading icon showing and isGetData false, and no new
            // request is made.
            if (dataList.Count() > 0)
            {
                isGetData = true;
                loadingIcon.SetActive(false);
                int rank = 0;
                Debug.Log("the count " + dataList.Count);


                foreach (Dictionary<string, object> player in dataList)
                {
                    rank++;
                    int r = int.Parse(player["rank"].ToString());
                    string playerName = player["userName"].ToString();
                    string lv = player["LVNumber"].ToString();
                    string country = player["country"].ToString();
                    string fbid = string.Empty;


                    string wechatImg = string.Empty;

                    if(player.ContainsKey("wechatImg"))
                    {
                        wechatImg = player["wechatImg"].ToString();
                    }

                    var externalIds = (Dictionary<string, object>)player["externalIds"];

                    if (externalIds.ContainsKey("FB"))
                    {

                        fbid = externalIds["FB"].ToString();
                    }

                    string userID = player["userId"].ToString();

                    int avatarId = 0;
                    if (player.ContainsKey("avatarId"))
                    {
                        avatarId = int.Parse(player["avatarId"].ToString());
                    }
                    else
                    {
                        // Without an avatarId, one is derived from the player name. int.Parse
                        // throws if that value is not numeric.
                        avatarId = int.Parse(Helper.GD().GetPlayerRealLocalAvatarID(playerName));
                    }


                    var rankCell = Instantiate(rankCellPrefab, rankContainer.transform);
                    rankCell.InitCell(playerName, lv, country, fbid, userID, rank, wechatImg, avatarId);
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }


}
