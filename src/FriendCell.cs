/*
 * A friend row that shows a rank badge and stats and can be swiped left to reveal actions. Update
 * starts a drag when a mouse press raycasts onto this row's collider. It moves the container
 * between 0 and -maxOffset and on release tweens it fully open or closed. A press that lands
 * elsewhere closes the row, and rows marked isSelf ignore input. Going off-screen hides the
 * container and disables the collider.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class FriendCell : MonoBehaviour
{
	public GameObject[] badgeArr;
	public Text nameTx;
	public Text countryTx;
	public Text starTx;
	public Text levelTx;
	public GameObject lifeSendBtn;
	public GameObject cellContainer;
	public Image avatarImg;
	public string isFacebook;
	public GameObject selfBackground;
	public GameObject background;
	public bool isTouching;
	public Vector3 touchDownPos;
	public float containerStartPosX;
	public ScrollRect scrollRect;
	public Action removeFriendAct;
	public Action sendLifeAct;
	public Text sentTx;
	public GameObject sendLifeBtn;
	public GameObject[] rewardArr;

	[HideInInspector]
	public bool isSelf;
    float maxOffset = 196.8f;
	float offset;
	bool isEnterMove;

	public BoxCollider2D boxCollider;

	Tweener animTweener;

    public void SetRank(int rank)
	{
		foreach (var i in badgeArr)
		{
			i.SetActive(false);
		}

		// Index 3 is the badge for any rank other than 1 to 3, so badgeArr needs at least four
		// entries, each with a rankTx child.
		GameObject target = badgeArr[3];
		switch (rank)
		{
			case 1:
				target = badgeArr[0];
                break;

			case 2:
				target = badgeArr[1];
				break;

			case 3:
				target = badgeArr[2];
				break;
		}

		target.SetActive(true);
		Text rankTx = target.transform.Find("rankTx").GetComponent<Text>();
		rankTx.text = rank.ToString();
	}

    void Update()
	{
		if (isSelf)
		{
			return;
		}

		if (Input.GetMouseButtonDown(0))
		{
			// The 2D raycast can hit this row only while its BoxCollider2D is enabled, which the
			// visibility callbacks toggle.
			var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			var hit = Physics2D.Raycast(ray.origin, ray.direction);

			if (hit.collider != null && hit.collider.gameObject == this.gameObject)
			{
				isTouching = true;
				touchDownPos = Input.mousePosition;
				containerStartPosX = cellContainer.transform.localPosition.x;
				isEnterMove = false;
			}

			// isTouching is cleared on every release, so here it is true only if this press hit
			// the row; any other press closes it.
			if (!isTouching)
			{
                offset = 0;
				animTweener = cellContainer.transform.DOLocalMoveX(0, 0.15f);
			}

		}

		if (Input.GetMouseButtonUp(0))
		{
			isTouching = false;
			// Release with the row moved past half the width opens it, e.g. offset over 98.4 with
			// maxOffset 196.8; otherwise it snaps shut.
			if (offset > maxOffset / 2f)
			{
				animTweener = cellContainer.transform.DOLocalMoveX(-maxOffset, 0.2f);
			}
			else
			{
				animTweener = cellContainer.transform.DOLocalMoveX(0, 0.2f);
			}

			// Scrolling is re-enabled on every release, including releases that began on another
			// row.
			scrollRect.enabled = true;
		}

		if (isTouching)
		{
			float offsetY = touchDownPos.y - Input.mousePosition.y;
			float offsetX = touchDownPos.x - Input.mousePosition.x;
			// Horizontal dragging proceeds only while vertical movement stays under 20 px, unless
			// the drag has already taken over, so a vertical scroll leaves the row alone.
			if (Mathf.Abs(offsetY) < 20f || isEnterMove)
			{
				// Horizontal movement of 10 px or less is ignored.
				if (Mathf.Abs(offsetX) > 10f)
				{
					// Pixels moved left minus the start position, e.g. starting open at -196.8 and
					// moving 100 px right gives -100 + 196.8 = 96.8, which closes on release since
					// it is under 98.4.
					offset = touchDownPos.x - Input.mousePosition.x - containerStartPosX;
					cellContainer.transform.localPosition = new Vector3(-offset, cellContainer.transform.localPosition.y);
					if (cellContainer.transform.localPosition.x < -maxOffset)
					{
						cellContainer.transform.localPosition = new Vector3(-maxOffset, cellContainer.transform.localPosition.y);
					}
					if (cellContainer.transform.localPosition.x > 0)
					{
						cellContainer.transform.localPosition = new Vector3(0f, cellContainer.transform.localPosition.y);
					}

					// Past 20 px the drag takes over: the scroll view is disabled until release
					// and the running snap tween is stopped.
					if (Mathf.Abs(offsetX) > 20f)
					{
						if (animTweener != null)
						{
							animTweener.Kill();
						}
						scrollRect.enabled = false;
						isEnterMove = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Disabling the collider while off-screen keeps hidden rows from catching the raycast.
	/// </summary>
	void OnBecameInvisible()
	{
		cellContainer.SetActive(false);
		boxCollider.enabled = false;
	}

	void OnBecameVisible()
	{
		cellContainer.SetActive(true);
		boxCollider.enabled = true;
	}

	/// <summary>
	/// The row is tweened shut before the removal callback runs.
	/// </summary>
	public void RemoveFrinedBtnClick()
	{
		offset = 0;
		animTweener = cellContainer.transform.DOLocalMoveX(0, 0.15f);

		if (removeFriendAct != null)
		{
			removeFriendAct();
		}
	}

	public void SendLifeBtnClick()
	{
		if (sendLifeAct != null)
		{
			sendLifeAct();
		}
	}
}
