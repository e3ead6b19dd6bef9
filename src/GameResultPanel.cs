/*
 * Fills in a result panel each time it is enabled, choosing what to show from the current level's
 * type. Collect-balloon levels get one item per collect target, showing its block sprite, shadow,
 * a count and either a Tick or a CloseTick marker. Target-score levels reveal the target score
 * text and fill it in. The score text and the target score text are filled through Helper.DW with
 * a zero delay rather than at once. Each text's current content serves as the string.Format
 * template, so it must carry the placeholders being filled.
 */
using Helpers;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class GameResultPanel : MonoBehaviour
{
    public Text scoreTx;
    public Text targetScoreTx;
    public GameObject[] collectTargetItemArr;

    /// <summary>
    /// Only CollectBalloon and TargetScore levels add content here; any other level type shows just
    /// the score.
    /// </summary>
    void OnEnable()
    {
        switch (Helper.SD().type)
        {
            case LevelType.CollectBalloon:
                {
                    InitCollectTarget();
                }
                break;
            case LevelType.TargetScore:
                {
                    InitTargetScore();
                }
                break;
        }

        //填入高分: 新高分會立刻被存進cache, 因此必須延遲刷新
        Helper.DW(0, () =>
        {
            // The {0} placeholder in the score text is replaced with the player's current score.
            scoreTx.text = string.Format(scoreTx.text, Helper.GC().CurrentPlayerScore.ToString());
        });
    }

    void InitTargetScore()
    {
        Helper.DW(0, () =>
        {
            targetScoreTx.gameObject.SetActive(true);
            targetScoreTx.text = string.Format(targetScoreTx.text, Helper.SD().targetScore);
        });
    }

    void InitCollectTarget()
    {
        // Position i pairs the i-th dictionary key with item slot i and with collect text i in the
        // controller's collectTxArr.
        List<string> keyList = GameData.SD().collectTargetDic.dictionary.Keys.ToList();
        for (int i = 0; i < keyList.Count; i++)
        {
            string key = keyList[i];
            int[] typeIntegerArr = GameController.GetChoiseBlockTypeByKeyStr(key);
            // Element 0 of the decoded key indexes both the block sprite array and the shadow
            // sprite array.
            int typeInt = typeIntegerArr[0];
            int objType = typeIntegerArr[1];
            Sprite sprite = Helper.GD()._blockSprites[typeInt];
            // Targets beyond the number of item slots get no item and are skipped.
            if (i < collectTargetItemArr.Length)
            {
                GameObject collectBlockItem = collectTargetItemArr[i];
                collectBlockItem.SetActive(true);
                Image targetImg = collectBlockItem.transform.FindDeepChild("TargetImg").GetComponent<Image>();
                targetImg.sprite = sprite;
                targetImg.SetNativeSize();

                Image targetShadowImg = collectBlockItem.transform.FindDeepChild("TargetShadow").GetComponent<Image>();
                // Only type indices below 7 get a shadow sprite; any other type hides its shadow
                // image instead.
                if (typeInt < 7)
                {
                    Sprite shadowSprite = Helper.GD()._blockShadowSprite[typeInt];
                    targetShadowImg.sprite = shadowSprite;
                }
                else
                {
                    targetShadowImg.gameObject.SetActive(false);
                }

                int collectTargetNum = GameData.SD().collectTargetDic.dictionary[key];
                // The value is the target minus the number shown in the matching collect text, so
                // a target of 10 with the text "3" gives 7. int.Parse throws if that text is not
                // an integer.
                int currentRemainNum = -1 * (int.Parse(Helper.UC().collectTxArr[i].GetComponent<Text>().text)) + collectTargetNum;

                Text targetTx = collectBlockItem.transform.FindDeepChild("TargetTx").GetComponent<Text>();
                targetTx.text = string.Format(targetTx.text, currentRemainNum, collectTargetNum);

                // The Tick appears only when the value reaches the target, which means the collect
                // text reads 0 or less; in the example, 7 < 10 shows the CloseTick.
                if (currentRemainNum < collectTargetNum)
                {
                    GameObject closeTickObj = collectBlockItem.transform.FindDeepChild("CloseTick").gameObject;
                    closeTickObj.SetActive(true);
                }
                else
                {
                    GameObject tickObj = collectBlockItem.transform.FindDeepChild("Tick").gameObject;
                    tickObj.SetActive(true);
                }
            }
        }
    }
}
