using UnityEngine;

/// <summary>
/// Per-step guide data: the button the player must press and the mask that highlights it.
/// </summary>
public class PlayerGuildeScene : MonoBehaviour {

    public GameObject needClickBtn;

    public GameObject lightMask;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
