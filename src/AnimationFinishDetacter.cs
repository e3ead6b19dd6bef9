/*
 * Forwards two animation-event methods to actions that callers assign; an unset action is skipped.
 */
using System;
using UnityEngine;

public class AnimationFinishDetacter : MonoBehaviour
{

    public Action finishAct;
    public Action finishAct2;

    private void OnAnimationFinish()
    {
        if (finishAct != null)
        {
            finishAct();
        }
    }

    private void OnAnimationFinish2()
    {
        if (finishAct2 != null)
        {
            finishAct2();
        }
    }
}
