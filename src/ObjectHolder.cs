/*
 * Runs the assigned OnDisableAct, if any, whenever this component's object is disabled.
 */
using System;
using UnityEngine;

public class ObjectHolder : MonoBehaviour
{

    public Action OnDisableAct;





    private void OnDisable()
    {
        if(OnDisableAct != null)
        {
            OnDisableAct();
        }
    }

    private void OnDestroy()
    {
        
    }
}
