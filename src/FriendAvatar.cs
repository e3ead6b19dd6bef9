/*
 * Hides the avatar container while its renderer is off-screen and shows it again once visible,
 * logging each change.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendAvatar : MonoBehaviour
{
	public Image avatarImg;
	public GameObject container;
	void OnBecameInvisible()
	{
		container.SetActive(false);
		Debug.Log("no visible");
	}

	void OnBecameVisible()
	{
		container.SetActive(true);
		Debug.Log("visible");
	}
}
