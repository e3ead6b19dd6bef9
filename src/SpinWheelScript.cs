/*
 * Runs a daily prize wheel. Spin hides the buttons and starts DoSpin, which picks one of eight
 * slots at random and turns this transform to that slot's angle along AnimationCurve, ticking
 * every 30 degrees. It then grants the slot's booster and shows the prize panel. OnEnable locks
 * the wheel behind 60 collected stars, ClaimPrizeBtnClick shows the come-back tip, and
 * CloseBtnClick closes the popups and re-enables level map clicks. m_spinning blocks further spins
 * once one starts, and isClaimPrize tells CloseBtnClick to close the prize popup as well.
 */
using Ricimi;
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Analytics.Experimental;
using UnityEngine.UI;

public class SpinWheelScript : MonoBehaviour
{
    public AnimationCurve AnimationCurve;
    public Image[] ItemsImgArr;
    public GameObject claimPrizeBtn;
    public GameObject prizeItem;
    public Image prizeImage;
    public Text tipTx;
    public Text spinWheelTx;
    public GameObject closeBtn;
    public Popup bgPop;
    public GameObject spinWheelObj;
    public Sprite goldenCoinSP;
    public GameObject spinBtn;

    bool m_spinning;
    bool isClaimPrize;

    public void Spin(GameObject btn)
    {
        if (!m_spinning)
        {
            btn.SetActive(false);
            StartCoroutine(DoSpin());
            tipTx.gameObject.SetActive(false);
            spinWheelTx.gameObject.SetActive(false);
            closeBtn.SetActive(false);
        }
    }

    IEnumerator DoSpin()
    {
        m_spinning = true;
        float timer = 0.0f;
        float startAngle = this.transform.eulerAngles.z;
        // With int bounds Random.Range excludes the upper bound, so the index is 0 to 7.
        int getItemIndex = UnityEngine.Random.Range(0, 8);
        float itemAngle = 0;
        int boosterDataIndex = -1;
        // Each slot maps to a target wheel angle in degrees and an index into the booster sprite
        // and name arrays, which is also cast to BoosterType.
        switch (getItemIndex)
        {
            case 0:
                itemAngle = 0;
                boosterDataIndex = 3;
                break;
            case 1:
                itemAngle = 39;
                boosterDataIndex = 4;
                break;
            case 2:
                itemAngle = 87;
                boosterDataIndex = 0;
                break;
            case 3:
                itemAngle = 128;
                boosterDataIndex = 5;
                break;
            case 4:
                itemAngle = 173;
                boosterDataIndex = 1;
                break;
            case 5:
                itemAngle = 220;
                boosterDataIndex = 6;
                break;
            case 6:
                itemAngle = 267;
                boosterDataIndex = 2;
                break;
            case 7:
                itemAngle = 311;
                boosterDataIndex = 7;
                break;
        }

        Helper.GD().audioSourcePlayer.PlayWithName("spin");

        // The wheel turns one full turn plus the gap to the target, e.g. start 40 and target 128
        // give 128 + 360 - 40 = 448 degrees, ending at 488, which equals 128 modulo 360.
        float maxAngle = itemAngle + 360 - startAngle;//最大旋转角度
        // Curve time grows with distance at 135 degrees per second, e.g. 448 degrees take about
        // 3.3 seconds.
        float time = maxAngle / (135);//计算时间

        float lastSoundAngel = 0;

        while (timer < time)
        {
            // The curve value at the elapsed fraction times maxAngle gives the rotation so far;
            // the snap after the loop sets the exact final angle whatever the curve's last value.
            float angle = AnimationCurve.Evaluate(timer / time) * maxAngle;
            float newAngels = angle + startAngle;
            this.transform.eulerAngles = new Vector3(0, 0, newAngels);

            // A tick plays each time the wheel has turned more than 30 degrees since the last
            // tick.
            if (angle - lastSoundAngel > 30)
            {
                lastSoundAngel = angle;
                Helper.GD().audioSourcePlayer.PlayWithName("spin");
            }

            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        Helper.GD().audioSourcePlayer.PlayWithName("spinReward");

        this.transform.eulerAngles = new Vector3(0, 0, maxAngle + startAngle);

        prizeItem.SetActive(true);
        prizeItem.GetComponent<Popup>().m_background.transform.localScale = new Vector3(2, 2);

        bgPop.m_background.SetActive(false);
        tipTx.gameObject.SetActive(false);
        claimPrizeBtn.SetActive(true);


        Sprite getItemSp = null;
        string getItemName = String.Empty;
        if (boosterDataIndex != -1)
        {//获取物品ID
            getItemSp = Helper.GD().boosterSpArr[boosterDataIndex];
            LocalizedString itemNameStr = Helper.GD().boosterNameStrArr[boosterDataIndex];
            getItemName = itemNameStr;
            BoosterType type = (BoosterType)boosterDataIndex;//转成类型

            // A stored count of -1 or less is treated as none and reset to 0 before one is added.
            if (Helper.GD().GetBoosterNumByType(type) <= -1)//如果小于-1 即没有这个道具
            {
                Helper.GD().SetBoosterNumByType(type, 0);//给它设置0个道具
            }
            Helper.GD().SetBoosterNumByType(type, Helper.GD().GetBoosterNumByType(type) + 1);//设置道具个数
        }
        else
        {//加10个金币
            getItemSp = goldenCoinSP;
            getItemName = "Golden Coin X 10";
            Helper.GD().SetCoinNum(Helper.GD().GetCoinNum() + 10);
        }
        prizeImage.sprite = getItemSp;
        prizeImage.SetNativeSize();
        spinWheelTx.text = getItemName;//道具名称
        spinWheelTx.gameObject.SetActive(true);
        // Marks today's spin as used.
        Helper.GD().isSpinWheelEnable = false;//以获取转盘道具
    }

    /// <summary>
    /// The whole wheel object is destroyed 0.8 seconds after this component is disabled.
    /// </summary>
    public void OnDisable()
    {
        Helper.DW(0.8f, () =>
        {
            Destroy(spinWheelObj);//移除SpinWheel
        });
    }

    public void OnEnable()
    {
        Helper.GD().audioSourcePlayer.PlayWithName("SpinWheelEnter");

        Helper.DW(0, () =>
        {
            // Below 60 collected stars the spin and claim buttons are hidden and only the tip and
            // close button stay visible.
            if (Helper.GD().GetCurrentGetedStarNum() < 60)
            {
                claimPrizeBtn.SetActive(false);
                spinBtn.SetActive(false);
                closeBtn.SetActive(true);

                LocalizedString tipStr = "You need to get 60 stars to unlock daily spin";
                tipTx.text = tipStr;
                tipTx.fontSize = 50;
                tipTx.gameObject.SetActive(true);
                tipTx.transform.localPosition = new Vector2(0, 65);

                // Gives an object its own canvas with override sorting on the UI layer, so the
                // background (order 9) sits under the tip and close button (order 10). The close
                // button also gets a GraphicRaycaster so it still takes clicks.
                Action<int, Canvas> AddCanvasAct = (int orderNum, Canvas cav) =>
                {
                    cav.overrideSorting = true;
                    cav.sortingLayerName = "UI";
                    cav.sortingOrder = orderNum;
                };

                Canvas tempCV = bgPop.m_background.AddComponent<Canvas>();
                AddCanvasAct(9, tempCV);

                tempCV = tipTx.gameObject.AddComponent<Canvas>();
                AddCanvasAct(10, tempCV);

                tempCV = closeBtn.AddComponent<Canvas>();
                AddCanvasAct(10, tempCV);

            
                closeBtn.AddComponent<GraphicRaycaster>();
                spinWheelTx.gameObject.SetActive(false);
                // Set here too, so CloseBtnClick also closes the prize popup.
                isClaimPrize = true;
            }
        });
    }

    public void ClaimPrizeBtnClick()
    {
        claimPrizeBtn.SetActive(false);
        closeBtn.SetActive(true);

        LocalizedString tipStr = "Come back later for another spin!";
        tipTx.text = tipStr;
        tipTx.fontSize = 60;
        tipTx.gameObject.SetActive(true);
        tipTx.transform.localPosition = new Vector2(0, 65);
        prizeItem.SetActive(false);
        spinWheelTx.gameObject.SetActive(false);
        isClaimPrize = true;
        // Reports the claim as a custom analytics event with no parameters.
        AnalyticsEvent.Custom("ClaimSpinWheelPrize", null);
        
    }

    public void CloseBtnClick()
    {
        bgPop.Close();

        // The map re-enable action is optional and skipped when unset.
        if (Helper.GD().setLevelMapClickEnableAct!=null)
        {
            Helper.GD().setLevelMapClickEnableAct(true);
        }

        if (isClaimPrize)
        {
            prizeItem.GetComponent<Popup>().Close();
        }
    }

}
