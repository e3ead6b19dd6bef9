using UnityEngine;
using UnityEngine.UI;

public class IpadAdjuster : MonoBehaviour {

    public float scaleNum = 0.8f;

	void Awake () {
        
    }

    // Use this for initialization
    void Start () {
		// Only the x and y scale change; the z scale stays 1.
		if (Helper.GD().deviceType == DeviceType.Ipad)
        {
            this.transform.localScale = new Vector3(scaleNum, scaleNum, 1);
        }
	}
	
	void Update () {
		
	}
}
