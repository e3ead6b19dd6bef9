/*
 * One row of the suggested-friends list: UI references that SuggestView fills, plus the suggested
 * player's user id.
 */
using UnityEngine;
using UnityEngine.UI;

public class SuggestFriendCell : MonoBehaviour
{

    public Text nameTx;

    public Text countryTx;

    public Text starTx;

    public Text levelTx;

    public Text requestSentTx;

    public Image avatarImg;

    public Toggle ToggleButton;

    public string userId;
}
