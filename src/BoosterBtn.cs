/*
 * Keeps a booster button in step with the stored count for its boosterType: RefreshState runs once
 * in Start and again on each boosterNumChangeAct event until the button is destroyed. A count of
 * -1 locks and hides the button, 0 shows a plus sign, and any higher count shows the number.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoosterBtn : MonoBehaviour {

    public Image itemImg;
    public Text itemNumTx;
    public GameObject itemLock;
    public GameObject plusSign;
    public GameObject amount;

    public BoosterType boosterType;
    public bool isLock;
    public bool isUsing;

    private Sprite oldBgImageSP;
	// Use this for initialization
	void Start () {
        RefreshState();
        Helper.GD().boosterNumChangeAct += RefreshState;
	}
    void OnDestroy()
    {
        // Unsubscribing keeps the event from calling into a destroyed button.
        Helper.GD().boosterNumChangeAct -= RefreshState;
    }
    void RefreshState()
    {
        //---refresh lock state
        int num = Helper.GD().GetBoosterNumByType(boosterType);
        itemNumTx.text = num.ToString();
        // -1 marks a locked booster and deactivates the whole object; values below -1 match
        // neither branch.
        if(num == -1)
        {
            this.isLock = true;
            this.itemLock.SetActive(true);
            this.amount.SetActive(false);
            this.gameObject.SetActive(false);
        }
        else if(num >= 0)
        {
            this.gameObject.SetActive(true);
            //fix...small image horizon layout bug
            this.transform.parent.GetComponent<HorizontalLayoutGroup>().enabled = false;
            this.transform.parent.GetComponent<HorizontalLayoutGroup>().enabled = true;

            this.isLock = false;
            this.itemLock.SetActive(false);
            this.amount.SetActive(true);
            if (num == 0)
            {
                this.plusSign.SetActive(true);
                this.itemNumTx.gameObject.SetActive(false);
            }else
            {
                this.plusSign.SetActive(false);
                this.itemNumTx.gameObject.SetActive(true);
            }

        }
    }
	// Update is called once per frame
	void Update () {
		
	}
}
