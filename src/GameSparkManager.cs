using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Facebook.Unity;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

/// <summary>
/// The game's client of the GameSparks server: signs the player in (device, Facebook, or the WeChat
/// account ShareSDKLoginManager registers), and sends the cloud-code events for leaderboards,
/// friends, friend requests, lives and messages. Answers come back through the callbacks.
/// </summary>
public class GameSparkManager
{
    public Action facebookLoginCompleteAct;//Facebook或设备登录完成回调

    const string TOTAL_LEVEL_LEADERBOARD = "TotalLevel";

    const long MILLISECONDS_PER_DAY = 24 * 60 * 60 * 1000;

    //连接可用后是否需要登录
    bool isAuthenticateOnAvailable;

    //Facebook登录进行中
    bool isFacebookSigningIn;

    //Facebook登录完成后是否向好友要生命
    bool isAskLifeAfterLogin;

    bool isListenMessage;

    public GameSparkManager()
    {
        GS.GameSparksAvailable += GameSparksAvailableHandler;
    }

    //************************************ Init ******************************

    /// <summary>
    /// Starts the GameSparks sign-in and Facebook. It may run from GameData.Awake before
    /// GameData.Instance is set, so nothing here touches the save data until an answer arrives.
    /// </summary>
    public void InitManager()
    {
        InitGameSparks();

        if (!FB.IsInitialized)
        {
            FB.Init(FacebookInitHandler);
        }
    }

    /// <summary>
    /// Drops the current GameSparks session; the player signs in again once the connection is back.
    /// </summary>
    public void InitGameSparks()
    {
        isAuthenticateOnAvailable = true;
        GS.Reset();
    }

    /// <summary>
    /// After InitGameSparks the sign-in reports through facebookLoginCompleteAct. A connection that
    /// came back for another reason (a caller's GS.Reset) gets its session back quietly, unless a
    /// Facebook sign-in is under way and will make the session itself.
    /// </summary>
    void GameSparksAvailableHandler(bool isAvailable)
    {
        if (!isAvailable || Helper.GD() == null)
        {
            return;
        }

        if (isAuthenticateOnAvailable)
        {
            isAuthenticateOnAvailable = false;
            AuthenticateGameSparks(LoginCompleted);
        }
        else if (!isFacebookSigningIn)
        {
            AuthenticateGameSparks(null);
        }
    }

    void FacebookInitHandler()
    {
        // A Facebook session restored after the GameSparks sign-in already ran is connected now;
        // before that, AuthenticateGameSparks sees it.
        if (FB.IsLoggedIn && !isAuthenticateOnAvailable)
        {
            ConnectGameSparksWithFacebook(LoginCompleted);
        }
    }

    /// <summary>
    /// WeChat players are signed in by ShareSDKLoginManager, so only Facebook and device sign-in
    /// start here.
    /// </summary>
    void AuthenticateGameSparks(Action completeAct)
    {
        if (FB.IsLoggedIn)
        {
            ConnectGameSparksWithFacebook(completeAct);
        }
        else if (!Helper.SV().isWechatLogin)
        {
            DeviceAuthentication(completeAct);
        }
    }

    void DeviceAuthentication(Action completeAct)
    {
        new DeviceAuthenticationRequest().SetDisplayName(Helper.SV().playLocalName).Send((response) =>
        {
            if (!response.HasErrors)
            {
                ProcessLoginInfo(response, false, completeAct);
            }
            else
            {
                Debug.Log("Device authentication failed: " + response.Errors.GetString("message"));
                if (completeAct != null)
                {
                    completeAct();
                }
            }
        });
    }

    /// <summary>
    /// Keeps the signed-in player's ids, brings the server's name and avatar in line with the
    /// local ones, uploads the level progress and then runs completeAct.
    /// </summary>
    public void ProcessLoginInfo(AuthenticationResponse response, bool isWechat, Action completeAct)
    {
        Helper.SV().userID = response.UserId;

        GSData scriptData = response.ScriptData;
        if (scriptData != null && scriptData.GetInt("IDNumber") != null)
        {
            Helper.SV().userIdNumber = scriptData.GetInt("IDNumber").Value;
        }

        string displayName = Helper.SV().playLocalName;
        if (isWechat)
        {
            // The first WeChat sign-in has no name yet; ShareSDKLoginManager sends it later.
            displayName = Helper.SV().wechatName;
        }
        else if (FB.IsLoggedIn)
        {
            displayName = Helper.SV().playerFacebookName;
        }

        if (!string.IsNullOrEmpty(displayName) && !string.Equals(displayName, response.DisplayName))
        {
            ChangeDisplayName(displayName);
        }

        if (scriptData == null || scriptData.GetInt("AvatarId") != Helper.SV().avatarID)
        {
            ChangeAvatarID(Helper.SV().avatarID);
        }

        UploadTotalLevelLeaderboard(Helper.GetPlayerLevelProgress());

        Helper.GD().SaveGameData();

        if (completeAct != null)
        {
            completeAct();
        }
    }

    void LoginCompleted()
    {
        if (facebookLoginCompleteAct != null)
        {
            facebookLoginCompleteAct();
        }
    }

    //************************************ Facebook ******************************

    public void FacebookConnect_bttn()
    {
        isFacebookSigningIn = true;
        FB.LogInWithReadPermissions(new List<string>() { "public_profile", "user_friends" }, FacebookLoginResultHandler);
    }

    void FacebookLoginResultHandler(ILoginResult result)
    {
        if (FB.IsLoggedIn)
        {
            Helper.SV().localFid = AccessToken.CurrentAccessToken.UserId;
            FB.API("/me?fields=name", HttpMethod.GET, FacebookNameResultHandler);
        }
        else
        {
            Debug.Log("Facebook login not completed: " + (result.Cancelled ? "cancelled" : result.Error));
            isFacebookSigningIn = false;
            FacebookSignInEnded(LoginCompleted);
        }
    }

    void FacebookNameResultHandler(IGraphResult result)
    {
        if (string.IsNullOrEmpty(result.Error) && result.ResultDictionary != null && result.ResultDictionary.ContainsKey("name"))
        {
            Helper.SV().playerFacebookName = result.ResultDictionary["name"].ToString();
        }
        ConnectGameSparksWithFacebook(LoginCompleted);
    }

    void ConnectGameSparksWithFacebook(Action completeAct)
    {
        new FacebookConnectRequest().SetAccessToken(AccessToken.CurrentAccessToken.TokenString).Send((response) =>
        {
            isFacebookSigningIn = false;
            if (!response.HasErrors)
            {
                Helper.SV().localFid = AccessToken.CurrentAccessToken.UserId;
                ProcessLoginInfo(response, false, () =>
                {
                    if (isAskLifeAfterLogin)
                    {
                        isAskLifeAfterLogin = false;
                        AskFacebookFriendLifeRequest();
                    }
                    if (completeAct != null)
                    {
                        completeAct();
                    }
                });
            }
            else
            {
                Debug.Log("GameSparks Facebook connect failed: " + response.Errors.GetString("message"));
                FacebookSignInEnded(completeAct);
            }
        });
    }

    /// <summary>
    /// A Facebook sign-in that did not go through: the device signs in again when the session was
    /// dropped for it (a caller's GS.Reset), so the server's requests keep working.
    /// </summary>
    void FacebookSignInEnded(Action completeAct)
    {
        isAskLifeAfterLogin = false;
        if (!GS.Authenticated)
        {
            DeviceAuthentication(completeAct);
        }
        else if (completeAct != null)
        {
            completeAct();
        }
    }

    /// <summary>
    /// Signs out of Facebook only; the GameSparks session stays until the caller starts a new
    /// sign-in.
    /// </summary>
    public void FacebookLogOut()
    {
        if (FB.IsLoggedIn)
        {
            FB.LogOut();
        }
        Helper.SV().localFid = string.Empty;
    }

    /// <summary>
    /// Asks the Facebook friends for lives; a player who is not signed in to Facebook signs in
    /// first and the request goes out after that.
    /// </summary>
    public void AskFacebookFriendLife()
    {
        if (FB.IsLoggedIn)
        {
            AskFacebookFriendLifeRequest();
        }
        else
        {
            isAskLifeAfterLogin = true;
            FacebookConnect_bttn();
        }
    }

    void AskFacebookFriendLifeRequest()
    {
        FB.AppRequest("Please send me a life!", null, null, null, null, Helper.MESSAGE_ASK_ID, Helper.GetAppName(), (result) =>
        {
            Debug.Log("Ask friends for lives: " + (result.Cancelled ? "cancelled" : result.Error ?? "sent"));
        });
    }

    public void GetFacebookAvatarSP(Action<Sprite> callbackAct)
    {
        if (FB.IsLoggedIn)
        {
            GetFacebookAvatarSPByFID(callbackAct, AccessToken.CurrentAccessToken.UserId);
        }
    }

    /// <summary>
    /// Downloads a Facebook profile picture. Downloaded pictures are always cached; isUseCache
    /// decides whether a cached one may answer instead of a new download.
    /// </summary>
    public void GetFacebookAvatarSPByFID(Action<Sprite> callbackAct, string fid, bool isUseCache = true)
    {
        if (string.IsNullOrEmpty(fid))
        {
            return;
        }

        if (isUseCache && Helper.GD().avatarSpCacheDic.ContainsKey(fid))
        {
            callbackAct(Helper.GD().avatarSpCacheDic[fid]);
            return;
        }

        Helper.GD().StartCoroutine(DownloadFacebookAvatar(callbackAct, fid));
    }

    IEnumerator DownloadFacebookAvatar(Action<Sprite> callbackAct, string fid)
    {
        WWW www = new WWW("https://graph.facebook.com/" + fid + "/picture?width=128&height=128");
        yield return www;
        if (www.texture != null)
        {
            Sprite sp = Sprite.Create(www.texture, new Rect(0.0f, 0.0f, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
            Helper.GD().avatarSpCacheDic[fid] = sp;
            callbackAct(sp);
        }
    }

    //************************************ Player ******************************

    public void ChangeDisplayName(string displayName)
    {
        new ChangeUserDetailsRequest().SetDisplayName(displayName).Send((response) =>
        {
            if (response.HasErrors)
            {
                Debug.Log("Change display name failed: " + response.Errors.GetString("message"));
            }
        });
    }

    public void ChangeAvatarID(int avatarID)
    {
        SendEvent(new LogEventRequest().SetEventKey("ChangeAvatarID").SetEventAttribute("AvatarId", avatarID), null);
    }

    /// <summary>
    /// Marks the player as recently online, which puts them near the top of other players'
    /// suggested friends, and opens the daily spin wheel on the first visit of each server day.
    /// </summary>
    public void RefreshTimeOnline()
    {
        SendEvent(new LogEventRequest().SetEventKey("RefreshTimeOnline"), (scriptData) =>
        {
            long? serverTime = scriptData == null ? null : scriptData.GetLong("serverTime");
            long serverDay = serverTime.GetValueOrDefault() / MILLISECONDS_PER_DAY;
            if (serverTime != null && serverDay != Helper.SV().spinWheelDay)
            {
                Helper.SV().spinWheelDay = serverDay;
                Helper.GD().isSpinWheelEnable = true;
                Helper.GD().SaveGameData();
            }
        });
    }

    //************************************ Leaderboards ******************************

    /// <summary>
    /// Posts the level progress, with the total stars that friend lists show beside it.
    /// </summary>
    public void UploadTotalLevelLeaderboard(int levelNum)
    {
        SendEvent(new LogEventRequest().SetEventKey(TOTAL_LEVEL_LEADERBOARD)
            .SetEventAttribute("LVNumber", levelNum)
            .SetEventAttribute("Stars", Helper.GetPlayerTotalStarsNumber()), null);
    }

    /// <summary>
    /// Up to entryCount entries of the leaderboard around the player, each a dictionary.
    /// </summary>
    public void GetAroundValueLeaderboardRequest(string leaderboardShortCode, int entryCount, Action<List<object>> callbackAct)
    {
        SendEvent(new LogEventRequest().SetEventKey("AroundValueLeaderboard")
            .SetEventAttribute("leaderboard", leaderboardShortCode)
            .SetEventAttribute("count", entryCount), (scriptData) =>
        {
            callbackAct(GetScriptDataList(scriptData, "data"));
        });
    }

    public void GetCurrentPlayerLeaderboardInfo(Action<LeaderboardsEntriesResponse> callbackAct)
    {
        new GetLeaderboardEntriesRequest().SetLeaderboards(new List<string>() { TOTAL_LEVEL_LEADERBOARD }).Send(callbackAct);
    }

    /// <summary>
    /// Posts the player's score of a level; the server keeps the best one.
    /// </summary>
    public void SendLevelScore(int levelNum, int score)
    {
        SendEvent(new LogEventRequest().SetEventKey("LevelScore")
            .SetEventAttribute("LV", levelNum)
            .SetEventAttribute("Score", score), null);
    }

    /// <summary>
    /// Reads a level's leaderboard.
    /// </summary>
    public void GetCurrentLevelLeaderboard(int levelNum, Action<List<Dictionary<string, object>>> callbackAct)
    {
        SendEvent(new LogEventRequest().SetEventKey("LevelLeaderboard").SetEventAttribute("LV", levelNum), (scriptData) =>
        {
            callbackAct(GetScriptDataList(scriptData, "data").OfType<Dictionary<string, object>>().ToList());
        });
    }

    //************************************ Friends ******************************

    /// <summary>
    /// The player's own entry followed by the friends.
    /// </summary>
    public void GetFriendsList(Action<List<Dictionary<string, object>>> callbackAct)
    {
        SendEvent(new LogEventRequest().SetEventKey("GetFriends"), (scriptData) =>
        {
            callbackAct(GetScriptDataList(scriptData, "friends").OfType<Dictionary<string, object>>().ToList());
        });
    }

    public void GetSuggestFriendsList(Action<List<object>> callbackAct)
    {
        SendEvent(new LogEventRequest().SetEventKey("SuggestFriends"), (scriptData) =>
        {
            callbackAct(GetScriptDataList(scriptData, "players"));
        });
    }

    public void SearchUserByIdNumber(int idNumber, Action<List<object>> callbackAct)
    {
        SendEvent(new LogEventRequest().SetEventKey("SearchUser").SetEventAttribute("IDNumber", idNumber), (scriptData) =>
        {
            callbackAct(GetScriptDataList(scriptData, "players"));
        });
    }

    /// <summary>
    /// Sends a friend request to each id of a comma-separated list.
    /// </summary>
    public void AddFriendRequst(string userIds)
    {
        SendEvent(new LogEventRequest().SetEventKey("AddFriend").SetEventAttribute("userIds", userIds), null);
    }

    public void AcceptFriendRequest(string userId)
    {
        SendEvent(new LogEventRequest().SetEventKey("AcceptFriend").SetEventAttribute("userId", userId), null);
    }

    /// <summary>
    /// Turns down the friend request of userId and removes its message.
    /// </summary>
    public void DismissFriend(string messageId, string userId)
    {
        SendEvent(new LogEventRequest().SetEventKey("DismissFriend")
            .SetEventAttribute("messageId", messageId)
            .SetEventAttribute("userId", userId), null);
    }

    /// <summary>
    /// Removes userId from the friends, on both sides.
    /// </summary>
    public void DeleteFriendRequest(string userId)
    {
        SendEvent(new LogEventRequest().SetEventKey("DeleteFriend").SetEventAttribute("userId", userId), null);
    }

    /// <summary>
    /// Gives a life to each friend of a comma-separated list of ids.
    /// </summary>
    public void SendLifeToFriend(string friendIds)
    {
        SendEvent(new LogEventRequest().SetEventKey("SendLife").SetEventAttribute("userIds", friendIds), null);
    }

    //************************************ Messages ******************************

    /// <summary>
    /// Loads the waiting messages into GameData.messageList once signed in; messages that arrive
    /// later are added as they come.
    /// </summary>
    public void GetMessageListRequest()
    {
        if (Helper.GD().messageList == null)
        {
            Helper.GD().messageList = new List<Dictionary<string, object>>();
        }

        Helper.DE(() => { return GS.Authenticated; }, () =>
        {
            new ListMessageRequest().Send((response) =>
            {
                if (!response.HasErrors)
                {
                    Helper.GD().messageList.Clear();
                    foreach (GSData message in response.MessageList)
                    {
                        Helper.GD().AddMessageData(message.BaseData);
                    }

                    // Listening starts only now, so a message pushed before the list arrived is
                    // not added twice.
                    if (!isListenMessage)
                    {
                        isListenMessage = true;
                        ScriptMessage.Listener += ScriptMessageHandler;
                    }
                }
                else
                {
                    Debug.Log("List messages failed: " + response.Errors.GetString("message"));
                }
            });
        });
    }

    void ScriptMessageHandler(ScriptMessage message)
    {
        if (Helper.GD() != null && Helper.GD().messageList != null)
        {
            Helper.GD().AddMessageData(message.BaseData);
        }
    }

    /// <summary>
    /// Removes the message from the server; completeAct runs only when that succeeded.
    /// </summary>
    public void DismissMessage(string messageId, Action completeAct)
    {
        new DismissMessageRequest().SetMessageId(messageId).Send((response) =>
        {
            if (!response.HasErrors)
            {
                if (completeAct != null)
                {
                    completeAct();
                }
            }
            else
            {
                Debug.Log("Dismiss message failed: " + response.Errors.GetString("message"));
            }
        });
    }

    //************************************ Events ******************************

    /// <summary>
    /// Sends a cloud-code event. successAct gets the script data (possibly null); on an error it
    /// gets null as well, so list callers always hear back and show an empty list.
    /// </summary>
    void SendEvent(LogEventRequest request, Action<GSData> successAct)
    {
        request.Send((response) =>
        {
            if (response.HasErrors)
            {
                Debug.Log("GameSparks event failed: " + response.Errors.GetString("message"));
            }

            if (successAct != null)
            {
                successAct(response.HasErrors ? null : response.ScriptData);
            }
        });
    }

    List<object> GetScriptDataList(GSData scriptData, string key)
    {
        List<object> list = null;
        if (scriptData != null)
        {
            list = scriptData.GetObjectList(key);
        }
        return list ?? new List<object>();
    }
}
