/*
 * Marks an ad click and opens another game's store page; clicks on the level map are disabled
 * while this panel is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewGamePromotePanel : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    public void GetNowBtnClick()
    {
        Helper.SV().isClickAd = true;
        string url = "market://details?id=com.talrezo.BallMatchQuest";
        Application.OpenURL(url);
    }

    private void OnEnable()
    {
        Helper.GD().setLevelMapClickEnableAct(false);
    }

    private void OnDisable()
    {
        Helper.GD().setLevelMapClickEnableAct(true);
    }
}
