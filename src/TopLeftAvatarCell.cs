/*
 * Shows the player's avatar in a corner cell and, on click, opens the profile panel or the
 * name-change panel. RefreshAvatarSp sets the local avatar at once, then requests the Facebook or
 * WeChat picture, which replaces it when SetAvatarSP is called back. A Facebook login event closes
 * the name-change popup if it is open.
 */
using GameSparks.Api.Responses;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TopLeftAvatarCell : MonoBehaviour
{

    public Image avatarImg;


    public GameObject localNameChangePanel;

    public GameObject facebookProfilePanel;

    /// <summary>
    /// Set once the handler is subscribed, so OnDestroy unsubscribes only what was actually added.
    /// </summary>
    bool isAddListener = false;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(init());
    }

    IEnumerator init()
    {
        // Subscription is deferred until GameData.Instance is non-null.
        yield return new WaitUntil(() => { return GameData.Instance != null; });

        Helper.GS().facebookLoginCompleteAct += FacebookLoginHandler;
        isAddListener = true;
    }

    private void OnDestroy()
    {
        if (isAddListener)
        {
            Helper.GS().facebookLoginCompleteAct -= FacebookLoginHandler;
        }
    }

    void FacebookLoginHandler()
    {
        //如果是本地改名、登录Facebook，关闭改名面板
        if (localNameChangePanel != null && Facebook.Unity.FB.IsLoggedIn)
        {
            if (localNameChangePanel.activeSelf)
            {
                localNameChangePanel.GetComponent<Ricimi.Popup>().Close();
            }
        }
    }

    /// <summary>
    /// 获取头像图片
    /// </summary>
    public void RefreshAvatarSp()
    {
        //先采用本地头像
        SetAvatarSP(Helper.GD().GetAvatarSprite(Helper.SV().avatarID));
        //如果是FB登录
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            Helper.GS().GetFacebookAvatarSP(SetAvatarSP);
        }
        else if (Helper.SV().isWechatLogin)
        {
            Helper.SM().GetWechatAvatarSP(SetAvatarSP, Helper.SV().wechatImgURL);
        }
    }

    void SetAvatarSP(Sprite sp)
    {
        // The callback can arrive after the cell is destroyed or disabled; `this != null` uses
        // Unity's destroyed-object check, and a null sprite leaves the current one in place.
        if (this != null && this.enabled && sp != null)
        {
            avatarImg.sprite = sp;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void StartSceneAvatarBtnClick()
    {
        if (Facebook.Unity.FB.IsLoggedIn || Helper.SV().isWechatLogin)
        {
            facebookProfilePanel.SetActive(true);
        }
        else
        {
            localNameChangePanel.SetActive(true);
        }
    }
}
