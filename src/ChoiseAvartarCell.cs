using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One selectable avatar entry: an image, a toggle and its position in the list.
/// </summary>
public class ChoiseAvartarCell : MonoBehaviour {
    public Image avatarImg; //头像
    public Toggle toggleBtn;
    public int index;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        
    }
}
