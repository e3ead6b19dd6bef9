/*
 * Marks an ad click, then opens the link held in the "ADurl" remote setting, or the built-in
 * default when that key is absent.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdPanel : MonoBehaviour
{
    public AdPanel()
	{
		
	}

	// Use this for initialization
	void Start ()
	{
	}

	void Update ()
	{
	
	}


	public void PlayNowBtnClick ()
	{
		Helper.SV ().isClickAd = true;

		string url = RemoteSettings.GetString ("ADurl",
			"itms-apps://itunes.apple.com/app/idYOUR_APP_ID?ls=1&mt=8"); 

		Application.OpenURL (url);
	}

}
