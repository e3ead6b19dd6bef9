// Stand-in for the Ricimi UI kit (namespace Ricimi): the scene Transition that loads a scene after
// its fade, the Popup behind the game's panels (a backdrop while open, Close that plays the closing
// and hides the panel), and AnimatedButton, a button that clicks only while enabled.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Ricimi
{
    public class Transition : MonoBehaviour
    {
        /// Fades the screen out over `duration` seconds, then loads `scene`.
        public static void LoadLevel(string scene, float duration)
        {
            var go = new GameObject("Transition");
            DontDestroyOnLoad(go);
            var tr = go.AddComponent<Transition>();
            tr.StartCoroutine(tr.Run(scene, duration));
        }

        IEnumerator Run(string scene, float duration)
        {
            yield return new WaitForSeconds(duration);
            SceneManager.LoadScene(scene);
            Destroy(gameObject);
        }
    }

    public class Popup : MonoBehaviour
    {
        /// Whether opening shows the dark backdrop behind the panel.
        public bool isAddBG = true;

        [NonSerialized] GameObject background;
        [NonSerialized] bool closing;

        /// The backdrop: an object placed just behind the panel, shown while the panel is open.
        public GameObject m_background
        {
            get
            {
                if (background == null)
                {
                    background = new GameObject("PopupBackground");
                    background.SetActive(false);
                    background.transform.SetParent(transform.parent, false);
                    PlaceBackground();
                }
                return background;
            }
        }

        void PlaceBackground()
        {
            if (transform.parent == null) return;
            background.transform.SetAsLastSibling();
            background.transform.SetSiblingIndex(transform.GetSiblingIndex());
        }

        void OnEnable()
        {
            closing = false;
            if (isAddBG)
            {
                m_background.SetActive(true);
                PlaceBackground();
            }
        }

        /// Hides the backdrop, plays the panel's "Close" state if its Animator has one, then
        /// deactivates the panel (callers open it again with SetActive(true)).
        public void Close()
        {
            if (closing || !gameObject.activeInHierarchy) return;
            closing = true;
            if (background != null) background.SetActive(false);
            var animator = GetComponent<Animator>();
            var clip = animator != null && animator.enabled ? animator.clips.Find(c => c.name == "Close") : null;
            if (clip == null)
            {
                gameObject.SetActive(false);
                return;
            }
            animator.Play("Close");
            StartCoroutine(Deactivate(clip.length / Math.Max(animator.speed, 1e-3f)));
        }

        IEnumerator Deactivate(float after)
        {
            yield return new WaitForSeconds(after);
            gameObject.SetActive(false);
        }

        void OnDisable()
        {
            closing = false;
            if (background != null) background.SetActive(false);
        }

        void OnDestroy()
        {
            if (background != null) Destroy(background);
        }
    }

    /// The level popup's row of stars and its backdrop (the panel's Popup backdrop).
    public class PlayPopup : MonoBehaviour
    {
        public GameObject[] stars = new GameObject[0];

        public GameObject m_background => GetComponent<Popup>().m_background;

        public void SetAchievedStars(int starsObtained)
        {
            for (int i = 0; i < stars.Length; i++) stars[i].SetActive(i < starsObtained);
        }
    }

    public class AnimatedButton : MonoBehaviour
    {
        /// What a click does; wired by the scene's builder.
        [NonSerialized] public Action onClick;

        /// A press on the button: does its click only while the button is active and enabled.
        public void OnClick()
        {
            if (!isActiveAndEnabled) return;
            onClick?.Invoke();
        }
    }
}
