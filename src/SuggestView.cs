/*
 * Fills a scrolling list of suggested friends and sends friend requests for the ones the player
 * ticks. Each time the view is enabled, the old rows are destroyed and a new list is requested.
 * The success callback builds one SuggestFriendCell per entry, skipping the player's own id. The
 * check-all toggle copies its state to every row, and the add button joins the ticked rows' ids
 * into one comma-separated string for a single request.
 */
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



public class SuggestView : MonoBehaviour
{
    public SuggestFriendCell suggestCellPrefabs;

    List<SuggestFriendCell> suggestCellList;


    public GameObject scrollViewContainer;

    public Toggle checkAllToggle;

    public GameObject loadingIcon;

    /// <summary>
    /// Guards against a second request while one is outstanding: re-enabling the view mid-request
    /// keeps the rows that are arriving instead of starting over.
    /// </summary>
    private bool isRequestingData = false;

    private void OnEnable()
    {
        if (!isRequestingData)
        {
            if (suggestCellList != null)
            {
                foreach (SuggestFriendCell friendCell in suggestCellList)
                {
                    // Rows from the previous enable are destroyed before the new request, so old
                    // and new entries are not shown together.
                    Destroy(friendCell.gameObject);
                }
            }

            isRequestingData = true;
            loadingIcon.SetActive(true);
            suggestCellList = new List<SuggestFriendCell>();
            Action<List<object>> success = (List<object> dataList) =>
            {
                foreach (Dictionary<string, object> dataDict in dataList)
                {
                    // The player's own entry is skipped, so they are not suggested to themselves.
                    string playerID = Helper.CheckAndGetStr("userId", dataDict);
                    if (!string.Equals(playerID, Helper.SV().userID))
                    {
                       
                        SuggestFriendCell friendCell = Instantiate(suggestCellPrefabs, scrollViewContainer.transform);
                        friendCell.userId = playerID;
                        string displayName = Helper.CheckAndGetStr("displayName", dataDict);
                        string avatarID = string.Empty;
                        string nameString = displayName;
                        // A display name containing Helper.AvatarIDSeparator carries both the
                        // visible name and an avatar id, and both are split out; otherwise the
                        // whole string is the name and avatarID stays empty.
                        if (displayName.Contains(Helper.AvatarIDSeparator))
                        {
                            nameString = Helper.GD().GetPlayerRealLocalName(displayName); 
                            avatarID = Helper.GD().GetPlayerRealLocalAvatarID(displayName); 
                        }
                        friendCell.nameTx.text = nameString;
                        friendCell.levelTx.text = Helper.CheckAndGetStr("level", dataDict);
                        friendCell.starTx.text = Helper.CheckAndGetStr("stars", dataDict);
                        string country = Helper.CheckAndGetStr("country", dataDict);
                        country = Helper.ConverCountryStr(country);
                        friendCell.countryTx.text = country;
                        string avatarIDFromDict = Helper.CheckAndGetStr("AvatarId", dataDict);
                        //本地名字里有头像就优先使用
                        if (avatarID.Length > 0)
                        {
                            avatarIDFromDict = avatarID;
                        }
                        // The avatar id taken from the name wins over the AvatarId field; either
                        // way the string is parsed as an int before Helper.AvatarProcess sets the
                        // image.
                        Helper.AvatarProcess(friendCell.avatarImg, dataDict, int.Parse(avatarIDFromDict));
                        friendCell.gameObject.SetActive(true);
                        suggestCellList.Add(friendCell);
                    }
                }
                // Cleared only after every row is built, which allows a fresh request on the next
                // enable.
                isRequestingData = false;
                loadingIcon.SetActive(false);
            };

            Helper.GS().GetSuggestFriendsList(success);
        }
    }

    public void OnCheckAllToggleValueChange()
    {
        foreach (SuggestFriendCell friendCell in suggestCellList)
        {
            // Rows that already sent a request keep a hidden toggle; its isOn still changes here,
            // but AddFriendsBtnClick ignores hidden toggles.
            friendCell.ToggleButton.isOn = checkAllToggle.isOn;
        }
    }

    public void AddFriendsBtnClick()
    {
        if (suggestCellList != null && suggestCellList.Count > 0)
        {
            string playerIDList = string.Empty;
            foreach (SuggestFriendCell friendCell in suggestCellList)
            {
                // Only ticked rows whose toggle is still visible count. Sending hides the toggle
                // and shows the sent label, so each row is requested at most once per list.
                if (friendCell.ToggleButton.isOn && friendCell.ToggleButton.gameObject.activeSelf)
                {
                    string playerID = "," + friendCell.userId;
                    playerIDList += playerID;

                    friendCell.requestSentTx.gameObject.SetActive(true);
                    friendCell.ToggleButton.gameObject.SetActive(false);
                }
            }
            // Each id was prefixed with a comma: ticked ids a and b give ",a,b", and removing the
            // first character leaves "a,b".
            if (playerIDList.Length > 0)
            {
                //去除第一个逗号
                playerIDList = playerIDList.Remove(0, 1);
                Helper.GS().AddFriendRequst(playerIDList);

                // Told only when a request was sent.
                LocalizedString LS_nofity = "Friend request sent!";
                Helper.GD().showMessageNoticePanelCommand(LS_nofity);
            }
        }
    }

    private void OnDisable()
    {
    }
}
