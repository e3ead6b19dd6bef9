/*
 * Builds one message cell per entry in Helper.GD().messageList each time the panel is enabled. The
 * entry's "summary" value picks the cell prefab (AcceptFriend, AddFriends or ReceiveLife), and the
 * entry's "data" dictionary fills it. Each cell gets closures for its buttons. These call
 * Helper.GS() to dismiss the server message or friend, remove the entry from the local list,
 * shrink the cell, destroy it and lower the count in msgNumTx. Created cells are kept in cellList,
 * and OnDisable destroys them, so every enable rebuilds the list from scratch.
 */
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using GameSparks.Core;
using UnityEngine;
using DG.Tweening;
using Facebook.MiniJSON;
using UnityEngine.Networking;

public class MessagePanel : MonoBehaviour
{
    /// <summary>
    /// Parent transform for every instantiated cell; the three prefab fields below are cloned into
    /// it.
    /// </summary>
    public GameObject cellContainer;

    /// <summary>
    /// Shows the number of pending messages. Each cell removal parses this text and writes it back
    /// one lower, so it must hold a plain integer.
    /// </summary>
    public Text msgNumTx;

    public MessageCellFriendRequest friendRequestCell;
    public MessageCellGotAGiftRequest gotGiftRequestCell;
    public MessageCellAddFriendRequest addFrinedCell;

    /// <summary>
    /// Target of the heart that flies in when a life gift is accepted; it is also cloned as that
    /// flying icon, under its own parent.
    /// </summary>
    public Image heartIcon;

    /// <summary>
    /// Every cell created in OnEnable, kept so OnDisable can destroy them; it is replaced with a
    /// new list on each enable.
    /// </summary>
    public List<GameObject> cellList;

    void Start()
    {
        
    }


    public GameObject loadingIcon;

    public void OnEnable()
    {
        cellList = new List<GameObject>();
        // The count is the size of the whole message list, taken before any cell exists.
        msgNumTx.text = Helper.GD().messageList.Count.ToString();

        foreach (var dataUnit in Helper.GD().messageList)
        {
            // The summary selects the cell type below; an entry whose summary matches none of the
            // three cases gets no cell.
            string dataType = dataUnit["summary"].ToString();
            Dictionary<string, object> data = dataUnit["data"] as Dictionary<string, object>;
            // The avatar check below expects an empty string here when AvatarId is absent from
            // data.
            string displayName = Helper.CheckAndGetStr("displayName", data);
            string userId = Helper.CheckAndGetStr("userId", data);
            string iDNumber = Helper.CheckAndGetStr("IDNumber", data);
            string level = Helper.CheckAndGetStr("level", data);
            string country = Helper.CheckAndGetStr("country", data);
            string stars = Helper.CheckAndGetStr("stars", data);
            string avatarId = Helper.CheckAndGetStr("AvatarId", data);
            string messageId = dataUnit["messageId"].ToString();

            // int.Parse throws on an empty string, so a missing avatar id falls back to "0" before
            // it is parsed for Helper.AvatarProcess.
            if (avatarId.Length == 0)
            {

                avatarId = "0";
            }

            Image avatarImg = null;

            switch (dataType)
            {

                case "AcceptFriend":
                    {
                        // AcceptFriend cells are a notice only. The server message is dismissed as
                        // soon as the cell is built, with no callback, so closing it only has to
                        // clean up locally.
                        MessageCellAddFriendRequest acceptFriendCell = Instantiate(addFrinedCell, cellContainer.transform);
                        avatarImg = acceptFriendCell.avatarImg;

                        Helper.GS().DismissMessage(messageId, null);
                        // Close removes the entry from the local list. After 0.2, the cell shrinks
                        // to 0.2 scale over 0.35 seconds; after a second 0.35 wait, it is
                        // destroyed and the count drops by one, e.g. "3" becomes "2".
                        acceptFriendCell.closeAct = () =>
                        {
                            Helper.GD().DeleteMessageData(dataUnit);
                            Helper.DW(0.2f, () =>
                            {
                                // Unity's overloaded null check is also true for a destroyed
                                // object, so this skips the animation if the panel was disabled
                                // and the cell destroyed meanwhile.
                                if (acceptFriendCell != null)
                                {
                                    acceptFriendCell.transform.DOScale(new Vector3(0.2f, 0.2f), 0.35f);
                                    Helper.DW(0.35f, () =>
                                    {
                                        if (acceptFriendCell != null)
                                        {
                                            Destroy(acceptFriendCell.gameObject);
                                            msgNumTx.text = (int.Parse(msgNumTx.text) - 1) + string.Empty;
                                        }
                                    });
                                }
                            });
                        };

                        // A user already in the send record cannot be sent another life from this
                        // cell.
                        if (Helper.SV().friendLifeSendRecordDic.ContainsKey(userId))
                        {
                            acceptFriendCell.sendLifeBtn.SetActive(false);
                        }

                        // Sending a life also closes the cell: closeAct runs first, and the tick
                        // and button changes apply while the cell is still shrinking.
                        acceptFriendCell.sendLifeAct = () =>
                         {

                             acceptFriendCell.closeAct();
                             acceptFriendCell.tick.SetActive(true);
                             acceptFriendCell.sendLifeBtn.SetActive(false);
                             Helper.GD().SendLifeToFriend(userId);

                         };

                        Helper.AvatarProcess(acceptFriendCell.avatarImg, data, int.Parse(avatarId));

                        acceptFriendCell.gameObject.SetActive(true);
                        Helper.DW(0.0f, () =>
                        {
                            // The prefab's text is a format template with a name slot; it is
                            // filled once, on this instance's own copy, inside a Helper.DW
                            // callback given 0.0.
                            acceptFriendCell.desscriptTx.text = string.Format(acceptFriendCell.desscriptTx.text, displayName);
                        });

                        cellList.Add(acceptFriendCell.gameObject);
                        break;
                    }

                case "AddFriends":
                    {
                        // Friend requests stay on the server until the player answers; accepting
                        // and declining use different server calls.
                        MessageCellFriendRequest friendRequestCellInstant = Instantiate(friendRequestCell, cellContainer.transform);

                        friendRequestCellInstant.nameTx.text = displayName;
                        friendRequestCellInstant.userId = userId;
                        friendRequestCellInstant.levelTx.text = level;
                        friendRequestCellInstant.countryTx.text = Helper.ConverCountryStr(country);
                        friendRequestCellInstant.totalStarsTx.text = stars;

                        // Accept dismisses the message and removes the local entry only in the
                        // dismissal callback. The shrink-and-destroy sequence starts right away
                        // without waiting for it.
                        friendRequestCellInstant.acceptAct = () =>
                        {
                            Helper.GS().DismissMessage(messageId, () =>
                            {
                                Helper.GD().DeleteMessageData(dataUnit);
                            });

                            Helper.DW(0.2f, () =>
                            {
                                if (friendRequestCellInstant != null)
                                {
                                    friendRequestCellInstant.transform.DOScale(new Vector3(0.2f, 0.2f), 0.35f);
                                    Helper.DW(0.35f, () =>
                                    {
                                        if (friendRequestCellInstant != null)
                                        {
                                            Destroy(friendRequestCellInstant.gameObject);
                                            msgNumTx.text = (int.Parse(msgNumTx.text) - 1) + string.Empty;

                                        }

                                    });
                                }
                            });
                        };
                        // Decline removes the local entry first, then calls
                        // Helper.GS().DismissFriend with both the message id and the user id. It
                        // then runs the same shrink, destroy and count sequence as accept.
                        friendRequestCellInstant.closeAct = () =>
                        {
                            Helper.GD().DeleteMessageData(dataUnit);
                            Helper.GS().DismissFriend(messageId, userId);

                            Helper.DW(0.2f, () =>
                            {
                                if (friendRequestCellInstant != null)
                                {
                                    friendRequestCellInstant.transform.DOScale(new Vector3(0.2f, 0.2f), 0.35f);
                                    Helper.DW(0.35f, () =>
                                    {
                                        if (friendRequestCellInstant != null)
                                        {
                                            Destroy(friendRequestCellInstant.gameObject);
                                            msgNumTx.text = (int.Parse(msgNumTx.text) - 1) + string.Empty;
                                        }
                                    });
                                }
                            });
                        };

                        Helper.AvatarProcess(friendRequestCellInstant.avatarImg, data, int.Parse(avatarId));

                        friendRequestCellInstant.gameObject.SetActive(true);
                        cellList.Add(friendRequestCellInstant.gameObject);
                        break;
                    }



                case "ReceiveLife":
                    {
                        // A received life needs an accept before anything changes; the message is
                        // only dismissed when accept is pressed or the cell is closed.
                        MessageCellGotAGiftRequest gotAgiftRequestCellInstant = Instantiate(gotGiftRequestCell, cellContainer.transform);

                        Helper.DW(0.0f, () =>
                        {
                            gotAgiftRequestCellInstant.descriptTx.text = string.Format(gotAgiftRequestCellInstant.descriptTx.text, displayName);
                        });


                        Helper.AvatarProcess(gotAgiftRequestCellInstant.avatarImg, data, int.Parse(avatarId));

                        gotAgiftRequestCellInstant.gameObject.SetActive(true);
                        // Accept shows the cell's spinner and hides its button, then passes
                        // acceptAct as the callback of DismissMessage. The life is granted only
                        // after that call reports back.
                        gotAgiftRequestCellInstant.acceptClickAct = () =>
                        {
                            gotAgiftRequestCellInstant.loadingIcon.SetActive(true);
                            gotAgiftRequestCellInstant.acceptBtn.SetActive(false);

                            System.Action acceptAct = () =>
                            {
                                // friendLifeReceiveRecordDic keeps one life per sender. A gift
                                // from a user already recorded skips the heart and the LifeNum
                                // increase, but the cell still goes on to its next state.
                                if (!Helper.SV().friendLifeReceiveRecordDic.ContainsKey(userId))
                                {
                                    Helper.SV().friendLifeReceiveRecordDic[userId] = true;

                                    // The flying heart gets its own Canvas with override sorting
                                    // on the UI layer at order 8, so it draws over the panel while
                                    // it moves.
                                    Image lifeIcon = Instantiate(heartIcon, heartIcon.transform.parent);
                                    Canvas iconCanvas = lifeIcon.gameObject.AddComponent<Canvas>();
                                    iconCanvas.overrideSorting = true;
                                    iconCanvas.sortingLayerName = "UI";
                                    iconCanvas.sortingOrder = 8;

                                    lifeIcon.gameObject.SetActive(true);
                                    // The heart starts at the accept button and moves to the heart
                                    // icon over 0.6 seconds with OutQuint easing. The callback
                                    // given the same 0.6 destroys it and adds the life.
                                    lifeIcon.transform.position = gotAgiftRequestCellInstant.acceptBtn.transform.position;
                                    lifeIcon.transform.DOMove(heartIcon.transform.position, 0.6f).SetEase(Ease.OutQuint);
                                    Helper.DW(0.6f, () =>
                                    {
                                        if (lifeIcon != null)
                                        {
                                            Destroy(lifeIcon.gameObject);
                                        }
                                        Helper.GD().LifeNum++;

                                    });
                                }

                                gotAgiftRequestCellInstant.loadingIcon.SetActive(false);
                                // If a life was already sent to this user, the cell ticks and
                                // closes. Otherwise it switches to the send-back state, with the
                                // return text filled from displayName.
                                if (Helper.SV().friendLifeSendRecordDic.ContainsKey(userId))
                                {
                                    gotAgiftRequestCellInstant.tick.SetActive(true);
                                    gotAgiftRequestCellInstant.closeAct();
                                }
                                else
                                {
                                    Helper.DW(0.0f, () =>
                                    {
                                        gotAgiftRequestCellInstant.lifeInReturnDescriptTx.text = string.Format(gotAgiftRequestCellInstant.lifeInReturnDescriptTx.text, displayName);
                                    });

                                    gotAgiftRequestCellInstant.sendBackBtn.SetActive(true);
                                    gotAgiftRequestCellInstant.receiveGiftTxs.SetActive(false);
                                    gotAgiftRequestCellInstant.lifeInReturnTxs.SetActive(true);
                                }
                                // The local entry is removed here in both branches.
                                Helper.GD().DeleteMessageData(dataUnit);

                            };

                            Helper.GS().DismissMessage(messageId, acceptAct);
                        };
                        // Close is used by the branch above and by send-back. It removes the
                        // entry, dismisses the message with no callback, then shrinks, destroys
                        // and decrements the count as the other cells do.
                        gotAgiftRequestCellInstant.closeAct = () =>
                        {
                            Helper.GD().DeleteMessageData(dataUnit);
                            Helper.GS().DismissMessage(messageId, null);

                            Helper.DW(0.2f, () =>
                            {
                                if (gotAgiftRequestCellInstant != null)
                                {
                                    gotAgiftRequestCellInstant.transform.DOScale(new Vector3(0.2f, 0.2f), 0.35f);
                                    Helper.DW(0.35f, () =>
                                    {
                                        if (gotAgiftRequestCellInstant != null)
                                        {
                                            Destroy(gotAgiftRequestCellInstant.gameObject);
                                            msgNumTx.text = (int.Parse(msgNumTx.text) - 1) + string.Empty;
                                        }
                                    });
                                }
                            });
                        };
                        // Send-back sends the life, shows the tick, hides its own button and
                        // closes the cell.
                        gotAgiftRequestCellInstant.sendBackClickAct = () =>
                        {
                            Helper.GD().SendLifeToFriend(userId);
                            gotAgiftRequestCellInstant.tick.SetActive(true);
                            gotAgiftRequestCellInstant.sendBackBtn.SetActive(false);
                            gotAgiftRequestCellInstant.closeAct();
                        };
                        cellList.Add(gotAgiftRequestCellInstant.gameObject);
                        break;
                    }
            }
        }

    }

    /// <summary>
    /// Destroys every cell built in OnEnable so the next enable starts from an empty container; the
    /// entries in messageList are not touched here.
    /// </summary>
    private void OnDisable()
    {
        foreach (GameObject obj in cellList)
        {
            Destroy(obj);
        }
    }

    private void AddMessageCell()
    {
        
    }

    void Update()
    {

    }

    public void MoreLifeBtnClick()
    {
    }



}
