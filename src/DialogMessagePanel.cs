/*
 * Dialog whose yes, no and close buttons forward to callbacks assigned by the caller; a button
 * whose callback is unset does nothing when clicked.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DialogMessagePanel : MonoBehaviour
{
	public Text contentTx;
	public Text HeadlineTx;
	public GameObject yesBtn;
	public GameObject noBtn;

	public Action yesBtnClickAct;
	public Action noBtnClickAct;
	public Action closeBtnClickAct;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		
	}

	public void YesBtnClick()
	{
		if (yesBtnClickAct != null)
		{
			yesBtnClickAct();
		}
	}

	public void NoBtnClick()
	{
		if (noBtnClickAct != null)
		{
			noBtnClickAct();
		}
	}

	public void CloseBtnClick()
	{
		if (closeBtnClickAct != null)
		{
			closeBtnClickAct();
		}
	}
}
