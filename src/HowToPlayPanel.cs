/*
 * Paged how-to-play popup that advances one page per click. OnEnable shows only the first page and
 * blocks clicks for 0.2 seconds through isClose. Update then turns a page on each mouse press.
 * After the last page it closes the popup and blocks further clicks, and OnDisable runs closeAct.
 * Start scales the parent for iPad and iPhone X layouts.
 */
using UnityEngine;

public class HowToPlayPanel : MonoBehaviour {



    public GameObject[] sceneArr;

    private int currentSceneIndex;
    public System.Action closeAct;
    private bool isClose;

    public bool isInMap = false;

    // Use this for initialization
    void Start () {
		switch (Helper.GD().deviceType)
        {
            case DeviceType.Ipad:
                if (isInMap)
                {
                    transform.parent.localScale = new Vector3(0.9f, 0.9f, 0.9f);
                }
                else
                {
                    transform.parent.localScale = new Vector3(0.79f, 0.79f, 0.79f);
                }
                
                GetComponent<Ricimi.Popup>().m_background.transform.localScale = new Vector3(2f, 2f, 2f);
                break;
            case DeviceType.IphoneX:
                if (isInMap)
                {
                    transform.parent.localScale = new Vector3(1.34f, 1.34f, 1.34f);
                }
                break;
            default:
                break;
        }
	}

    private void OnEnable()
    {
        currentSceneIndex = 0;
        foreach (var item in sceneArr)
        {
            item.gameObject.SetActive(false);
        }

        // sceneArr needs at least one page, or this index is out of range.
        sceneArr[currentSceneIndex].SetActive(true);

        isClose = true;
        // Clicks within the first 0.2 seconds are ignored.
        Helper.DW(0.2f, () =>
        {
            isClose = false;
        });
    }

    private void OnDisable()
    {
        if (closeAct != null)
        {
            closeAct();
        }
    }

    private void FlipScene()
    {
        Helper.GD().audioSourcePlayer.PlayWithName("Turn");
        sceneArr[currentSceneIndex].SetActive(false);

        currentSceneIndex++;

        if (currentSceneIndex < sceneArr.Length)
        {
            sceneArr[currentSceneIndex].SetActive(true);
        }
        else
        {
            GetComponent<Ricimi.Popup>().Close();
            // Stops Update from calling FlipScene again while the popup is closing, which would
            // index past the end of the array.
            isClose = true;
        }
    }

	// Update is called once per frame
	void Update () {
        if (Input.GetMouseButtonDown(0) && !isClose)
        {
            FlipScene();
        }
	}
}
