/*
 * Fades the attached Light to zero over life seconds; if killAfterLife is set, the object is
 * destroyed once the intensity reaches zero.
 */
using UnityEngine;

namespace MagicArsenal
{
    public class MagicLightFade : MonoBehaviour
    {
        private Light li;
        private float initIntensity;

        [Header("Seconds to dim the light")]
        public float life = 0.2f;
        public bool killAfterLife = true;

        // Use this for initialization
        private void Start()
        {
            if (gameObject.GetComponent<Light>())
            {
                li = gameObject.GetComponent<Light>();
                initIntensity = li.intensity;
            }
            else
            {
                print("No light object found on " + gameObject.name);
            }
        }

        // Update is called once per frame
        private void Update()
        {
            if (gameObject.GetComponent<Light>())
            {
                // Each frame subtracts initIntensity times the share of life that has passed. E.g.
                // intensity 2, life 0.2 and a 0.02 s frame subtract 0.2, reaching 0 after about
                // ten frames.
                li.intensity -= initIntensity * (Time.deltaTime / life);
                if (killAfterLife && li.intensity <= 0)
                {
                    Destroy(gameObject);
                }
            }
        }
    }
}
