/*
 * Forwards the end-level button click to whatever endLevelBtnClickAct holds.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using System;



public class QuitGamePanel : MonoBehaviour {
    public Action endLevelBtnClickAct;

    public void EndLevelBtnClick()
    {
        this.endLevelBtnClickAct();
    }

}
