/*
 * On iPad, makes the canvas scaler match screen height fully (1) instead of width.
 */
using UnityEngine;
using UnityEngine.UI;

public class IpadWinLoseCavansAdjuster : MonoBehaviour  {

	// Use this for initialization
	void Start () {
        if (Helper.GD().deviceType == DeviceType.Ipad)
        {
            GetComponent<CanvasScaler>().matchWidthOrHeight = 1;
        }
    }
	
	void Update () {
		
	}
}
