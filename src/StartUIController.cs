/*
 * Drives the start screen. Once Helper.GD() returns non-null, Init subscribes
 * FacebookOrWechatLoginHandler to the Facebook and WeChat login-complete events. If the account
 * was already initialised, Init calls that handler at once; otherwise it starts the account setup
 * plus a ten-second fallback coroutine that calls the handler anyway. The handler shows the login
 * buttons for the current language. On its first pass it also reveals the play, options and avatar
 * controls and hides the loading indicator; on later passes it reports bind success or failure to
 * whichever connect panel is open. ResetLogin returns the screen to the loading state and re-arms
 * the first pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using GameSparks.Api.Responses;
using System.IO;
using GameSparks.Core;

public class StartUIController : MonoBehaviour
{
    public GameObject facebookBtn;

    public GameObject wechatBtn;

    public ConnectFacebookPanel facebookConnectPanel;

    public ConnectFacebookPanel wechatConnectPanel;

    public GameObject LoadingContainer;


    public GameObject playBtn;

    public GameObject optionBtnContainer;

    public TopLeftAvatarCell topleftAvatar;

    /// <summary>
    /// True until FacebookOrWechatLoginHandler has run its first-pass branch; while true the
    /// handler reveals the main controls, and afterwards it treats each call as the result of a
    /// bind attempt.
    /// </summary>
    public bool isFirstInit;

    public GameObject englishGameName;

    public GameObject chineseGameName;

    /// <summary>
    /// Handle of the ten-second fallback started by Init; the login handler stops it so the
    /// fallback does not also fire after a real login event.
    /// </summary>
    Coroutine forceInitCompletedCoroutine;


    // Start is called before the first frame update
    void Start()
    {
        Login();
    }

    public void Init()
    {
        Helper.GD().PlayBGMOpen();
        Helper.GS().facebookLoginCompleteAct += FacebookOrWechatLoginHandler;
        Helper.SM().wechatLoginCompleteAct += FacebookOrWechatLoginHandler;
        isFirstInit = true;
        // Once isInitAccount is set, later calls to Init skip the setup below and go straight to
        // the handler, so the buttons show without waiting for an event.
        if (Helper.GD().isInitAccount)
        { 
            FacebookOrWechatLoginHandler();
        }
        else
        {
            Helper.GD().isInitAccount = true;
            Helper.GS().InitManager();
            Helper.SM().Init();
            Helper.GS().GetMessageListRequest();
            // If no login-complete event arrives within 10 seconds, ForceInitCompleted runs the
            // handler so the screen does not stay stuck on the loading indicator.
            forceInitCompletedCoroutine = StartCoroutine(ForceInitCompleted(10));
        }

        if (Helper.GD().isChinese)
        {
            chineseGameName.SetActive(true);
            englishGameName.SetActive(false);
        }
        else
        {
            chineseGameName.SetActive(false);
            englishGameName.SetActive(true);
        }

        // When isJumpToGamePlay is set, the share icon PNG is written only if no file exists at
        // that path yet, and notification registration is deferred by half a second.
        if (Helper.GD().isJumpToGamePlay)
        {
            //准备分享的纹理封面
            if (!File.Exists(Helper.GetShareIconPath()))
            {
                //将Texture2D图片保存到本地路径
                byte[] b = Helper.GD().shareIconSp.texture.EncodeToPNG();
                File.WriteAllBytes(Helper.GetShareIconPath(), b);
            }

            Helper.DW(0.5f, () =>
            {
                Helper.GD().RegisterNotification();
            });
        }
    }

    void Login()
    {
        // Init needs Helper.GD(); if that is still null, InitDelayWork checks it every frame and
        // calls Init as soon as it is non-null.
        if (Helper.GD() == null)
        {
            StartCoroutine(InitDelayWork());
        }
        else
        {
            Init();
        }
    }


    // Resets the Login process, used when facing an error.
    public void ResetLogin()
    {
        // Hides every post-login control and shows the loading indicator, so the screen looks as
        // it did before the first handler call; isFirstInit = true makes the next handler call
        // take the reveal branch again.
        optionBtnContainer.SetActive(false);
        playBtn.SetActive(false);
        topleftAvatar.transform.parent.gameObject.SetActive(false);
        facebookBtn.SetActive(false);
        wechatBtn.SetActive(false);
        LoadingContainer.SetActive(true);
        isFirstInit = true;
        Helper.GS().InitGameSparks();
        Helper.DE(() => { return GS.Authenticated; }, () =>
        {
            Helper.GS().UploadTotalLevelLeaderboard(Helper.GetPlayerLevelProgress());
        });
    }


    IEnumerator InitDelayWork()
    {
        yield return new WaitUntil(() => { return Helper.GD() != null; });
        Init();
    }

    /// <summary>
    /// if has error in init flow, use the coroutine to finish the init flow
    /// </summary>
    IEnumerator ForceInitCompleted(float delay)
    {
        yield return new WaitForSeconds(delay);
        Debug.Log("ForInitCompleted");
        FacebookOrWechatLoginHandler();
    }

    public void TestBtnClick()
    {

    }

    /// <summary>
    /// Reached from the login-complete events, from the fallback coroutine, or directly from Init;
    /// isFirstInit decides between revealing the main controls and reporting a bind result.
    /// </summary>
    public void FacebookOrWechatLoginHandler()
    {
        //取消强制初始化流程
        if (forceInitCompletedCoroutine != null)
        {
            StopCoroutine(forceInitCompletedCoroutine);
        }

        //检测是否有分享的关卡
        Helper.GD().CheckClipBoardAddFriend();
        //英文显示Facebook登录按钮，隐藏微信登录按钮
        if (!Helper.GD().isChinese)
        {
            // English mode shows the Facebook button only while not logged in; the WeChat button
            // is left untouched here.
            if (FB.IsLoggedIn)
            {
                facebookBtn.SetActive(false);
            }
            else
            {
                facebookBtn.SetActive(true);
            }
        }
        else//中文显示微信登录按钮，隐藏Facebook登录按钮
        {
            //隐藏Face
            facebookBtn.SetActive(false);
            //显示微信图标
            if (Helper.SV().isWechatLogin)
            {
                wechatBtn.SetActive(false);
            }
            else
            {
                wechatBtn.SetActive(true);
            }
        }

        //只有第一次初始化流程
        if (isFirstInit)
        {
            isFirstInit = false;
            optionBtnContainer.SetActive(true);
            playBtn.SetActive(true);
            topleftAvatar.RefreshAvatarSp();
            topleftAvatar.transform.parent.gameObject.SetActive(true);
            //隐藏循环动画
            LoadingContainer.SetActive(false);
        }
        else //在绑定流程中
        {
            //检测是否绑定Facebook成功
            if (facebookConnectPanel.isActiveAndEnabled)
            {
                //检测Facebook是否已经登录绑定成功
                if (FB.IsLoggedIn)
                {
                    // The avatar is refreshed before the panel is marked Success, so it can switch
                    // from the local sprite to the Facebook picture.
                    topleftAvatar.RefreshAvatarSp();
                    facebookConnectPanel.State = ConectFacebookState.Success;
                }
                else
                {
                    facebookConnectPanel.State = ConectFacebookState.Failed;
                }
            }
            //检测是否是绑定微信流程进来的
            if (wechatConnectPanel.isActiveAndEnabled)
            {
                //如果本地已经标志微信登录成功
                if (Helper.SV().isWechatLogin)
                {
                    // Same check as for Facebook but against the stored WeChat login flag; the two
                    // panels are tested independently, so each open panel gets its own result.
                    topleftAvatar.RefreshAvatarSp();
                    wechatConnectPanel.State = ConectFacebookState.Success;
                }
                else
                {
                    wechatConnectPanel.State = ConectFacebookState.Failed;
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnDisable()
    {
        // Removes the handlers added in Init so that login events raised after this screen is
        // disabled do not touch its UI.
        Helper.GS().facebookLoginCompleteAct -= FacebookOrWechatLoginHandler;
        Helper.SM().wechatLoginCompleteAct -= FacebookOrWechatLoginHandler;
    }

    public void FacebookBtnClick()
    {
        // The panel opens in the Connecting state; its Success or Failed state is set later by
        // FacebookOrWechatLoginHandler when the login-complete event arrives with isFirstInit
        // already false.
        Helper.GD().gameSparkManager.FacebookConnect_bttn();
        facebookConnectPanel.State = ConectFacebookState.Connecting;
        facebookConnectPanel.gameObject.SetActive(true);
    }

    public void WechatBtnClick()
    {
        // Same flow as FacebookBtnClick, using the WeChat auth request and the WeChat panel.
        Helper.SM().WechatAuth();
        wechatConnectPanel.State = ConectFacebookState.Connecting;
        wechatConnectPanel.gameObject.SetActive(true);
    }

    public void ShareBtnClick()
    {
        // Opens the store listing through the market: URI scheme.
        string url = "market://details?id=com.talrezo.BallMatchQuest";
        Application.OpenURL(url);
    }

    public void PlayBtnClick()
    {
        // Normally loads the map. When isJumpToGamePlay is set, the flag is cleared and level 1 is
        // loaded directly, so the direct jump happens only once.
        if (!Helper.GD().isJumpToGamePlay)
        {
            Ricimi.Transition.LoadLevel("Map", 0.5f);
        }
        else
        {
            Helper.GD().isJumpToGamePlay = false;
            Helper.GD().SelectedLevelNum = 1;
            Ricimi.Transition.LoadLevel("GamePlay", 0.5f);
        }

    }


}
