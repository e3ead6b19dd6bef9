/*
 * Lets the player find another player by numeric id number and send them a friend request. Start,
 * the search button and the end of an edit all go through SearchUser, which parses the input and
 * passes SearchResult as the callback to Helper.GS().SearchUserByIdNumber. SearchResult fills the
 * result frame and stores the found userId, which AddFriendBtnClick later sends. The result frame
 * and the player's own id frame take turns on screen. searchSwitchIndex remembers whether the
 * field was empty or filled when editing last ended, so an end of edit only acts when that
 * changes.
 */
using System.Collections.Generic;
using DG.Tweening;
using GameSparks.Api.Responses;
using UnityEngine;
using UnityEngine.UI;

public class AddFriendView : MonoBehaviour
{
    public InputField idNumberInputField;
    public Text myIdNumberTx;
    public SearchResultFrame searchResultFrame;
    public GameObject myIdNumberFrame;
    public GameObject enterIdNumberTipLab;
    public GameObject enterIdNumberTipLabCn;

    /// <summary>
    /// 0 when the field was empty at the last end of edit, 1 when it held text; it starts at 0.
    /// </summary>
    private int searchSwitchIndex;
    /// <summary>
    /// userId of the last player found; while it is null, AddFriendBtnClick does nothing.
    /// </summary>
    private string searchResultUserId;

    void Start()
    {
        if (Helper.GD().isChinese)
        {
            enterIdNumberTipLabCn.SetActive(true);
        }
        else
        {
            enterIdNumberTipLab.SetActive(true);
        }
        myIdNumberTx.text = Helper.SV().userIdNumber.ToString();

        // An id number taken from the clipboard is searched at once, and the flag is cleared so
        // the search is not repeated the next time this view starts.
        if (Helper.GD().isAddFriendFromClipBoard)
        {
            idNumberInputField.text = Helper.GD().AddFriendFromClipBoardUserNumber.ToString();
            SearchUser();
            Helper.GD().isAddFriendFromClipBoard = false;
        }
    }

    public void SearchBtnClick()
    {
        SearchUser();
    }

    private void SearchResult(List<object> result)
    {
        if (result.Count > 0)
        {
            // Only the first match is shown; any other entries are ignored.
            var playerData = result[0] as Dictionary<string, object>;

            searchResultFrame.nameTx.text = Helper.CheckAndGetStr("displayName", playerData);

            searchResultFrame.levelTx.text = Helper.CheckAndGetStr("level", playerData);

            var countrySt = Helper.CheckAndGetStr("country", playerData);
            searchResultFrame.countryTx.text = Helper.ConverCountryStr(countrySt);

            var stars = string.Empty;
            stars = Helper.CheckAndGetStr("stars", playerData);
            // Pads to at least two digits, e.g. "7" becomes "07"; longer counts stay as they are.
            stars = stars.PadLeft(2, '0');
            searchResultFrame.totalStarsTx.text = stars;

            var avatarIdStr = Helper.CheckAndGetStr("AvatarId", playerData);
            // A missing AvatarId is treated as avatar 0.
            if (avatarIdStr.Length == 0)
            {
                avatarIdStr = "0";
            }
            var avatarId = int.Parse(avatarIdStr);

            Helper.AvatarProcess(searchResultFrame.avatarImg, playerData, avatarId);

            searchResultUserId = Helper.CheckAndGetStr("userId", playerData);

            // Swaps the own-id frame for the result frame and resets the scale and button state
            // that AddFriendBtnClick changes, so a second search shows a fresh frame.
            myIdNumberFrame.gameObject.SetActive(false);
            searchResultFrame.transform.localScale = new Vector3(1, 1, 1);
            searchResultFrame.addFriendBtn.SetActive(true);
            searchResultFrame.tick.SetActive(false);
            searchResultFrame.addFriendBtn.transform.localScale = new Vector3(1, 1, 1);
            searchResultFrame.gameObject.SetActive(true);
        }
        else
        {
            I2.Loc.LocalizedString sr = "Player Not Found";
            Helper.GD().showMessageNoticePanelCommand(sr);
        }
    }

    public void AddFriendBtnClick()
    {
        if (searchResultUserId != null)
        {
            // Comparing against the player's own userID stops a request being sent to oneself.
            if (!string.Equals(searchResultUserId, Helper.SV().userID))
            {
                Helper.GS().AddFriendRequst(searchResultUserId);
                searchResultFrame.addFriendBtn.SetActive(false);
                searchResultFrame.tick.SetActive(true);
                // The callbacks passed with 0.25 and 0.6 first shrink the result frame, then show
                // the notice and bring back the own-id frame. Each one checks this.Equals(null)
                // first; for a Unity object that is true once it has been destroyed, so a closed
                // view is never touched.
                Helper.DW(0.25f, () =>
                {
                    if (this.Equals(null) == false)
                    {
                        searchResultFrame.transform.DOScale(new Vector3(0.1f, 0.1f), 0.35f);
                    }
                });

                Helper.DW(0.6f, () =>
                {
                    if (this.Equals(null) == false)
                    {
                        I2.Loc.LocalizedString sr = "Friend request sent!";
                        Helper.GD().showMessageNoticePanelCommand(sr);
                        myIdNumberFrame.gameObject.SetActive(true);
                        searchResultFrame.gameObject.SetActive(false);
                    }
                });
            }
            else
            {
                I2.Loc.LocalizedString sr = "You can't add self as friend";
                Helper.GD().showMessageNoticePanelCommand(sr);
            }
        }
    }

    private void SearchUser()
    {
        var idnumber = 0;
        // Empty or non-numeric text runs no search and shows no message, and the frames stay as
        // they are.
        if (int.TryParse(idNumberInputField.text, out idnumber))
        {
            Helper.GS().SearchUserByIdNumber(idnumber, SearchResult);
        }
    }

    /// <summary>
    /// Shows the tip for the current language only while the field is empty.
    /// </summary>
    public void NumberIdInputTxOnValueChange()
    {
        if (idNumberInputField.text.Length == 0)
        {
            if (Helper.GD().isChinese)
            {
                enterIdNumberTipLabCn.SetActive(true);
            }
            else
            {
                enterIdNumberTipLab.SetActive(true);
            }
        }
        else
        {
            if (Helper.GD().isChinese)
            {
                enterIdNumberTipLabCn.SetActive(false);
            }
            else
            {
                enterIdNumberTipLab.SetActive(false);
            }
        }
    }

    public void NumberIdInputTxOnEndEdit()
    {
        int swith = 0;
        if (idNumberInputField.text.Length == 0)
        {
            swith = 0;
        }
        else
        {
            swith = 1;
        }

        // Acts only when emptiness changes. E.g. the index is 0 and editing ends with "123": swith
        // becomes 1, the index is set to 1 and SearchUser runs. Ending again with other text does
        // not search again, and clearing the field brings back the own-id frame.
        if (swith != searchSwitchIndex)
        {
            searchSwitchIndex = swith;
            switch (searchSwitchIndex)
            {
                case 0:
                    myIdNumberFrame.gameObject.SetActive(true);
                    searchResultFrame.gameObject.SetActive(false);
                    break;
                case 1:
                    SearchUser();
                    break;
            }
        }
    }

    public void CopyMyIdNumberBtnClick()
    {
        // Builds an English or Chinese message with the player's id number and the app name, for
        // others to paste.
        var st = string.Empty;
        if (!Helper.GD().isChinese)
        {
            st = Helper.MyIdNumberIsStrEn() + Helper.SV().userIdNumber + ", you can add me by copy this text and open " + Helper.GetAppName();
        }
        else
        {
            st = Helper.MyIdNumberIsStrCn() + Helper.SV().userIdNumber + "，复制这条消息，打开【" + Helper.GetAppName() + "】就能添加我为好友。";
        }
        UniClipboard.SetText(st);
        I2.Loc.LocalizedString sr = "Copied!";
        Helper.GD().showMessageNoticePanelCommand(sr);
    }
}
