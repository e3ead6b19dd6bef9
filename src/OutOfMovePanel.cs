/*
 * Popup shown when the player runs out of moves: they can pay coins or share to get extra moves
 * and resume, or give up after a two-click confirmation. Start scales the popup for iPad, shows
 * the continue price and logs a store-open analytics event. OnEnable picks the share button or the
 * paid button, depending on language and whether a share-continue was already used. Both continue
 * paths add continueMoveNum moves, set the play state back to normal and close the popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics.Experimental;
using Ricimi;
using DG.Tweening;
using UnityEngine.Purchasing;



public class OutOfMovePanel : MonoBehaviour {

    public GameObject chatBubble;
    public Text continuePlayPriceTx;

    /// <summary>
    /// The first Give Up click only shows the chat bubble and sets this flag, and the second click
    /// closes the popup. Nothing here clears it, so it stays true for the lifetime of this
    /// component.
    /// </summary>
    private bool isNotFirstClickGiveUp;

    public GameObject shareAndPlayOnBtn;
    public GameObject playOnBtn;

    public void GiveUpBtnClick()
    {
        if (!isNotFirstClickGiveUp)
        {
            chatBubble.SetActive(true);
            isNotFirstClickGiveUp = true;
        }
        else
        {
            GetComponent<Popup>().Close();
            Helper.DW(1, Helper.UC().ShowLevelFailedEffect);
        }
    }

    void Start()
    {

        if (Helper.GD().deviceType == DeviceType.Ipad)
        {
            transform.parent.localScale = new Vector3(0.9f, 0.9f, 0.9f);
            GetComponent<Popup>().m_background.transform.localScale = new Vector3(2, 2, 2);
        }

        
        continuePlayPriceTx.text = Helper.GD().continuePlayPrice.ToString();
        
        AnalyticsEvent.StoreOpened(StoreType.Soft, new Dictionary<string, object> { { "type", "addmove" } });
    }


    void OnEnable()
    {
        
        // The share button appears only for Chinese players who have not yet continued by sharing.
        // A successful share sets isSharePlayOnClose, so from then on the paid button is shown
        // instead.
        if (Helper.GD().isChinese && !Helper.SV().isSharePlayOnClose)
        {
            playOnBtn.SetActive(false);
            shareAndPlayOnBtn.SetActive(true);
        }
        else
        {
            playOnBtn.SetActive(true);
            shareAndPlayOnBtn.SetActive(false);
        }

    }


    public void PlayOnBtnClick()
    {
        
        
        // The check uses >=, so a player with exactly the price can pay. For example, 100 coins at
        // a price of 100 leaves 0 coins.
        if (Helper.GD().GetCoinNum() >= Helper.GD().continuePlayPrice)
        {
            Helper.GD().SetCoinNum(Helper.GD().GetCoinNum() - Helper.GD().continuePlayPrice);

            
            Helper.GD().addCurrentMoveCommand(Helper.GD().continueMoveNum);
            Helper.GD().gamePlayState = GamePlayState.GamePlayNormal;
            GetComponent<Popup>().Close();

            AnalyticsEvent.ItemAcquired(AcquisitionType.Soft, "addmove", 1, "0", 1, "addmove");

        }
        else
        {

            // When coins are short, the buy-coin panel opens through this command only if one has
            // been assigned. Otherwise the click does nothing.
            if (Helper.GD().showBuyCoinPanelCommand != null)
            {
                Helper.GD().showBuyCoinPanelCommand.Invoke();
            }

        }

    }


    public void ShareAndPlayOnBtnClick()
    {
        Helper.SM().ShareCoinShopWechatMoment((bool isSucess) =>
        {
            if (isSucess)
            {
                Helper.GD().addCurrentMoveCommand(Helper.GD().continueMoveNum);
                Helper.GD().gamePlayState = GamePlayState.GamePlayNormal;
                GetComponent<Popup>().Close();
                // Setting this flag makes the next OnEnable show the paid button.
                Helper.SV().isSharePlayOnClose = true;

                Helper.GD().showMessageNoticePanelCommand("恭喜你！分享成功！获得了+5步免费继续玩");
            }
            else
            {
                Helper.GD().showMessageNoticePanelCommand("分享失败，请再次尝试！");
            }
        });

    }

}
