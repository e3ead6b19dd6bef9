using UnityEngine;

/// <summary>
/// Map balloon component. Its Start and Update are empty.
/// </summary>
public class MapBalloon : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
