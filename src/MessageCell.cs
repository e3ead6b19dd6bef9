using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Data holder for one message row. Type and IDs are set by whoever builds the list.
/// </summary>
public class MessageCell : MonoBehaviour {
    public Text senderTx;
    public Toggle toggleBtn;
    public Image avatarImg;
    public MessageCellType type;
    public string senderFID;
    public string requestID;
    // Use this for initialization
    void Start () {
    }

    // Update is called once per frame
    void Update () {
        
    }
}
