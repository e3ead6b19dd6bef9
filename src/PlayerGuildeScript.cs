/*
 * Runs a guide overlay as a queue of indices into sceneArr, which OnEnable builds from guideType
 * and, for some types, the device type. Only the scene at the head of the queue is active. A
 * mouse-up in Update calls FlipScene, which hides the head, drops it and shows the next scene, or
 * deactivates the object once the queue is empty; OnDisable then fires closeAct. In force-click
 * mode a tap counts only if a 2D raycast hits an object named "mask". The scene's target button is
 * lifted above the overlay with its own sorting canvas, and after advancing it receives a
 * synthetic click.
 */
using UnityEngine;

using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PlayerGuildeScript : MonoBehaviour {


    public GameObject[] sceneArr;

    /// <summary>
    /// Invoked on every OnDisable, whether the guide ran out of scenes or the object was
    /// deactivated from elsewhere.
    /// </summary>
    public System.Action closeAct;

    public PlayerGuideType guideType;

    /// <summary>
    /// Blocks tap handling in Update once the queue is exhausted. OnEnable sets it back to false.
    /// </summary>
    private bool isClose;

    /// <summary>
    /// Index 0 is always the scene currently shown; FlipScene removes from the front.
    /// </summary>
    List<int> sceneIndexList;

    public Text tapToContinueTx;

    public Image blockClickImg;

    /// <summary>
    /// Set to true by the unlock and bonus guide types. Nothing here sets it back to false, so it
    /// stays true on later enables of the same component.
    /// </summary>
    private bool isForceClick;

    public bool isInGame;

	// Use this for initialization
	void Start () {

        if (Helper.GD().deviceType == DeviceType.IphoneX && isInGame)
        {
            // In game on IphoneX, the rect's top edge moves down by 115 units.
            GetComponent<RectTransform>().offsetMax -= new Vector2(0, 115);
        }

        if (Helper.GD().deviceType == DeviceType.Ipad && !isInGame)
        {
            transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
        }

    }

    void OnEnable()
    {
        // If guideType matches no case, sceneIndexList keeps the list left by a previous enable,
        // or null if there was none.
        switch (guideType)
        {
            case PlayerGuideType.First:
                sceneIndexList = new List<int>() { 0, 1, 2 };
                break;
            case PlayerGuideType.Collect:
                // Collect always starts at scene 7; only the second step depends on the device.
                // For example, an iPad gets 7 then 17, and other devices get 7 then 10.
                switch (Helper.GD().deviceType)
                {
                    case DeviceType.Ipad:
                        sceneIndexList = new List<int>() { 7, 17 };
                        break;
                    case DeviceType.IphoneX:
                        sceneIndexList = new List<int>() { 7, 18};
                        break;
                    default:
                        sceneIndexList = new List<int>() { 7, 10 };
                        break;
                }
                break;

            case PlayerGuideType.PawHammerUnlocked:
                sceneIndexList = new List<int>() { 3};
                isForceClick = true;
                break;

            case PlayerGuideType.switchUnlocked:
                sceneIndexList = new List<int>() { 4 };
                isForceClick = true;
                break;

            case PlayerGuideType.unicornUnlocked:
                sceneIndexList = new List<int>() { 5 };
                isForceClick = true;
                break;

            case PlayerGuideType.blueCandyUnlocked:
                sceneIndexList = new List<int>() { 6 };
                isForceClick = true;
                break;

            case PlayerGuideType.mapCatBombUnlocked:
                sceneIndexList = new List<int>() {0, 3 };
                isForceClick = true;
                break;

            case PlayerGuideType.mapRainbowBombUnlocked:
                sceneIndexList = new List<int>() { 1, 3 };
                isForceClick = true;
                break;

            case PlayerGuideType.mapCrossBombUnlocked:
                sceneIndexList = new List<int>() { 2, 3 };
                isForceClick = true;
                break;

            case PlayerGuideType.bonusMoves:
                sceneIndexList = new List<int>() { 4, 3 };
                isForceClick = true;
                break;

            case PlayerGuideType.blockBubble:
                switch (Helper.GD().deviceType)
                {
                    case DeviceType.Ipad:
                        sceneIndexList = new List<int>() { 13};
                        break;
                    case DeviceType.IphoneX:
                        sceneIndexList = new List<int>() { 14 };
                        break;
                    default:
                        sceneIndexList = new List<int>() { 8 };
                        break;
                }
                break;

            case PlayerGuideType.cleanIce:
                switch (Helper.GD().deviceType)
                {
                    case DeviceType.Ipad:
                        sceneIndexList = new List<int>() { 15 };
                        break;
                    case DeviceType.IphoneX:
                        sceneIndexList = new List<int>() { 16 };
                        break;
                    default:
                        sceneIndexList = new List<int>() { 9 };
                        break;
                }
                break;

            case PlayerGuideType.blueAngel:
                switch (Helper.GD().deviceType)
                {
                    case DeviceType.Ipad:
                        sceneIndexList = new List<int>() {12,19 };
                        break;
                    case DeviceType.IphoneX:
                        sceneIndexList = new List<int>() { 12, 20 };
                        break;
                    default:
                        sceneIndexList = new List<int>() { 12, 11 };
                        break;
                }
                break;


        }

        // Refresh must run before the head scene is activated, so the force-click setup applies to
        // the scene about to appear.
        Refresh();

        sceneArr[GetCurrentSceneIndex()].SetActive(true);
        isClose = false;
    }

    void Refresh()
    {
        if (isForceClick)
        {

            var temScene = sceneArr[GetCurrentSceneIndex()].GetComponent<PlayerGuildeScene>();
            var needClickBtn = temScene.needClickBtn;
            // Adds a Canvas with override sorting (UI layer, order 10) so the target button draws
            // above the overlay. Update destroys this canvas before advancing, so each button
            // carries it only while its scene is shown.
            var buttonCanvas = needClickBtn.AddComponent<Canvas>();
            buttonCanvas.overrideSorting = true;
            buttonCanvas.sortingLayerName = "UI";
            buttonCanvas.sortingOrder = 10;

            tapToContinueTx.gameObject.SetActive(false);

            temScene.lightMask.GetComponent<SpriteMask>().enabled = false;

            // Force-click mode hides the tap-to-continue text and shows the click-blocking image;
            // the else branch does the reverse.
            blockClickImg.gameObject.SetActive(true);
        }
        else
        {
            tapToContinueTx.gameObject.SetActive(true);
            blockClickImg.gameObject.SetActive(false);
        }

    }

    void OnDisable()
    {

        Debug.Log("OnDisable");
        if (closeAct != null)
        {
            closeAct();
        }

    }

    /// <summary>
    /// Throws if the list is empty, which is why FlipScene checks Count before reading the head
    /// again.
    /// </summary>
    int GetCurrentSceneIndex()
    {
        return sceneIndexList[0];
    }



    void FlipScene()
    {

        Helper.GD().audioSourcePlayer.PlayWithName("Turn");

        sceneArr[GetCurrentSceneIndex()].SetActive(false);
        sceneIndexList.RemoveAt(0);
        if (sceneIndexList.Count > 0)
        {
            Refresh();
            sceneArr[GetCurrentSceneIndex()].SetActive(true);

        }
        else
        {
            // Deactivating the object triggers OnDisable and therefore closeAct.
            gameObject.SetActive(false);
            isClose = true;
        }
    }




    public void OnLightMaskClick()
    {
        Debug.Log("click");
    }

	// Update is called once per frame
	void Update () {

        // GetMouseButtonUp(0) also fires when a touch is released, because Unity maps touches to
        // mouse button 0.
        if (Input.GetMouseButtonUp(0) && !isClose)
        {


            if (isForceClick)
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                // For the tap to register, the "mask" object needs a 2D collider along the camera
                // ray.
                RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction);
                foreach (RaycastHit2D hit in hits)
                {
                    if (hit.collider != null && hit.collider.gameObject.name == "mask")
                    {
                        // The button is read before FlipScene runs, because FlipScene moves the
                        // head to the next scene.
                        var obj = sceneArr[GetCurrentSceneIndex()].GetComponent<PlayerGuildeScene>().needClickBtn;
                        Destroy(obj.GetComponent<Canvas>());
                        FlipScene();
                        // The synthetic click is sent after the guide has advanced, so the
                        // button's own handler runs with the next scene already set up. The break
                        // stops further hits from advancing again.
                        ExecuteEvents.Execute(obj, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
                        break;
                    }
                }
            }
            else
            {
                FlipScene();
            }

        }

    }   
}
