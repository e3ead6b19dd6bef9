using UnityEngine;
using UnityEngine.UI;

public class IpadAdjuster : MonoBehaviour {

    public float scaleNum = 0.8f;

	void Awake () {
        
    }

    // Use this for initialization
    void Start () {
		// Only the x and y scale are set; the z scale is left at 0.
		if (Helper.GD().deviceType == DeviceType.Ipad)
        {
            this.transform.localScale = new Vector3(scaleNum, scaleNum);
        }
	}
	
	void Update () {
		
	}
}
