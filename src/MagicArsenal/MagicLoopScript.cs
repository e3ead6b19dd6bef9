using UnityEngine;
using System.Collections;

namespace MagicArsenal
{
    public class MagicLoopScript : MonoBehaviour
    {
        public GameObject chosenEffect;
        public float loopTimeLimit = 2f;

        // Start is called before the first frame update
        private void Start()
        {
            PlayEffect();
        }

        // Play effect in a loop after it's life time
        public void PlayEffect()
        {
            StartCoroutine("EffectLoop");
        }

        /// <summary>
        /// Spawns one copy at this object's position and rotation, destroys it after loopTimeLimit
        /// seconds, then starts a new pass through PlayEffect.
        /// </summary>
        private IEnumerator EffectLoop()
        {
            var effectPlayer = Instantiate(chosenEffect, transform.position, transform.rotation);
            yield return new WaitForSeconds(loopTimeLimit);
            Destroy(effectPlayer);

            PlayEffect();
        }
    }
}
