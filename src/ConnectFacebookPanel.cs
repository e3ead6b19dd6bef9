/*
 * Shows one of three layouts for a connection attempt. Setting State first hides every title,
 * description, the loading icon and the OK button. It then turns on only the title and description
 * for the new state, plus the spinner for Connecting or the OK button for Success and Failed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ConnectFacebookPanel : MonoBehaviour
{
	public GameObject loadingIcon;
	public GameObject titleConnectingTxt;
	public GameObject titleSuccessTxt;
	public GameObject titleFailedTxt;
	public GameObject descriptionConnectingTxt;
	public GameObject descriptionSuccessTxt;
	public GameObject descriptionFaildTxt;
	public GameObject okBtn;

	ConectFacebookState state;
	public ConectFacebookState State
	{
		get { return state; }
		set
		{
			// Unity's overloaded equality treats a destroyed object as null, so assigning State
			// after the panel is destroyed does nothing and leaves the stored state unchanged.
			if (this != null)
			{
				HideAllContent();
				state = value;
				
				// A value outside these three cases leaves everything hidden.
				switch (state)
				{
					case ConectFacebookState.Connecting:
						titleConnectingTxt.SetActive(true);
						descriptionConnectingTxt.SetActive(true);
						loadingIcon.SetActive(true);

						break;
					case ConectFacebookState.Success:
						titleSuccessTxt.SetActive(true);
						descriptionSuccessTxt.SetActive(true);
						okBtn.SetActive(true);

						break;
					case ConectFacebookState.Failed:
						titleFailedTxt.SetActive(true);
						descriptionFaildTxt.SetActive(true);
						okBtn.SetActive(true);

						break;
				}
			}
		}
	}

	void HideAllContent()
	{
		descriptionConnectingTxt.SetActive(false);
		descriptionSuccessTxt.SetActive(false);
		descriptionFaildTxt.SetActive(false);
		titleConnectingTxt.SetActive(false);
		titleSuccessTxt.SetActive(false);
		titleFailedTxt.SetActive(false);
		loadingIcon.SetActive(false);
		okBtn.SetActive(false);
	}

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		
	}
}
