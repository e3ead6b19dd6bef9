/*
 * Message row that forwards its send-life and ignore clicks to the sendLifeAct and closeAct
 * callbacks its owner assigns, skipping either when it is unset.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MessageCellAddFriendRequest :MonoBehaviour
{
    public Image avatarImg;
    public Text desscriptTx;
    public Action closeAct;
    public Action sendLifeAct;
    public GameObject sendLifeBtn;
    public GameObject tick; 

    public void SendLifeBtnClick() {
        if (sendLifeAct != null) {
            sendLifeAct();
        }
    }

    public void IgnoreBtnClick() {
        Close();
    }

    void Close() {
        if (closeAct != null) {
            closeAct();
        }
    }
}
