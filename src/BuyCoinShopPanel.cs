/*
 * Drives the coin shop panel. Its content stays hidden behind a loading icon until the in-app
 * purchaser reports it is initialized; then it fills price, title and coin-amount labels for six
 * fixed product IDs. A buy button index selects one of those IDs and points the purchaser's
 * success and failure callbacks at this panel. The result popup moves through Connecting, then
 * Success or Failed. On success the matching InAppPurchaseNumber amount is added to the coin total
 * and game data is saved. A share button grants a fixed 50 coins and stays hidden on later opens
 * while the share flag in Helper.SV() is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class BuyCoinShopPanel : MonoBehaviour {

    public GameObject content;

    /// <summary>
    /// Extra offer rows that OnEnable hides each time and MoreOfferBtnClick reveals together.
    /// </summary>
    public GameObject[] hidenItemArr;

    public GameObject moreOfferBtnContainer;

    /// <summary>
    /// Optional hook run from OnDisable; when it is null, nothing is called.
    /// </summary>
    public System.Action disableCallBak;

    /// <summary>
    /// Reused as the purchase status popup: BuyBtnClick opens it in Connecting state, and the
    /// purchase callbacks move it to Success or Failed.
    /// </summary>
    public ConnectFacebookPanel purchaseResultPanel;

    public GameObject loadingIcon;

    /// <summary>
    /// Parallel arrays indexed 0 to 5, each slot matching coin product 1 to 6 in the same order as
    /// the IDs in RefreshState and BuyBtnClick, so each needs at least six entries.
    /// </summary>
    public Text[] priceTxArr;
    public Text[] numberTxArr;
    public Text[] nameTxArr;

    public Text coinTx;

    public Text shareGetCoinTx;
    /// <summary>
    /// Coins granted by the share reward, also shown on shareGetCoinTx as "+ 50".
    /// </summary>
    const int WECHAT_SHARE_COIN_NUM = 50;

    public GameObject wechatShareItem;

    public GameObject coinParticle;

	/// <summary>
	/// Content is hidden and the loading icon is shown until RefreshState runs, because
	/// RefreshState reads prices from Purchaser.m_StoreController.
	/// </summary>
	void Start() {
        content.SetActive(false);
        loadingIcon.SetActive(true);
        if (!Helper.GD().inAppPurchaser.IsInitialized())
        {
            // When the purchaser is not yet initialized, the initialization check and RefreshState
            // are handed to Helper.DE instead of being called here.
            Helper.DE(()=> {
                return Helper.GD().inAppPurchaser.IsInitialized();
            }, RefreshState);
        }
        else
        {
            RefreshState();
        }
        // The share item shows only when GD().isChinese is set and the share reward has not yet
        // been claimed.
        if (Helper.SV().isCoinShopShareToWechat == false && Helper.GD().isChinese)
        {
            wechatShareItem.SetActive(true);
        }
        else
        {
            wechatShareItem.SetActive(false);
        }
        shareGetCoinTx.text = "+ " + WECHAT_SHARE_COIN_NUM;
        UnityEngine.Analytics.Experimental.AnalyticsEvent.StoreOpened(UnityEngine.Analytics.Experimental.StoreType.Premium);
    }

    void RefreshState() {
        // Unity's overloaded == makes this false for a destroyed component, so a call that arrives
        // after the panel is gone leaves its UI untouched.
        if (this != null)
        {
            content.SetActive(true);
            loadingIcon.SetActive(false);
            // Each price label gets the store's localized price string for the product at the same
            // index.
            priceTxArr[0].text = Purchaser.m_StoreController.products.WithID("com.talrezo.coin1").metadata.localizedPriceString;
            priceTxArr[1].text = Purchaser.m_StoreController.products.WithID("com.talrezo.coin2").metadata.localizedPriceString;
            priceTxArr[2].text = Purchaser.m_StoreController.products.WithID("com.talrezo.coin3").metadata.localizedPriceString;
            priceTxArr[3].text = Purchaser.m_StoreController.products.WithID("com.talrezo.coin4").metadata.localizedPriceString;
            priceTxArr[4].text = Purchaser.m_StoreController.products.WithID("com.talrezo.coin5").metadata.localizedPriceString;
            priceTxArr[5].text = Purchaser.m_StoreController.products.WithID("com.talrezo.coin6").metadata.localizedPriceString;

            // Store titles replace the label names only on iOS; on other platforms nameTxArr keeps
            // whatever text it already had.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                nameTxArr[0].text = Purchaser.m_StoreController.products.WithID("com.talrezo.coin1").metadata.localizedTitle;
                nameTxArr[1].text = Purchaser.m_StoreController.products.WithID("com.talrezo.coin2").metadata.localizedTitle;
                nameTxArr[2].text = Purchaser.m_StoreController.products.WithID("com.talrezo.coin3").metadata.localizedTitle;
                nameTxArr[3].text = Purchaser.m_StoreController.products.WithID("com.talrezo.coin4").metadata.localizedTitle;
                nameTxArr[4].text = Purchaser.m_StoreController.products.WithID("com.talrezo.coin5").metadata.localizedTitle;
                nameTxArr[5].text = Purchaser.m_StoreController.products.WithID("com.talrezo.coin6").metadata.localizedTitle;
            }

            // Coin amounts come from the InAppPurchaseNumber constants, written as "+ " followed
            // by the value.
            numberTxArr[0].text = "+ " + InAppPurchaseNumber.Coin1;
            numberTxArr[1].text = "+ " + InAppPurchaseNumber.Coin2;
            numberTxArr[2].text = "+ " + InAppPurchaseNumber.Coin3;
            numberTxArr[3].text = "+ " + InAppPurchaseNumber.Coin4;
            numberTxArr[4].text = "+ " + InAppPurchaseNumber.Coin5;
            numberTxArr[5].text = "+ " + InAppPurchaseNumber.Coin6;
        }
    }

	/// <summary>
	/// Each enable resets the panel to its short form: the more-offers button shows, extra rows
	/// hide, the coin particle is off, and the coin label is reread from Helper.SV().
	/// </summary>
	void OnEnable() {
        moreOfferBtnContainer.gameObject.SetActive(true);
        foreach (GameObject item in hidenItemArr) {
            item.SetActive(false);
        }
        coinParticle.SetActive(false);
        coinTx.text = Helper.SV().coinNum.ToString();     
    }

    void OnDisable() {
        if (disableCallBak != null) {
            disableCallBak();
        }     
    }

    public void MoreOfferBtnClick() {
        foreach (GameObject item in hidenItemArr) {
            item.SetActive(true);
        }
        moreOfferBtnContainer.gameObject.SetActive(false);
        // Shifts the content to y = -254 to make room for the revealed rows; OnEnable hides the
        // rows again but does not reset this position.
        content.transform.localPosition = new Vector2(0, -254);
    }

    public void BuyBtnClick(int index) {
        Debug.Log(index);
        // Any index outside 0 to 5 leaves coinID empty, and the check below then skips the
        // purchase entirely.
        string coinID = string.Empty;
        switch (index) {
            case 0:
                coinID = "com.talrezo.coin1";
                break;
            case 1:
                coinID = "com.talrezo.coin2";
                break;
            case 2:
                coinID = "com.talrezo.coin3";
                break;
            case 3:
                coinID = "com.talrezo.coin4";
                break;
            case 4:
                coinID = "com.talrezo.coin5";
                break;
            case 5:
                coinID = "com.talrezo.coin6";
                break;
        }
        if (!string.Equals(coinID, string.Empty))
        {

            purchaseResultPanel.gameObject.SetActive(true);
            purchaseResultPanel.State = ConectFacebookState.Connecting;
            // The purchaser's callbacks are reassigned on every buy, replacing whatever handlers
            // were set before, so the result reaches this panel.
            Helper.GD().inAppPurchaser.purchaseSucceedAct = BuyProductSucceed;
            Helper.GD().inAppPurchaser.purchaseFailedAct = BuyProductFailed;

            Helper.GD().inAppPurchaser.BuyProductID(coinID);
        }
    }

    public void BuyProductSucceed(string productID)
    {
        purchaseResultPanel.State = ConectFacebookState.Success;
        // An unknown product ID leaves coinNum at 0, so the total is rewritten unchanged while
        // analytics, the label refresh and the sound still run.
        int coinNum = 0;
        switch (productID)
        {
            
            case "com.talrezo.coin1":    
                coinNum = InAppPurchaseNumber.Coin1;
                break;
            case "com.talrezo.coin2":              
                coinNum = InAppPurchaseNumber.Coin2;
                break;
            case "com.talrezo.coin3":            
               coinNum = InAppPurchaseNumber.Coin3;
                break;
            case "com.talrezo.coin4":              
                coinNum = InAppPurchaseNumber.Coin4;
                break;
            case "com.talrezo.coin5":             
                coinNum = InAppPurchaseNumber.Coin5;
                break;
            case "com.talrezo.coin6":
                coinNum = InAppPurchaseNumber.Coin6;
                break;
        }        
        // Adds through GetCoinNum and SetCoinNum. For example, a balance of 120 plus a pack worth
        // 500 is stored as 620.
        Helper.GD().SetCoinNum(Helper.GD().GetCoinNum() + coinNum);
        UnityEngine.Analytics.Experimental.AnalyticsEvent.Custom("iap_purchase", new Dictionary<string, object>
        {
            { "CoinNum", coinNum }
        });
        // The label refresh, the coin particle and the CoinsPop sound are passed to Helper.DW with
        // 0.3f rather than run directly.
        Helper.DW(0.3f, () => {
            coinTx.text = Helper.SV().coinNum.ToString();
            coinParticle.SetActive(true);
            Helper.GD().audioSourcePlayer.PlayWithName("CoinsPop");
        });
        // Game data is saved after every successful purchase, following the coin update.
        Helper.GD().SaveGameData();
    }

    public void BuyProductFailed()
    {
        purchaseResultPanel.State = ConectFacebookState.Failed;
    }

    public void WechatShareBtnClick() {
        // The callback's bool decides the outcome. On success the flag is stored, the item is
        // hidden, a notice is shown and WECHAT_SHARE_COIN_NUM coins are added. On failure only a
        // retry notice is shown.
        Helper.SM().ShareCoinShopWechatMoment((isSucess)=> {
            if (isSucess)
            {
                // Setting this flag is what stops Start from showing the share item again.
                Helper.SV().isCoinShopShareToWechat = isSucess;
                wechatShareItem.SetActive(false);
                Helper.GD().showMessageNoticePanelCommand("恭喜你！分享成功！奖励你"+ WECHAT_SHARE_COIN_NUM+"金币");
                Helper.GD().SetCoinNum(Helper.GD().GetCoinNum() + WECHAT_SHARE_COIN_NUM);
                Helper.DW(0.3f, () => {
                    coinTx.text = Helper.SV().coinNum.ToString();
                    coinParticle.SetActive(true);
                    Helper.GD().audioSourcePlayer.PlayWithName("CoinsPop");
                });

            }
            else
            {
                Helper.GD().showMessageNoticePanelCommand("分享失败，请再次尝试！");
            }
        });
    }

}
