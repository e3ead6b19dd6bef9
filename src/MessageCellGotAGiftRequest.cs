/*
 * Gift row whose accept and send-back buttons only invoke the owner-assigned acceptClickAct and
 * sendBackClickAct. Toggling the tick, loading icon and text groups is left to whoever holds these
 * fields, and closeAct is not invoked here.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MessageCellGotAGiftRequest : MonoBehaviour
{
    public Image avatarImg;
    public Text descriptTx;
    public Text lifeInReturnDescriptTx;
    public GameObject acceptBtn;
    public GameObject sendBackBtn;
    public Action acceptClickAct;
    public Action sendBackClickAct;
    public Action closeAct;
    public GameObject tick;
    public GameObject receiveGiftTxs;
    public GameObject lifeInReturnTxs;
    public GameObject loadingIcon;

    
    public void AcceptBtnClick() {
        if (acceptClickAct != null) {
            acceptClickAct();
        }
    }

    public void SendBackBtnClick() {
        if (sendBackClickAct != null) {
            sendBackClickAct();
        }
    }
}
