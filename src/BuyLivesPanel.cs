/*
 * Shows the player's lives and coins and lets them refill lives, buy coins or ask friends for
 * lives. While enabled, it subscribes to the game data's life and coin change events and redraws
 * on each change; OnDisable removes both handlers. Life icons are full for each life held and grey
 * for the rest, with a clock animation on the first empty slot. Update keeps the refill countdown
 * text current. Buying spends LivesFullPrice coins to set lives to the maximum, or opens the coin
 * shop when the balance is short.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using Ricimi;

public class BuyLivesPanel : MonoBehaviour {

    public Text coinTx;

    public Text moreLifeTx;
    public Text nextLifeTimeTx;

    public Image[] livesImgArr;
    public GameObject lifeAnim;
    /// <summary>
    /// Sprites swapped onto livesImgArr: lifePrefab for lives held and lifeGreyPrefab for missing
    /// ones.
    /// </summary>
    public Sprite lifeGreyPrefab;
    public Sprite lifePrefab;

    public Slider noticeSlider;

    public System.Action disableCallBak;

    public Text normalHeadline;
    public Text noMoreLivesHeadline;

    public Text livesIsFullTx;

    public Text priceTx;

    /// <summary>
    /// Optional hook run after a successful full-lives purchase.
    /// </summary>
    public System.Action buySuccessAct;

    public bool isInGameScene;

    public AskPlayerLifePanel askPlayerLifePanel;
    public ConnectFacebookPanel connectFacebookPanel;

	void Start() {
		
	}

    void CoinNumChangeHandler() {
        coinTx.text = Helper.SV().coinNum.ToString();
    }

    /// <summary>
    /// livesImgArr needs at least GameData.MAX_LIFE_NUM entries. For example, with lifeNum 2 and a
    /// maximum of 5, slots 0 and 1 get the full sprite, slot 2 gets grey plus the clock animation,
    /// and slots 3 and 4 get grey only.
    /// </summary>
    void LifeNumChangeHandler() {
        bool foundCoolDownLife = false;
        for (int i = 0; i < GameData.MAX_LIFE_NUM; i++) {
            Image lifeImg = livesImgArr[i];
            if (Helper.SV().lifeNum > i)
            {               
                lifeImg.sprite =lifePrefab;
            }
            else
            {
                if (foundCoolDownLife == false)
                {
                    lifeImg = livesImgArr[i];
                    if (!lifeAnim.activeSelf) {
                        lifeAnim.SetActive(true);     
                    }                  
                    // The clock's position is set through SetClockAnimDelay, so it is read after
                    // the end of the current frame. lifeImg is declared inside the loop, so the
                    // lambda keeps this iteration's slot.
                    StartCoroutine(SetClockAnimDelay(() => {            
                        lifeAnim.transform.position = lifeImg.gameObject.transform.position;
                    }));
     
                    foundCoolDownLife = true;
                }
                lifeImg.sprite = lifeGreyPrefab;

            }
        }
        if (Helper.SV().lifeNum < GameData.MAX_LIFE_NUM)
        {
            moreLifeTx.gameObject.SetActive(true);
            nextLifeTimeTx.gameObject.SetActive(true);
            noticeSlider.gameObject.SetActive(true);
            livesIsFullTx.gameObject.SetActive(false);
        }
        else {
            // When lives are full there is no countdown, so the clock, its texts and the slider are
            // hidden.
            lifeAnim.SetActive(false);
            moreLifeTx.gameObject.SetActive(false);
            nextLifeTimeTx.gameObject.SetActive(false);
           noticeSlider.gameObject.SetActive(false);
            livesIsFullTx.gameObject.SetActive(true);
        }
        // Zero or fewer lives swaps in the no-more-lives headline.
        if (Helper.SV().lifeNum <= 0)
        {
            noMoreLivesHeadline.gameObject.SetActive(true);
            normalHeadline.gameObject.SetActive(false);
        }
        else {
            normalHeadline.gameObject.SetActive(true);
            noMoreLivesHeadline.gameObject.SetActive(false);
        }
    }
    public void AskFacebookFriendsBtnClick() {

        // When not logged in, the connecting popup opens and a login handler is added that removes
        // itself. The friend request is sent either way.
        if (!FB.IsLoggedIn) {
           
            connectFacebookPanel.State = ConectFacebookState.Connecting;
            connectFacebookPanel.gameObject.SetActive(true);
            Helper.GS().facebookLoginCompleteAct += FacebookLoginResultHandler;
        }

        Helper.GS().AskFacebookFriendLife();
    }

    public void AskFriendsBtnClick() {
        askPlayerLifePanel.gameObject.SetActive(true);
    }

    public void FacebookLoginResultHandler() {
        // The handler unsubscribes before anything else, so one subscription yields at most one
        // call.
        Helper.GS().facebookLoginCompleteAct -= FacebookLoginResultHandler;
        // Unity's null check skips a popup that has been destroyed.
        if (connectFacebookPanel != null)
        {
            if (FB.IsLoggedIn)
            {
               connectFacebookPanel.GetComponent<Popup>().Close();
            }
            else {
                connectFacebookPanel.State = ConectFacebookState.Failed;
            }
        }    
    }

    /// <summary>
    /// Waits until the end of the current frame before running act.
    /// </summary>
    IEnumerator SetClockAnimDelay(System.Action act) {
        yield return new WaitForEndOfFrame();
        act();
    }

    /// <summary>
    /// Handlers are subscribed here and removed in OnDisable, so only an enabled panel reacts to
    /// changes. Both are also called once directly to draw the current state.
    /// </summary>
    void OnEnable() {
        Helper.GD().lifeNumChangeAct += LifeNumChangeHandler;
        Helper.GD().coinNumChangeAct += CoinNumChangeHandler;
        LifeNumChangeHandler();
        CoinNumChangeHandler();
        priceTx.text = Helper.GD().LivesFullPrice.ToString();
        UnityEngine.Analytics.Experimental.AnalyticsEvent.StoreOpened(UnityEngine.Analytics.Experimental.StoreType.Soft, new Dictionary<string, object>()
        {
            { "type", "live" }
        });
    }

    void OnDisable() {
        Helper.GD().lifeNumChangeAct -= LifeNumChangeHandler;
        Helper.GD().coinNumChangeAct -= CoinNumChangeHandler;

        if (disableCallBak != null) {
            disableCallBak();           
        }
    }

    public void BuyLivesBtnClick() {

        // A balance below LivesFullPrice opens the coin shop instead. With enough coins but lives
        // already full, nothing happens and no coins are spent.
        if (Helper.GD().GetCoinNum() >= Helper.GD().LivesFullPrice)
        {
            if (Helper.GD().LifeNum < GameData.MAX_LIFE_NUM) {

                Helper.GD().SetCoinNum(Helper.GD().GetCoinNum() - Helper.GD().LivesFullPrice);
                // Lives are set straight to the maximum rather than incremented, whatever the
                // current count.
                Helper.GD().LifeNum = GameData.MAX_LIFE_NUM;

                if (buySuccessAct != null) {
                    buySuccessAct();
                }
                UnityEngine.Analytics.Experimental.AnalyticsEvent.ItemAcquired(UnityEngine.Analytics.Experimental.AcquisitionType.Soft, "live", 1, "0", 1, "live");
            }  
        }
        else
        {
            if (Helper.GD().showBuyCoinPanelCommand!=null)
                Helper.GD().showBuyCoinPanelCommand();
        }
    }

    public void CoinBtnClick()
    {
        if (Helper.GD().showBuyCoinPanelCommand != null)
                Helper.GD().showBuyCoinPanelCommand();
    }
    void Update() {
        if (nextLifeTimeTx.gameObject.activeInHierarchy)
        {
            // Remaining seconds are the refill time minus the truncated elapsed countdown. For
            // example, a refill time of 1800 with 1725.6 elapsed gives 75, shown as 01:15.
            int reloadTime = GameData.LIFE_REFILL_TIME - (int)Helper.SV().liveCountDownTime;
            string timeText = string.Format((reloadTime / 60).ToString()).PadLeft(2, '0') + ":" + string.Format((reloadTime % 60).ToString()).PadLeft(2, '0');
            // The label is reassigned only when the formatted text changes.
            if (!string.Equals(timeText, nextLifeTimeTx.text))
            {
                nextLifeTimeTx.text = timeText;
            }
        }
    }
}
