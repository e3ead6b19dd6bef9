/*
 * Holds UI references for one search-result row: avatar, texts, tick and add-friend button. It has
 * no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using GameSparks.Api.Responses;

public class SearchResultFrame : MonoBehaviour
{

    public Image avatarImg;
    public Text nameTx;
    public Text totalStarsTx;
    public Text countryTx;
    public Text levelTx;
    public GameObject tick;
    public GameObject addFriendBtn;

}
