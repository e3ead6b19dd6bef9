/*
 * Opens this app's own store page, built from Application.identifier, for a review.
 */
using UnityEngine;
using DG.Tweening;

public class ReviewPanel : MonoBehaviour
{
    public ReviewPanel()
    {
    }

    public void ReviewBtnClick()
    {
        string url = "market://details?id=" + Application.identifier;
        Application.OpenURL(url);
    }
}
