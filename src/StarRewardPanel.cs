/*
 * Star reward popup. Each enable reads the collected and total star counts, shows them as
 * collected/total, sets isInitComplete for its StarRewardItem entries and blocks level map clicks.
 * Disabling clears the flag and allows map clicks again. On iPad, Start shrinks the parent and
 * doubles the popup background.
 */
using Ricimi;
using UnityEngine;
using UnityEngine.UI;

public class StarRewardPanel : MonoBehaviour
{
    public Text totalStarTx;

    [HideInInspector]
    public int currentGetedStarNum;
    [HideInInspector]
    public int totalLevelStarNum;
    [HideInInspector]
    public bool isInitComplete;

    void Start()
    {
        if(Helper.GD().deviceType == DeviceType.Ipad)//如果是Ipad
        {
            this.transform.parent.localScale = new Vector3(0.9f, 0.9f, 0.9f);
            this.GetComponent<Popup>().m_background.transform.localScale = new Vector3(2.0f,2.0f,2.0f);//缩放背景比例
        }
    }

    void OnEnable()
    {
        currentGetedStarNum = Helper.GD().GetCurrentGetedStarNum();
        totalLevelStarNum = Helper.GD().GetTotalLevelStarNum();//设置总共星星数量
        totalStarTx.text = currentGetedStarNum + "/" + totalLevelStarNum;//设置总共星星文本
        isInitComplete = true;
        Helper.GD().setLevelMapClickEnableAct(false);//设置地图不能点击
    }

    void OnDisable()
    {
        isInitComplete = false;
        Helper.GD().setLevelMapClickEnableAct(true);//设置地图能点击
    }

    void Update()
    {

    }
}
