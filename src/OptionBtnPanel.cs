/*
 * Drives an option menu whose buttons unfold and fold with DOTween animations and Animators. It
 * toggles the sound and music mute flags on Helper.SV(), marking each muted button with a cloned
 * icon. Clicks are accepted only during normal play or on the map. Any mouse click outside the
 * option button while the menu is open folds it again, unless that click toggled sound or music.
 * OptionBtnMenuFoldAnimComplete finishes a fold by hiding the buttons and disabling their
 * Animators.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class OptionBtnPanel : MonoBehaviour
{

    /// <summary>
    /// Fold state; Update uses it to decide whether a stray click should fold the menu.
    /// </summary>
    bool isOptionBtnUnfold = false;

    public GameObject[] optionMenuBtnArr;

    public GameObject optionBtn;

    public bool isOnMap;

    void Start()
    {

        // Index 1 receives the music flag and index 2 the sound flag.
        MuteIcon(Helper.SV().isMuteBGM, optionMenuBtnArr[1]);
        MuteIcon(Helper.SV().isMuteSXF, optionMenuBtnArr[2]);
    }

    public void OptionBtnClick(Button sn)
    {
        Helper.GD().audioSourcePlayer.PlayWithName("Button");

        if (Helper.GD().gamePlayState == GamePlayState.GamePlayNormal || isOnMap)
        {
            // The button is blocked for 0.65 seconds, just past the 0.6 wait before the Animators
            // are enabled, so a second click cannot start a fold mid-unfold.
            sn.interactable = false;
            DoActionWithDelay(0.65f, () =>
            {
                sn.interactable = true;
            });

            if (!isOptionBtnUnfold)
            {
                foreach (GameObject btn in optionMenuBtnArr)
                {


                    btn.SetActive(true);
                    System.Action act = () =>
                    {
                        btn.GetComponent<Animator>().enabled = true;

                    };

                    DoActionWithDelay(0.6f, act);

                    foreach (DG.Tweening.DOTweenAnimation animation in btn.GetComponents<DG.Tweening.DOTweenAnimation>())
                    {

                        animation.DORestart(false);
                    }




                }
                isOptionBtnUnfold = true;
            }
            else
            {

                foreach (GameObject btn in optionMenuBtnArr)
                {
                    foreach (DG.Tweening.DOTweenAnimation animation in btn.GetComponents<DG.Tweening.DOTweenAnimation>())
                    {

                        // Folding plays the same tweens backwards; the buttons stay active until
                        // OptionBtnMenuFoldAnimComplete runs.
                        animation.DOPlayBackwards();
                    }
                }
                isOptionBtnUnfold = false;
            }

        }

    }

    public void OptionBtnMenuFoldAnimComplete()
    {
        foreach (GameObject obj in optionMenuBtnArr)
        {
            obj.SetActive(false);
            obj.GetComponent<Animator>().enabled = false;
        }
    }

    public void SoundBtnClick(GameObject soundBtn)
    {
        Helper.SV().isMuteSXF = !Helper.SV().isMuteSXF;

        MuteIcon(Helper.SV().isMuteSXF, soundBtn);
        Helper.GD().audioSourcePlayer.PlayWithName("Button");
    }

    public void MuteIcon(bool isMute, GameObject btn)
    {
        if (isMute)
        {
            // Mute clones the button's child named Image, renames the clone muteIcon and swaps in
            // the mute sprite; unmute finds that clone by name and destroys it. The button needs a
            // child named Image.
            GameObject mute = Instantiate(btn.transform.Find("Image").gameObject, btn.transform);
            mute.name = "muteIcon";
            mute.GetComponent<Image>().sprite = Helper.GD().muteIcon;
        }
        else
        {
            Transform mute = btn.transform.Find("muteIcon");
            if (mute != null)
            {
                Destroy(mute.gameObject);
            }
        }
    }

    public void MusicBtnClick(GameObject musicBtn)
    {
        Helper.SV().isMuteBGM = !Helper.SV().isMuteBGM;
        MuteIcon(Helper.SV().isMuteBGM, musicBtn);

        Helper.GD().RestartBGM();

        Helper.GD().audioSourcePlayer.PlayWithName("Button");
    }

    // Update is called once per frame
    void Update()
    {

        //监测是否点击非选项菜单键
        if (Input.GetMouseButtonDown(0))
        {
            bool isToggleClick = false;
            foreach (GameObject menuBtn in optionMenuBtnArr)
            {
                if (EventSystem.current.currentSelectedGameObject == menuBtn)
                {
                    if (string.Equals(menuBtn.name, "SoundBtn"))
                    {
                        SoundBtnClick(menuBtn);
                        isToggleClick = true;
                    }

                    if (string.Equals(menuBtn.name, "MusicIBtn"))
                    {
                        MusicBtnClick(menuBtn);
                        isToggleClick = true;
                    }
                }



            }

            Button optionBtnBT = optionBtn.GetComponent<Button>();
            // A click anywhere but the option button folds an open menu, unless the button is
            // still blocked or the click just toggled sound or music.
            if (EventSystem.current.currentSelectedGameObject != optionBtn && isOptionBtnUnfold && optionBtnBT.IsInteractable() && !isToggleClick)
            {

                OptionBtnClick(optionBtnBT);
            }
        }
    }

    public Coroutine DoActionWithDelay(float delay, System.Action act)
    {
        return StartCoroutine(ActionWithDelay(delay, act));
    }

    /// <summary>
    /// WaitForSeconds uses scaled time. The coroutine runs on this component, so it ends without
    /// acting if the object is deactivated or destroyed first.
    /// </summary>
    public IEnumerator ActionWithDelay(float delay, System.Action act)
    {
        yield return new WaitForSeconds(delay);
        act();
    }
}
