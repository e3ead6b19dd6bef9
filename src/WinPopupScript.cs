/*
 * Sets up the level-complete popup each time it is enabled. It writes the level number into the
 * level text and moves the score text on target-score levels. It rearranges the buttons when the
 * saved star data is -1, lights the earned stars, stops background music and may open the review
 * panel depending on remote settings. The click handlers lead to the level map, a replay, the next
 * level or a share.
 */
using UnityEngine;
using UnityEngine.UI;

public class WinPopupScript : MonoBehaviour {
    public GameObject[] starsArr;
    public GameObject repeatButton;
    public GameObject nextButton;
    public GameObject levelsButton;
    public GameObject shareBtn;
    public Text levelTx; //for replacing with level number text
    public Text scoreTx;

    public float levelsBtnPos, nextBtnPos, scoreTxAtTargetScoreYpos;

    public ReviewPanel reviewPanel;

    void OnEnable()
    {
        Helper.DW(0.0f, () =>
        { 
            // The existing text is the format string; level 5 gives "05".
            levelTx.text = string.Format(levelTx.text, Helper.GD().SelectedLevelNum.ToString().PadLeft(2,'0'));
            if (Helper.SD().type == LevelType.TargetScore)
            {

                scoreTx.transform.localPosition = new Vector2(scoreTx.transform.localPosition.x, scoreTxAtTargetScoreYpos);
            }
        });
        int starNum = Helper.SV().GetStarData(Helper.GD().SelectedLevelNum);

        //No star data yet
        if (starNum == -1)
        {
            // In the non-isChinese branch, the next and levels buttons move to the inspector x
            // positions and sharing is hidden.
            repeatButton.SetActive(false);
            if (!Helper.GD().isChinese)
            {
                nextButton.transform.localPosition = new Vector2(nextBtnPos, nextButton.transform.localPosition.y);
                levelsButton.transform.localPosition = new Vector2(levelsBtnPos, levelsButton.transform.localPosition.y);
                shareBtn.SetActive(false);
            }
            else
            {
                shareBtn.SetActive(true);
            }
            Helper.GD().isMapCharacterWalk = true;
        }
        // Uses _currentStarNum, not the saved starNum read above.
        SetStarNum(Helper.GD()._currentStarNum);
        Helper.GD().StopBGM();

        // Missing remote keys fall back to 0 and level 7.
        int reviewTime = UnityEngine.RemoteSettings.GetInt("ReviewTime", 0);
        int reviewLv = UnityEngine.RemoteSettings.GetInt("reviewLv", 7);
        if (Helper.GD().SelectedLevelNum >= reviewLv)
        {
            if (Helper.SV().localReviewTime <= reviewTime)
            {
                // Shows once per remote value: with ReviewTime 0 and a local counter of 0, the
                // panel opens and the counter becomes 1, so later wins skip it until ReviewTime is
                // raised.
                Helper.SV().localReviewTime = reviewTime + 1;
                reviewPanel.gameObject.SetActive(true);
            }
        }
    }

    public void SetStarNum(int starNum)
    {
        // Stars are only switched on, never off, and starNum must not exceed starsArr.Length; 3
        // lights indices 0 to 2.
        for (int i = 0; i < starNum; i++)
        {
            var star = starsArr[i];
            star.SetActive(true);
        }
    }

    public void LevelBtnClick()
    {
        Helper.UC().GotoLevelsMap();
    }

    public void RepeatBtnClick() {
        gameObject.SetActive(false);
        Helper.UC().RepeatGame();
    }

    public void NextBtnClick() {
        gameObject.SetActive(false);
        Helper.UC().GotoNextGame();
    }

    public void ShareBtnClick()
    {
        // The callback shows a success or retry notice; the level number and score are passed
        // along.
        Helper.SM().ShareLevelCompleteWechatMoment(sucess => 
        {
            if (sucess)
            {
                Debug.Log("share sucess");
                Helper.GD().showMessageNoticePanelCommand("恭喜你！分享成功！");
            }
            else
            {
                Debug.Log("share faild");
                Helper.GD().showMessageNoticePanelCommand("分享失败，请再次尝试！");
            }
        }, Helper.GD().SelectedLevelNum, Helper.GC().CurrentPlayerScore);
    }
}
