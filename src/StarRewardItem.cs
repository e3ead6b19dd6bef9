/*
 * One entry in the star reward panel. Once the panel reports isInitComplete, Init shows the
 * booster icon and amounts and a Get, Geted or Locked button, based on the star count and whether
 * starRewardGetDic holds ItemID. GetBtnClick records the claim under ItemID, adds itemAmout
 * boosters and refreshes the entry after half a second. Start saves the normal button sprite and
 * outline colour that Init restores.
 */
using Ricimi;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class StarRewardItem : MonoBehaviour
{
    public Color buttonTxDisableColor;

    public Text itemAmoutTx;
    public Text starAmoutTx;
    public Text getButtonTx;
    [HideInInspector]
    public Sprite normalBtnSp;
    [HideInInspector]
    public Color buttonTxNormalColor;
    public GameObject getButton;
    public Image itemImg;
    public Image getButtonImg;
    public Sprite getButtonLockSP;
    public int itemAmout;
    public int starAmout;
    public BoosterType itemBoosterType;
    public int ItemID;
    public StarRewardPanel rewardPanel;
    void Start()
    {
        normalBtnSp = getButtonImg.sprite;//记录普通按钮贴图文件
        buttonTxNormalColor = getButtonTx.gameObject.GetComponent<Outline>().effectColor;
    }

    void OnEnable()
    {
        // Init waits until the panel has read the star counts, because it compares against
        // rewardPanel.currentGetedStarNum.
        Helper.DE(() =>
        {
            return rewardPanel.isInitComplete;
        }, () =>
        {
            Init();
        });
    }

    void OnDisable()
    {

    }

    void Init()
    {
        itemAmoutTx.text = "+" + itemAmout;
        starAmoutTx.text = "x" + starAmout;
        Sprite sp = Helper.GD().GetBoosterSpByType(itemBoosterType);
        itemImg.sprite = sp;

        switch (itemBoosterType)
        {
            case BoosterType.BoosterType_CatBomb:
                itemImg.transform.localScale = new Vector3(0.42f, 0.42f, 0.42f);
                break;
            case BoosterType.BoosterType_Hammer:
                itemImg.transform.localScale = new Vector3(0.42f, 0.42f, 0.42f);
                break;
            case BoosterType.BoosterType_CrossBomb:
                itemImg.transform.localScale = new Vector3(0.45f, 0.45f, 0.45f);
                break;
            default:
                itemImg.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                break;
        }

        itemImg.SetNativeSize();

        int currentStarAmout = rewardPanel.currentGetedStarNum;

        bool isAlreadyGot = Helper.SV().starRewardGetDic.ContainsKey(ItemID);
        LocalizedString buttonStr = "Get";
        getButtonTx.text = buttonStr;

        // A claimed entry shows Geted even when stars suffice; an unclaimed one shows Locked while
        // stars are short, e.g. 25 of 30 needed. Both get the lock sprite and lose the button
        // animation.
        if (currentStarAmout < starAmout || isAlreadyGot)//如果 已经获取过或者 当前星星不够
        {
            if (isAlreadyGot)
            {
                buttonStr = "Geted";
                getButtonTx.text = buttonStr;
            }
            else
            {
                buttonStr = "Locked";
                getButtonTx.text = buttonStr;
            }
            //禁用效果
            getButtonTx.gameObject.GetComponent<Outline>().effectColor = buttonTxDisableColor;
            getButtonImg.sprite = getButtonLockSP;
            getButton.GetComponent<AnimatedButton>().enabled = false;
            getButton.GetComponent<Animator>().enabled = false;
            getButton.transform.localScale = new Vector3(1, 1, 1);
        }
        else//不然 可以点击
        {
            // Restores the look saved in Start.
            getButtonTx.gameObject.GetComponent<Outline>().effectColor = buttonTxNormalColor;
            getButtonImg.sprite = normalBtnSp;
            getButton.GetComponent<AnimatedButton>().enabled = true;
            getButton.GetComponent<Animator>().enabled = true;
        }
    }

    void Update()
    {

    }

    public void GetBtnClick()
    {
        // Clicking an already claimed item does nothing.
        if (!Helper.SV().starRewardGetDic.ContainsKey(ItemID))
        {
            Helper.SV().starRewardGetDic[ItemID] = true;

            //获取道具
            int boosterAmount = Helper.GD().GetBoosterNumByType(itemBoosterType);
            // A negative stored count is treated as zero, e.g. -1 with itemAmout 3 leaves 3.
            boosterAmount = boosterAmount < 0 ? 0 : boosterAmount;
            Helper.GD().SetBoosterNumByType(itemBoosterType, boosterAmount + itemAmout);

            LocalizedString buttonStr = "Geted";
            getButtonTx.text = buttonStr;
            getButtonImg.sprite = getButtonLockSP;
            getButtonTx.gameObject.GetComponent<Outline>().effectColor = buttonTxDisableColor;
            // Init runs again after 0.5 seconds and, since the item is now claimed, applies the
            // full disabled look, including switching off the button animation.
            Helper.DW(0.5f, () =>
            {
                Init();
            });
        }
    }
}
