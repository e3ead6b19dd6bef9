/*
 * Lets the player edit the local display name and pick an avatar. Start fills the name field and
 * builds one toggle cell per avatar, and SaveBtnClick writes back only what changed, sending each
 * change through Helper.GS() and refreshing the top-left avatar cell.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LocalNameChangePanel : MonoBehaviour
{
    public ToggleGroup avatarsToggleGroup;
    private List<Toggle> toggleList;
    public GameObject avatarsContainer;
    public ChoiseAvartarCell avatarCellPrefab;
    public InputField nameInput;

    public TopLeftAvatarCell topleftAvatarCell;

    // Start is called before the first frame update
    private void Start()
    {
        nameInput.text = Helper.SV().playLocalName;

        var selectedAvatarIndex = Helper.SV().avatarID;
        toggleList = new List<Toggle>();
        // Cell i shows avatar i and its toggle sits at index i of toggleList, which lets
        // SaveBtnClick turn the active toggle back into an avatar ID.
        for (var i = 0; i < Helper.GD().avatarArr.Length; i++)
        {
            var avatarCell = Instantiate(avatarCellPrefab, avatarsContainer.transform);
            avatarCell.avatarImg.sprite = Helper.GD().GetAvatarSPByID(i);
            avatarCell.toggleBtn.group = avatarsToggleGroup;
            toggleList.Add(avatarCell.toggleBtn);
            if (i == selectedAvatarIndex) avatarCell.toggleBtn.isOn = true;
        }
    }

    private void OnEnable()
    {
        // Each time the panel opens, the avatar strip moves back to x 0 and keeps its y.
        if(avatarsContainer)
        avatarsContainer.transform.localPosition = new Vector3(0,avatarsContainer.transform.localPosition.y);
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public void SaveBtnClick()
    {
        var inputedName = string.Empty;
        // An empty field keeps the current name, so the name check below finds no change.
        if (nameInput.text.Length > 0) inputedName = nameInput.text;
        else inputedName = Helper.SV().playLocalName;


        // With no toggle on, FirstOrDefault gives null and IndexOf returns -1, which is then
        // compared and stored like any other index.
        var avatarIndex = toggleList.IndexOf(avatarsToggleGroup.ActiveToggles().FirstOrDefault());
        var localName = inputedName;
        if (Helper.SV().avatarID != avatarIndex)
        {
            Helper.SV().avatarID = avatarIndex;
            Helper.GS().ChangeAvatarID(Helper.SV().avatarID);
            topleftAvatarCell.RefreshAvatarSp();
        }

        if (!string.Equals(Helper.SV().playLocalName, localName))
        {
            Helper.SV().playLocalName = localName;
            topleftAvatarCell.RefreshAvatarSp();
            Helper.GS().ChangeDisplayName(Helper.SV().playLocalName);
        }
    }
}
