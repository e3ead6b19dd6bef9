/*
 * Toast notice that scales in when enabled and scales out after two seconds or on the first mouse
 * press. It then deactivates itself and resets its scale to zero for the next OnEnable.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MessageNoticePanel : MonoBehaviour {

	public Text messageTx;
	private DG.Tweening.Tweener openTweener;
	private Coroutine closeCoroutine;
	private Coroutine disableCoroutine;
	private bool isClosing;
	private float animationTime = 0.4f;
	void OnEnable() {
		OpenAnimation();
		isClosing = false;
		closeCoroutine = StartCoroutine(CloseAnimation(2));
	}

	private void OpenAnimation() {
		transform.DOScale(new Vector2(1,1), this.animationTime).SetEase(DG.Tweening.Ease.OutBack);
	}

	System.Collections.IEnumerator CloseAnimation(float delay) {
		// The code before the first yield runs inside StartCoroutine, before the caller stores the
		// new handle, so closeCoroutine still refers to the previous pending close, which is
		// stopped here.
		if (closeCoroutine != null) {
			StopCoroutine(closeCoroutine);
		}
        yield return new WaitForSeconds(delay);
		transform.DOScale(new Vector2(0,0), this.animationTime).SetEase(DG.Tweening.Ease.InBack);
		if (disableCoroutine != null) {
			StopCoroutine(disableCoroutine);
		}
		disableCoroutine = StartCoroutine(DissableWork(animationTime));
	}

	 System.Collections.IEnumerator DissableWork(float delay) {
        yield return new WaitForSeconds(delay);
        this.gameObject.SetActive(false);
        // Scale is left at zero so the next OpenAnimation grows from nothing.
        transform.localScale = new Vector2(0,0);
	}

	// Update is called once per frame
    void Update()
    {
		// isClosing lets only the first press start an immediate close; OnEnable resets it.
		if (Input.GetMouseButtonDown(0) && !this.isClosing) {
			this.isClosing = true;
        	closeCoroutine = StartCoroutine(CloseAnimation(0));
		}
    }
}
