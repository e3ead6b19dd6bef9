/*
 * Fetches the friend list through Helper.GS().GetFriendsList each time the view is enabled and
 * rebuilds one FriendCell per friend, sorted by level from highest to lowest, with ranks from 1.
 * Each cell gets a send-life closure that updates the cell only when Helper.GD().SendLifeToFriend
 * returns true. It also gets a remove closure that confirms in
 * Helper.GD().currentDialogMessagePanel, then reranks, animates the row out and deletes the friend
 * on the server. The player's own row is marked and cannot be removed, nor can friends whose
 * isFacebook is "1".
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class MyFriendsView : MonoBehaviour
{

    public GameObject scrollContent;

    public FriendCell friendCellPrefabs;

    /// <summary>
    /// Cells in display order, each at index rank minus one; the remove handler relies on this to
    /// rerank the cells that follow.
    /// </summary>
    public List<FriendCell> friendCellList;

    /// <summary>
    /// Blocks a second request while one is in flight, so quick enable/disable cycles do not build
    /// two sets of cells.
    /// </summary>
    public bool isRequestingData = false;

    public GameObject loadingIcon;

    private void OnEnable()
    {

        if (!isRequestingData)
        {
            isRequestingData = true;
            loadingIcon.SetActive(true);
            // Old cells are destroyed before the request; the list itself is replaced in
            // RefreshFriendsCell.
            foreach (FriendCell cell in friendCellList)
            {
                Destroy(cell.gameObject);
            }


            Helper.GS().GetFriendsList((friendsList) =>
            {


                RefreshFriendsCell(friendsList);
                loadingIcon.SetActive(false);

                isRequestingData = false;
            });
        }







    }

    private void RefreshFriendsCell(List<Dictionary<string, object>> friendsList)
    {
        friendCellList = new List<FriendCell>();

        // The parameters are swapped, so the order is descending: levels 5, 12, 8 sort to 12, 8,
        // 5. int.Parse throws if a level is not numeric.
        friendsList.Sort((data2, data1) =>
        {
            return int.Parse(data1["level"].ToString()).CompareTo(int.Parse(data2["level"].ToString()));
        });




        // rank is incremented before use, so the first cell gets rank 1.
        int rank = 0;

        foreach (Dictionary<string, object> dataUnit in friendsList)
        {
            rank++;
            FriendCell friendCell = Instantiate(friendCellPrefabs, scrollContent.transform);

            string displayName = Helper.CheckAndGetStr("displayName", dataUnit);
            // Names containing Helper.AvatarIDSeparator are replaced through
            // GetPlayerRealLocalName before display.
            if (displayName.Contains(Helper.AvatarIDSeparator))
            {
                displayName = Helper.GD().GetPlayerRealLocalName(displayName);
            }


            friendCell.nameTx.text = displayName;
            friendCell.levelTx.text = Helper.CheckAndGetStr("level", dataUnit);
            friendCell.starTx.text = Helper.CheckAndGetStr("stars", dataUnit);



            string country = Helper.CheckAndGetStr("country", dataUnit);
            country = Helper.ConverCountryStr(country);
            friendCell.countryTx.text = country;


            friendCell.isFacebook = Helper.CheckAndGetStr("isFacebook", dataUnit);

            friendCell.SetRank(rank);

            string avatarId = Helper.CheckAndGetStr("AvatarId", dataUnit);
            if (avatarId.Length == 0)
            {

                avatarId = "0";
            }

            string userId = Helper.CheckAndGetStr("userId", dataUnit);

            bool isSelf = false;

            if (string.Equals(userId, Helper.SV().userID))
            {
                //self
                friendCell.selfBackground.SetActive(true);
                friendCell.background.SetActive(false);
                friendCell.sentTx.gameObject.SetActive(false);
                friendCell.sendLifeBtn.gameObject.SetActive(false);

                // Random.Range with ints excludes the upper bound, so reward 0, 1 or 2 is shown;
                // rewardArr needs at least three entries.
                int rewardIndex = UnityEngine.Random.Range(0, 3);
                friendCell.rewardArr[rewardIndex].SetActive(true);
                isSelf = true;
            }

            friendCell.isSelf = isSelf;
            Helper.AvatarProcess(friendCell.avatarImg, dataUnit, int.Parse(avatarId));

            // Friends already in the send record show the sent text instead of the button.
            if(Helper.SV().friendLifeSendRecordDic.ContainsKey(userId)){
                friendCell.sendLifeBtn.gameObject.SetActive(false);
                friendCell.sentTx.gameObject.SetActive(true);
            }


            friendCell.sendLifeAct = () =>
            {
                

                if (Helper.GD().SendLifeToFriend(userId))
                {
                    Helper.DW(0.2f, () =>
                            {
                                if (friendCell != null)
                                {
                                    friendCell.sendLifeBtn.gameObject.SetActive(false);
                                    friendCell.sentTx.gameObject.SetActive(true);
                                }
                            });
                }
            };

            friendCell.removeFriendAct = () =>
             {
                 
             

                 if (!isSelf)
                 {
                     // isFacebook is compared as a string; only exactly "1" blocks removal.
                     if (!string.Equals(friendCell.isFacebook, "1"))
                     {
                         
                         // Without a current dialog panel, the remove click does nothing.
                         if(Helper.GD().currentDialogMessagePanel != null){
                            LocalizedString alertTitle = "Alert";
                            Helper.GD().currentDialogMessagePanel.HeadlineTx.text = alertTitle;
                            if(Helper.GD().isChinese){
                                Helper.GD().currentDialogMessagePanel.contentTx.text = "你确定想要删除" + friendCell.nameTx.text + "吗？";
                            }
                            else{
                                Helper.GD().currentDialogMessagePanel.contentTx.text = "Are you sure you want to remove " + friendCell.nameTx.text + " from your friends list?";
                            }
                             
                            Helper.GD().currentDialogMessagePanel.yesBtnClickAct = () =>
                               {

                                   // Ranks are shifted before the entry is removed. Removing index
                                   // 1 of four cells calls SetRank(1), SetRank(2) and SetRank(3)
                                   // on indices 1 to 3, so former ranks 3 and 4 become 2 and 3.
                                   int currentIndex = friendsList.IndexOf(dataUnit);
                                   for (int i = friendsList.Count, m = currentIndex; m < i; m++)
                                   {
                                       friendCellList[m].SetRank(m);
                                   }

                                   friendsList.Remove(dataUnit);
                                   

                                   // The row slides to x -1320 over 0.3 seconds and is destroyed
                                   // in the callback given 0.31, just after the slide ends.
                                   friendCell.cellContainer.transform.DOLocalMoveX(-1320, 0.3f);
                                   Helper.DW(0.31f, () =>
                                   {
                                       if (friendCell != null)
                                       {

                                           Destroy(friendCell.gameObject);
                                       }

                                   });
                                   Helper.GS().DeleteFriendRequest(userId);
                                   friendCellList.Remove(friendCell);
                               };

                            Helper.GD().currentDialogMessagePanel.yesBtn.SetActive(true);
                            Helper.GD().currentDialogMessagePanel.noBtn.SetActive(true);

                            Helper.GD().currentDialogMessagePanel.gameObject.SetActive(true);
                         }

                     }
                     else
                     {
                         LocalizedString cannotRemoveMsg = "You can't remove Facebook friend";
                         Helper.GD().showMessageNoticePanelCommand((string)cannotRemoveMsg);
                     }

                 }
                 else
                 {
                     Helper.GD().showMessageNoticePanelCommand("You can't remove yourself");
                 }
                 
                 
             };
            friendCell.gameObject.SetActive(true);


            friendCellList.Add(friendCell);
        }
    }
    private void OnDisable()
    {


        // Resets the scroll content to y 785.5, keeping x, so the list starts from that position
        // the next time it is shown.
        scrollContent.transform.localPosition = new Vector3(scrollContent.transform.localPosition.x, 785.5f);
    }

    // Use this for initialization
    void Start()
    {

    }



}
