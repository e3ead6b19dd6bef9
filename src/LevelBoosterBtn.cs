/*
 * Booster toggle button driven by the booster count kept in GameData. While enabled, it listens to
 * GameData's count and check events and redraws. A negative count shows the lock bubble, zero
 * shows a plus sign, and a positive count shows the number and a checkbox. A click opens the lock
 * panel, opens the buy panel or flips the check, matching those three cases.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelBoosterBtn : MonoBehaviour {

    public BoosterType bType;
    public GameObject checkBox;
    public GameObject checkMark;
    public GameObject amout;
    public GameObject bubble;
    public GameObject plusSign;

    bool isCheck = false;

    void Start () {
		
	}

    public bool IsCheck
    {
        get
        {
            return isCheck;
        }
        set
        {
            // Writes through to GameData, so the checked state is shared rather than held only by
            // this button.
            isCheck = value;
            Helper.GD().SetBoosterIsCheckByType(bType, value);
        }
    }


    private void OnEnable()
    {
        RefreshState();
        RefreshCheckState();
        Helper.GD().boosterNumChangeAct += RefreshState;
        Helper.GD().boosterIsCheckChangeAct += RefreshCheckState;
    }

    private void OnDisable()
    {
        Helper.GD().boosterNumChangeAct -= RefreshState;
        Helper.GD().boosterIsCheckChangeAct -= RefreshCheckState;
    }

    private void RefreshState()
    {
        // Everything is hidden first, so only the parts for the current count end up visible.
        bubble.SetActive(false);
        checkBox.SetActive(false);
        amout.SetActive(false);
        plusSign.SetActive(false);
        amout.transform.Find("Text").gameObject.SetActive(false);
        var num = Helper.GD().GetBoosterNumByType(bType);
        if (num < 0)
        {
            bubble.SetActive(true);
        }
        else if (num == 0)
        {
            amout.SetActive(true);
            plusSign.SetActive(true);
        }
        else
        {
            amout.SetActive(true);
            amout.transform.Find("Text").gameObject.SetActive(true);
            amout.transform.Find("Text").GetComponent<Text>().text = num.ToString();
            checkBox.SetActive(true);
        }
    }

    public void BoosterBtnClick()
    {
        var num = Helper.GD().GetBoosterNumByType(bType);
        if (num < 0)
        {
            if (Helper.GD().showBoosterLockPanelCommand != null)
            {
                Helper.GD().showBoosterLockPanelCommand(bType);
            }
        }else if (num == 0)
        {
            if (Helper.GD().showBuyBoosterPanelCommand != null)
            {
                Helper.GD().showBuyBoosterPanelCommand(bType);
            }
        }
        else
        {
            IsCheck = !isCheck;
        }
    }

    private void RefreshCheckState()
    {
        isCheck = Helper.GD().GetBoosterIsCheckByType(bType);
        checkMark.SetActive(isCheck);
    }

    // Update is called once per frame
    void Update () {
		
	}
}
