/*
 * Fills a locked-booster panel with the sprite, name and lock description of boosterType each time
 * it is enabled, and sets the game play state back to normal when disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class BoosterLockPanel : MonoBehaviour {

    public Image itemImg;
    public Text itemNameTx;
    public Text itemDescriptionTx;
    public BoosterType boosterType;

	// Use this for initialization
	void Start () {
		
	}
    private void OnEnable()
    {
        init();
    }

    void init()
    {
        itemImg.sprite = Helper.GD().GetBoosterSpByType(boosterType);
        itemImg.SetNativeSize();

        LocalizedString itemName = Helper.GD().GetBoosterNameByType(boosterType);
        // The LocalizedString is converted to text for the current language on assignment.
        itemNameTx.text = itemName;

        LocalizedString itemDescription = Helper.GD().GetBoosterLockDescriptionByType(boosterType);
        itemDescriptionTx.text = itemDescription;
    }

    void OnDisable()
    {
        Helper.GD().gamePlayState = GamePlayState.GamePlayNormal;
    }


	// Update is called once per frame
	void Update () {
		
	}
}
