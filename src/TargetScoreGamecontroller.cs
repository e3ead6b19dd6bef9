/*
 * Controller for target-score levels: on start it shows the target-score box with the level's
 * target score. It fills the description's {0} placeholder with the target score and {1} with the
 * move count. The score property only forwards to the base.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TargetScoreGamecontroller : GameController
{

    protected override void Start()
    {
        base.Start();
        GameData.Instance.UIController.targetScoreTxt.transform.parent.gameObject.SetActive(true);
        GameData.Instance.UIController.targetScoreTxt.text = GameData.SD().targetScore.ToString();
        Text description = GameData.Instance.UIController.targetScoreDescriptionTx.GetComponent<Text>();
        description.text = string.Format(description.text, GameData.SD().targetScore, GameData.SD().levelMoveNum);
    }


    public override int CurrentPlayerScore
    {
        get
        {
            return base.CurrentPlayerScore;
        }
        set
        {
            base.CurrentPlayerScore = value;
        }
    }
}
