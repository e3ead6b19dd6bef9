/*
 * Shows the Number of the MapLevel found two levels up the hierarchy on this Text, and switches
 * the text to a fixed colour when that level is locked, all inside a callback passed to Helper.DW.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapLevelNumber : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
        Helper.DW(0f, () =>
        {
            var levelNum = transform.parent.parent.GetComponent<MapLevel>().Number;
            GetComponent<Text>().text = string.Empty + levelNum;
            if (transform.parent.parent.GetComponent<MapLevel>().IsLocked)
            {
                Color color;
                color = new Color();
                ColorUtility.TryParseHtmlString("#ABABABFF", out color);
                GetComponent<Text>().color = color;
            }
        });
    }


    private void OnEnable()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
