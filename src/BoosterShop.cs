/*
 * Runs the coin shop popup for one booster type. Each time it opens it logs a store-opened
 * analytics event, fills name, description and booster images, and writes one row of itemDataArr
 * per shop data unit. BuyBooster(index) logs an acquisition, then either spends coins, adds
 * boosters and closes the popup, or opens the coin shop panel when coins fall short. Disabling it
 * sets the game play state back to normal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Analytics.Experimental;
using I2.Loc;

public class BoosterShop : MonoBehaviour {

    public Text itemNameTx;
    public Text itemDesTx;

    //---会BoosterType有一一对应
    public BoosterType bType;
    public ArrayText[] itemDataArr;
    public Image[] boosterSPArr;

    private ArrayIntInt boosterData;

    public BuyCoinShopPanel coinShopPanel;

	// Use this for initialization
	void Start () {

        
    }
    private void OnEnable()
    {

        AnalyticsEvent.StoreOpened(StoreType.Soft, new Dictionary<string, object> { { "type", "booster" } });

        LocalizedString itemName = Helper.GD().GetBoosterNameByType(bType);
        itemNameTx.text = itemName;

        LocalizedString itemDes = Helper.GD().GetBoosterDescriptionByType(bType);
        itemDesTx.text = itemDes;

        boosterData = Helper.GD().GetBoosterShopDataByType(bType);
        // itemDataArr needs at least as many rows as there are data units.
        int len = boosterData.dataUnit.Length;
        for (int i =0;i< len;i++)
        {
            var unit = boosterData.dataUnit[i];
            int addNumData = unit.data[0];
            int wasNum = unit.data[1];
            int coinNum = unit.data[2];
            var item = itemDataArr[i];
            // Example: a unit {3, 500, 300} shows "x3", former price "500" and cost "300"; a
            // former price of -1 leaves that text unchanged.
            item.data[0].text = "x" + addNumData;
            if(wasNum != -1)
            {
                item.data[1].text = wasNum.ToString();
            }
            item.data[2].text = coinNum.ToString();
        }

        Sprite sp = Helper.GD().GetBoosterSpByType(bType);
        foreach (var item in boosterSPArr)
        {
            item.sprite = sp;
            item.SetNativeSize();
        }
    }

    void OnDisable()
    {
        Helper.GD().gamePlayState = GamePlayState.GamePlayNormal;
    }

    public void BuyBooster(int index)
    {//--------------analysic
        // The event is logged on each call, before the coin check.
        AnalyticsEvent.ItemAcquired(AcquisitionType.Soft, "booster", 1, index.ToString(), 1, "booster");
        var unit = boosterData.dataUnit[index];
        int costNum = unit.data[2];//------cost
        int boosterNum = unit.data[0];//------booster add num

        // Equal coins are enough: 300 coins buys a 300-coin pack and leaves 0.
        if (Helper.SV().coinNum >= costNum)
        {
            Helper.GD().SetCoinNum(Helper.GD().GetCoinNum() - costNum);
            Helper.GD().SetBoosterNumByType(bType, Helper.GD().GetBoosterNumByType(bType) + boosterNum);
            //add event
            if(bType == BoosterType.BoosterType_CatBomb || bType ==BoosterType.BoosterType_CrossBomb || bType == BoosterType.BoosterType_RainbowBomb)
            {
                // The three bomb types also get their check flag set to true.
                Helper.GD().SetBoosterIsCheckByType(bType, true);
            }
            this.GetComponent<Ricimi.Popup>().Close();
        }
        else
        {
            // The coin shop opens with isAddBG set to false on its popup.
            coinShopPanel.GetComponent<Ricimi.Popup>().isAddBG = false;
            coinShopPanel.gameObject.SetActive(true);
        }
    }

	// Update is called once per frame
	void Update () {
		
	}
}
