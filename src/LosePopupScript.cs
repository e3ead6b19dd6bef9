/*
 * Runs the lose popup: Start formats the level label, moves the score text for target-score levels
 * and stops the music, and the two buttons go to the level map or replay the level.
 */
using UnityEngine;
using UnityEngine.UI;

public class LosePopupScript : MonoBehaviour
{
    public float targetScoreLevelScoreTxYpos;

    public Text scoreTx;
    public Text levelTx;

    // Start is called before the first frame update
    private void Start()
    {
        Helper.DW(0f, () =>
        {
            // The label's own text is the format string, and the level number is zero-padded to
            // two digits, so 7 shows as 07 and 12 stays 12.
            levelTx.text = string.Format(levelTx.text, Helper.GD().SelectedLevelNum.ToString().PadLeft(2, '0'));
            if (Helper.SD().type == LevelType.TargetScore)
                scoreTx.transform.localPosition =
                    new Vector2(scoreTx.transform.localPosition.x, targetScoreLevelScoreTxYpos);
        });

        Helper.GD().StopBGM();
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public void LevelBtnClick()
    {
        Helper.UC().GotoLevelsMap();
    }

    public void RepeatBtnClick()
    {
        gameObject.SetActive(false);
        Helper.UC().RepeatGame();
    }
}
