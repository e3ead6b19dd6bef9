/*
 * Shows a pop-up that grants five extra moves one at a time, driven by animation-event callbacks.
 * OnEnable scales the panel in. In a callback passed to Helper.DW it hooks actions on the star and
 * the move icon, then plays the icon animation. Each icon cycle lowers cnt and replays the star.
 * Each star finish spawns a particle, calls addCurrentMoveCommand(1) and plays the AddMove sound.
 * Once cnt reaches 0 the icon stops, and the panel scales out and deactivates itself.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


public class AddMoveEffect : MonoBehaviour
{
    public GameObject particle;
    public GameObject star;
    public GameObject moveIcon;
    public Text plusTx;

    int cnt = 0;

    void Awake()
    {
        if (Helper.GD().deviceType == DeviceType.IphoneX)
        {
            // On this device type the panel is moved down 116 units, once, when it wakes.
            transform.localPosition -= new Vector3(0, 116, 0);
        }
    }

    void Start()
    {

    }

    void OnEnable()
    {
        // Reset each time the panel is shown, so showing it again grants five more.
        cnt = 5;

        transform.localScale = new Vector3(0, 0, 0);
        transform.DOScale(new Vector3(1, 1, 1), 0.3f).SetEase(Ease.OutBack);

        star.transform.localPosition = new Vector2(-2, 8);
        star.SetActive(true);
        plusTx.text = "+" + 5;
        Helper.DW(0.5f, () =>
        {
            star.GetComponent<AnimationFinishDetacter>().finishAct = () =>
            {
                GameObject par = GameObject.Instantiate(particle, this.transform);
                par.SetActive(true);
                Helper.GD().addCurrentMoveCommand(1);
                Helper.GD().audioSourcePlayer.PlayWithName("AddMove");
                if (cnt <= 0)
                {
                    star.SetActive(false);
                }
            };
            moveIcon.GetComponent<AnimationFinishDetacter>().finishAct = () =>
            {
                cnt--;
                star.SetActive(false);
                star.SetActive(true);
                star.GetComponent<Animation>().Play();
                Helper.DW(0.06f, () =>
                {
                    plusTx.text = "+" + cnt;
                });
            };
            moveIcon.GetComponent<AnimationFinishDetacter>().finishAct2 = () =>
            {


                if (cnt <= 0)
                {
                    moveIcon.GetComponent<Animation>().Stop();
                    Helper.DW(0.8f, () =>
                    {
                        transform.DOScale(new Vector3(0, 0, 0), 0.3f).SetEase(Ease.InBack);
                        Helper.DW(0.3f, () =>
                        {
                            this.gameObject.SetActive(false);
                        });

                    });
                }

            };
            moveIcon.GetComponent<Animation>().Play();
        });
    }
}
