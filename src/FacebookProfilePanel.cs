/*
 * Fills the profile popup each time it is enabled. The name comes from WeChat or Facebook
 * depending on the login flag, and the star total is summed locally. Level, country and rank
 * arrive later through the leaderboard callback. Logging out goes through a confirmation notice
 * whose OK action signs out, closes this popup and resets the login screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FacebookProfilePanel : MonoBehaviour
{
	public GameObject normalBadge;
	public GameObject rewardBadge;

	public Text starsTx;
	public Text lvsTx;
	public Text nameTx;
	public Text locationTx;
	public TopLeftAvatarCell avatar;

	public NoticePanel noticePanel;

	public StartUIController startUIController;

	// Use this for initialization
	void Start()
	{
		
	}

	private void OnEnable()
	{
		if (!Helper.SV().isWechatLogin)
		{
			nameTx.text = Helper.SV().playerFacebookName;
		}
		else
		{
			nameTx.text = Helper.SV().wechatName;
		}
		Helper.GS().GetCurrentPlayerLeaderboardInfo(LevelLeaderBoardCallback);

		avatar.RefreshAvatarSp();
		// Sums stars from level 1 upward and stops at the first level whose star data is -1, so no
		// level after that gap is counted.
		int totalStars = 0;
		for (int i = 1; i <= Helper.GD()._levelDataList.item.Count; i++)
		{
			var res = Helper.SV().GetStarData(i);
			if (res != -1)
			{
				totalStars += res;
			}
			else
			{
				break;
			}
		}

		starsTx.text = totalStars.ToString();
	}

	private void OnDisable()
	{
		
	}

	public void LevelLeaderBoardCallback(GameSparks.Api.Responses.LeaderboardsEntriesResponse response)
	{
		// The first entry of the TotalLevel list is taken as the current player, and its rank,
		// LVNumber and country keys are parsed.
		if (!response.HasErrors && response.JSONData.ContainsKey("TotalLevel"))
		{
			List<object> tempArr = response.JSONData["TotalLevel"] as List<object>;
			if (tempArr.Count > 0)
			{
				Dictionary<string, object> player = tempArr[0] as Dictionary<string, object>;

				int playerRank = int.Parse(player["rank"].ToString());
				int playerLv = int.Parse(player["LVNumber"].ToString());
				string country = player["country"].ToString();
				// RegionInfo throws for a code it does not recognize; the raw country string is
				// then shown unchanged.
				try
				{
					var c = new System.Globalization.RegionInfo(country);
					country = c.EnglishName;
				}
				catch
				{
				}

				locationTx.text = country;

				lvsTx.text = playerLv.ToString();

				GameObject showBadge = null;
				// Ranks 1 to 3 use the reward badge; the rankTx child must exist under both
				// badges. Only the chosen badge is shown.
				if (playerRank <= 3)
				{
					showBadge = rewardBadge;
				}
				else
				{
					showBadge = normalBadge;
				}
				// The other badge is switched off explicitly because the callback runs again on
				// every enable and the rank may have moved across 3.
				rewardBadge.SetActive(showBadge == rewardBadge);
				normalBadge.SetActive(showBadge == normalBadge);

				Text rankTx = showBadge.transform.Find("rankTx").GetComponent<Text>();
				rankTx.text = playerRank.ToString();
			}
		}
	}

	public void LogOutBtnClick()
	{
		// The callback is only stored here; it runs when the notice's OK is pressed.
		noticePanel.okBtnClickCallback = delegate ()
		{
			if (Helper.SV().isWechatLogin)
			{
				Helper.SM().WechatLogOut();
			}
			else
			{
				Helper.GS().FacebookLogOut();
			}
			this.GetComponent<Ricimi.Popup>().Close();
			startUIController.ResetLogin();
		};

		noticePanel.gameObject.SetActive(true);
		// Both the notice object and its Container child must be activated for the notice to
		// appear.
		noticePanel.transform.Find("Container").gameObject.SetActive(true);
	}

	// Update is called once per frame
	void Update()
	{
		
	}
}
