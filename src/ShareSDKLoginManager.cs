/*
 * Handles WeChat sign-in through ShareSDK and ties it to a GameSparks account whose user name is
 * the WeChat open id. It also shares to WeChat Moments and downloads avatars. On a first login,
 * WechatAuth leads to AuthResultHandler, which stores the open id and calls WechatLogin.
 * WechatLogin waits for GameSparks, registers, then authenticates, and after the login info is
 * processed it fetches the WeChat user info, which stores the nickname and avatar and sets
 * isWechatLogin. Once that flag is set, later logins skip registration and the user info fetch.
 * The login chain reports its end through LoginCompleted on both failure and success branches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using cn.sharesdk.unity3d;
using GameSparks.Api.Requests;
using UnityEngine.Purchasing;
using System.IO;
using GameSparks.Api.Responses;
using GameSparks.Core;

public class ShareSDKLoginManager
{
    ShareSDK _ssdk;//微信登录SDK脚本

    /// <summary>
    /// Invoked by LoginCompleted when a login attempt ends, whether it succeeded, failed or was
    /// cancelled.
    /// </summary>
    public Action wechatLoginCompleteAct;//微信登录完成回调
    /// <summary>
    /// Holds only the latest share request's callback; ShareResultHandler invokes it once and then
    /// clears it, so a second share started before the first result replaces it.
    /// </summary>
    public Action<bool> shareCallBak;//微信朋友圈分享回调

    //************************************ Init ******************************

    public void Init()//微信登录初始化
    {
        // With a connection, only a user already flagged as WeChat-logged-in is logged in again;
        // an unflagged user gets no login and no completion callback here. Without a connection,
        // completion is reported at once.
        if (Application.internetReachability != NetworkReachability.NotReachable)//有网络
        {
            if (Helper.SV().isWechatLogin)//之前登录过微信
            {
                WechatLogin();
            }
        }
        else//没有网络
        {
            LoginCompleted();
        }
    }

    //************************************ Wechat Events ******************************

    public void WechatAuth()//微信第一次登录授权
    {
        // The handler is assigned before Authorize so the authorization result reaches
        // AuthResultHandler.
        ssdk().authHandler = AuthResultHandler;
        ssdk().Authorize(PlatformType.WeChat);
    }

    public void WechatLogin()//微信登录
    {
        if (!Helper.SV().isWechatLogin)//没有登录过微信
        {
            // An unflagged user goes through registration, which then chains into authentication;
            // a flagged user authenticates directly. Both use the open id saved by
            // AuthResultHandler.
            Helper.GD().StartCoroutine(RegistrateGameSparkWithWechat(Helper.SV().wechatOpenId));
        }
        else//登录过微信
        {
            Helper.GD().StartCoroutine(LogingGameSparkWithWechat(Helper.SV().wechatOpenId));
        }
    }

    public void LoginCompleted()//微信登录完成
    {
        if (wechatLoginCompleteAct != null)//如果 微信登录完成回调 不为空
        {
            wechatLoginCompleteAct();
        }
    }

    //************************************ AuthResultHandler  ******************************

    void AuthResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable result)//授权请求结果回调
    {
        Debug.Log("AuthResultHandler");

        if (state == ResponseState.Success)
        {
            Debug.Log("authorize success !");

            // The open id is read from the userID entry of the WeChat auth info and saved before
            // WechatLogin, which reads it back from Helper.SV().
            Hashtable authInfo = ssdk().GetAuthInfo(PlatformType.WeChat);//获取授权相关信息
            Debug.Log(MiniJSON.jsonEncode(authInfo));
            string opendId = string.Empty;
            opendId = authInfo["userID"].ToString();//获取userId
            Helper.SV().wechatOpenId = opendId;
            WechatLogin();
        }
        else if (state == ResponseState.Fail)
        {
            // Failure, cancel and any other state all end the attempt through LoginCompleted
            // without storing an open id.
            LoginCompleted();
            Debug.Log("fail! error code = " + result["error_code"] + "; error msg = " + result["error_msg"]);
        }
        else if (state == ResponseState.Cancel)
        {
            LoginCompleted();
            Debug.Log("cancel !");
        }
        else
        {
            LoginCompleted();
            Debug.Log("else");
        }
    }

    //************************************ OnGetUserInfoResultHandler  ******************************

    void OnGetUserInfoResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable result)//获取用户信息请求结果回调
    {
        if (state == ResponseState.Success)
        {
            // On success the avatar URL is sent to GameSparks, the nickname and URL are stored,
            // and isWechatLogin is set so later logins skip registration and this fetch.
            string wechatImgURL = result["headimgurl"].ToString();//头像网络地址  
            UploadWechatImgURL(wechatImgURL);

            string wechatName = result["nickname"].ToString();//昵称
            Helper.SV().isWechatLogin = true;//已经登录微信了
            Helper.GS().FacebookLogOut();//Facebook退出
            Helper.SV().wechatName = wechatName;//微信昵称
            Helper.SV().wechatImgURL = wechatImgURL;//微信头像网络地址
            Helper.GS().ChangeDisplayName(wechatName);//改变Displayname
        }
        else if (state == ResponseState.Fail)
        {

        }
        else if (state == ResponseState.Cancel)
        {
            Debug.Log("cancel !");
        }
        // Reached for every state, so the login always completes. After a failure or cancel the
        // flag stays false, so Init will not log in automatically next time.
        LoginCompleted();
    }

    //************************************ ssdk ******************************

    public ShareSDK ssdk()//ssdk
    {
        // Looked up lazily on the object from Helper.GD() and cached; if the component is absent
        // the field stays null and the lookup repeats on the next call.
        if (_ssdk == null)
        {
            _ssdk = Helper.GD().gameObject.GetComponent<ShareSDK>();
        }
        return _ssdk;
    }

    //************************************ UploadWechatImgURL ******************************

    public void UploadWechatImgURL(string wechatImgURL)//上传微信头像
    {
        // The UpdateWechatImg event's result is only logged; nothing waits on it.
        new LogEventRequest().SetEventKey("UpdateWechatImg").SetEventAttribute("wechatImg", wechatImgURL).
            Send((response) =>
            {
                if (!response.HasErrors)
                {
                    Debug.Log("Player Saved To GameSparks...");
                }
                else
                {
                    Debug.Log("Error Saving Player Data...");
                }
            }
        );
    }

    //************************************ Wechat ******************************

    IEnumerator RegistrateGameSparkWithWechat(string openId)//把微信插入到GameSpark中
    {
        // Checks each frame until the GameSparks connection is available before building the
        // request.
        yield return new WaitUntil(() => { return GS.Available == true; });
        RegistrationRequest request = new RegistrationRequest();
        // The open id becomes the GameSparks user name, paired with the same literal password that
        // LogingGameSparkWithWechat sends.
        request.SetPassword("<PASSWORD>");//设置密码
        request.SetUserName(openId);//设置昵称
        request.SetDisplayName("wechat player");//设置显示昵称

        // Authentication starts whatever the registration response contains, including errors.
        request.Send((response) =>
        {
            Helper.GD().StartCoroutine(LogingGameSparkWithWechat(Helper.SV().wechatOpenId));
        });
    }

    IEnumerator LogingGameSparkWithWechat(string openId)//登录微信
    {
        yield return new WaitUntil(() => { return GS.Available == true; });
        AuthenticationRequest request = new AuthenticationRequest();
        request.SetPassword("<PASSWORD>");//设置密码
        request.SetUserName(openId);//设置昵称
        request.Send((response) =>
        {
            if (!response.HasErrors)
            {
                // ProcessLoginInfo handles the response and then runs this lambda. An unflagged
                // user has the WeChat user info fetched, which ends in OnGetUserInfoResultHandler;
                // otherwise the login completes here.
                Helper.GS().ProcessLoginInfo(response, true, () =>
                {
                    if(!Helper.SV().isWechatLogin)//没有登录过微信-
                    {
                        ssdk().showUserHandler = OnGetUserInfoResultHandler;
                        ssdk().GetUserInfo(PlatformType.WeChat);//打开微信时,需要自动登录过去
                    }
                    else
                    {
                        LoginCompleted();//登录完成
                    }
                });
            }
            else
            {
                // On error the server message is logged and the attempt ends.
                Debug.Log(response.Errors.BaseData["message"]);
                LoginCompleted();
            }
        });
    }

   public void GetWechatAvatarSP(Action<Sprite> callbackAct,string url)//下载微信头像
    {
        Helper.GD().StartCoroutine(DownloadWechatImg(callbackAct,url));
    }

    IEnumerator DownloadWechatImg(Action<Sprite> callbackAct, string url)//下载微信头像
    {
        // URLs without "http" are skipped and the callback is never called. Any "http:" becomes
        // "https:", while an https URL is left unchanged.
        if (url.Contains("http"))
        {
            url = url.Replace("http:", "https:");
            WWW www = new WWW(url);//通过WWW的方式下载头像
            yield return www;
            Texture2D texture = www.texture;//each read makes a new texture, so it is read once
            www.Dispose();
            // The sprite covers the whole texture with a centred pivot; no sprite and no callback
            // when the texture is null.
            if (texture != null)
            {
                Sprite sp = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));//创建头像
                callbackAct(sp);
            }
        }
    }

    //************************************ Wechat Share ******************************

    public void ShareCoinShopWechatMoment(Action<bool> callbak)//分享到微信朋友圈
    {
        // Builds a webpage share whose title carries the app name and the user's id number.
        ShareContent content = new ShareContent();
        content.SetTitle("我正在玩【" + Helper.GetAppName() + "】,欢乐号是: " + Helper.SV().userIdNumber + ",快来成为我的好友,一起闯关吧!");
        content.SetComment("");

        // The icon PNG is written from the sprite's texture only when the file is missing, so
        // later shares reuse the file.
        if (!File.Exists(Helper.GetShareIconPath()))//如果不存在分享图标
        {
            byte[] imageBytes = Helper.GD().shareIconSp.texture.EncodeToPNG();//创建分享图标
            File.WriteAllBytes(Helper.GetShareIconPath(), imageBytes);
        }

        content.SetImagePath(Helper.GetShareIconPath());
        // The link comes from the Remote Settings key shareURL, or the built-in default when the
        // key is absent.
        string shareURL = RemoteSettings.GetString("shareURL", "http://share.example/toon.html");
        content.SetUrl(shareURL);
        content.SetShareType(ContentType.Webpage);
        // The handler is added before sharing and removed by ShareResultHandler on the first
        // result it receives.
        ssdk().shareHandler += ShareResultHandler;
        shareCallBak = callbak;
        ssdk().ShareContent(PlatformType.WeChatMoments, content);
    }

    /// <summary>
    /// Same flow as ShareCoinShopWechatMoment, but the title comes from the level and score, e.g.
    /// level 5 and score 1200 give 第5关顺利通过!拿到了1200分，快来挑战我！
    /// </summary>
    public void ShareLevelCompleteWechatMoment(Action<bool> callbak,int levelNum,int score)
    {
        ShareContent content = new ShareContent();
        content.SetTitle("第"+ levelNum + "关顺利通过!拿到了" + score + "分，快来挑战我！");
        content.SetComment("");

        if (!File.Exists(Helper.GetShareIconPath()))//如果不存在分享图标
        {
            byte[] imageBytes = Helper.GD().shareIconSp.texture.EncodeToPNG();//创建分享图标
            File.WriteAllBytes(Helper.GetShareIconPath(), imageBytes);
        }

        content.SetImagePath(Helper.GetShareIconPath());
        string shareURL = RemoteSettings.GetString("shareURL", "http://share.example/toon.html");
        content.SetUrl(shareURL);
        content.SetShareType(ContentType.Webpage);
        ssdk().shareHandler += ShareResultHandler;
        shareCallBak = callbak;
        ssdk().ShareContent(PlatformType.WeChatMoments, content);
    }

    void ShareResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable result)
    {
        // Unsubscribes first, so each subscription made by a share call handles one result.
        ssdk().shareHandler -= ShareResultHandler;

        bool isShareSuccess = false;//分享结果
        // Only Success counts; fail, cancel and any other state report false.
        if (state == ResponseState.Success)
        {
            isShareSuccess = true;
        }

        if (shareCallBak != null)//如果分享回调不为空
        {
            shareCallBak(isShareSuccess);//回调分享结果
            shareCallBak = null;
        }
    }

    //************************************ Wechat LogOut ******************************

    public void WechatLogOut()//微信登出
    {
        // Clearing the flag stops Init from logging in automatically, and the ShareSDK WeChat
        // authorization is revoked.
        Helper.SV().isWechatLogin = false;//没有登录微信
        ssdk().CancelAuthorize(PlatformType.WeChat);
    }
}
