/*
 * Holds a notice text and an optional callback that OkBtnClick invokes; the panel does not hide
 * itself here.
 */
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using System;
using UnityEngine.UI;


public class NoticePanel : MonoBehaviour
{
    public Text contentTx;

    public Action okBtnClickCallback;

	void Start ()
    {
		
	}
	
	void Update ()
    {
		
	}





    public void OkBtnClick()
    {
        if (okBtnClickCallback != null)
        {
            okBtnClickCallback();
        }
    }
}
