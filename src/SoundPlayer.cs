/*
 * Plays named sounds through the shared audio player on Helper.GD(): AudioName plays once at Start
 * when set, and PlayTipDisappear plays TipDisappear after the given delay.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SoundPlayer : MonoBehaviour
{
	public string AudioName = String.Empty;

	// Use this for initialization
	void Start()
	{
		if (!string.Equals(String.Empty, AudioName))
			PlayWithName(AudioName);
	}

	public void PlayWithName(string name)
	{
		Helper.GD().audioSourcePlayer.PlayWithName(name);
	}

	public void PlayTipDisappear(float delayTime)//播放提示消失音乐
	{
		Helper.DW(delayTime, () =>
		{
			Helper.GD().audioSourcePlayer.PlayWithName("TipDisappear");
		});
	}
}
