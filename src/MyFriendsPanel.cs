/*
 * Switches the friends screen between three views (my friends, suggestions, search) from toggle
 * callbacks. It opens on search when Helper.GD().isAddFriendFromClipBoard is set, and on my
 * friends otherwise. While the panel is enabled, it turns the level map's clicks off through
 * Helper.GD().setLevelMapClickEnableAct, and turns them back on when disabled.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MyFriendsPanel : MonoBehaviour
{

    /// <summary>
    /// Current tab, 1 to 3. SwitchIndex ignores a request for the tab already shown, so a starting
    /// value of 0 lets the first call from Start run.
    /// </summary>
    public int toggleIndex;

    public GameObject searchFriendView;
    public GameObject myfriendsView;
    public GameObject suggestfriendsView;

    public Text[] toggleLabelArr;

    // Use this for initialization
    void Start()
    {
        if (Helper.GD().isAddFriendFromClipBoard)
        {
            SwitchIndex(3);
        }
        else
        {
            SwitchIndex(1);
        }
    }




    private void OnEnable()
    {
        if (Helper.GD().setLevelMapClickEnableAct != null)
        {
            Helper.GD().setLevelMapClickEnableAct(false);
        }
    }


    private void OnDisable()
    {
        if (Helper.GD().setLevelMapClickEnableAct != null)
        {
            Helper.GD().setLevelMapClickEnableAct(true);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Call back
    /// </summary>
    /// <param name="toggleBtn"></param>
    public void ToggleBtnValueChange(Toggle toggleBtn)
    {
        if (toggleBtn.isOn)
        {
            // Toggle objects must be named "1", "2" or "3"; int.Parse throws on any other name.
            int tabIndex = int.Parse(toggleBtn.name);
            SwitchIndex(tabIndex);
        }
    }

    private void SwitchIndex(int index)
    {
        // Every label is reset to scale 1 and every view hidden first, so only one view and one
        // enlarged label (1.05) remain. The label index is the tab number minus one, e.g. tab 2
        // uses label 1. An index outside 1 to 3 leaves all views hidden.
        if (index != toggleIndex)
        {
            toggleLabelArr[0].transform.localScale = new Vector3(1.0f, 1.0f);
            toggleLabelArr[1].transform.localScale = new Vector3(1.0f, 1.0f);
            toggleLabelArr[2].transform.localScale = new Vector3(1.0f, 1.0f);
            searchFriendView.gameObject.SetActive(false);
            myfriendsView.gameObject.SetActive(false);
            suggestfriendsView.gameObject.SetActive(false);

            toggleIndex = index;

            switch (toggleIndex)
            {
                case 1:
                    myfriendsView.gameObject.SetActive(true);
                    toggleLabelArr[0].transform.localScale = new Vector3(1.05f, 1.05f);
                    break;
                case 2:
                    toggleLabelArr[1].transform.localScale = new Vector3(1.05f, 1.05f);
                    suggestfriendsView.gameObject.SetActive(true);
                    break;
                case 3:
                    toggleLabelArr[2].transform.localScale = new Vector3(1.05f, 1.05f);
                    searchFriendView.gameObject.SetActive(true);
                    break;
            }
        }
    }
}
