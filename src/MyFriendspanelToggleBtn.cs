/*
 * Enlarges a tab label while its toggle is on: sorting order 10 and font size 52, otherwise 8 and
 * 45. The label needs a Canvas component, since GetComponent returns null without one.
 */
using UnityEngine;
using UnityEngine.UI;

public class MyFriendspanelToggleBtn : MonoBehaviour
{
    public Text ToggleLabelTx;

    public Image checkMark;



    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// Callback function
    /// </summary>
    /// <param name="btn"></param>
    public void ToggleValueChange(Toggle btn)
    {
        if (btn.isOn)
        {
            ToggleLabelTx.GetComponent<Canvas>().sortingOrder = 10;
            ToggleLabelTx.fontSize = 52;
        }
        else
        {
            ToggleLabelTx.GetComponent<Canvas>().sortingOrder = 8;
            ToggleLabelTx.fontSize = 45;
        }
    }
}
