/*
 * Friend-request row that passes its accept and ignore clicks on to the owner's acceptAct and
 * closeAct callbacks, skipping either when it is unset.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MessageCellFriendRequest : MonoBehaviour
{
    public Image avatarImg;
    public Text nameTx;
    public Text countryTx;
    public Text totalStarsTx;
    public Text levelTx;
    public Action closeAct;
    public Action acceptAct;
    public GameObject tick;
    public string userId;

    public void AcceptBtnClick(GameObject acceptBtn) {
        // userId must be set before the click; the request is sent first, then the tick replaces
        // the button and acceptAct runs.
        Helper.GS().AcceptFriendRequest(userId);
        tick.SetActive(true);
        acceptBtn.gameObject.SetActive(false);
        if (acceptAct != null) {
            acceptAct();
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
