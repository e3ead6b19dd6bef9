/*
 * Spins the object each frame by rotateVector degrees per second, around local or world axes as
 * rotateSpace selects.
 */
using UnityEngine;

namespace MagicArsenal
{
    public class MagicRotation : MonoBehaviour
    {
        public enum spaceEnum { Local, World }

        public spaceEnum rotateSpace;
        [Header("Rotate axises by degrees per second")]
        public Vector3 rotateVector = Vector3.zero;

        // Use this for initialization
        private void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
            if (rotateSpace == spaceEnum.Local)
            {
                // Scaling by deltaTime ties the speed to time, not frame count. E.g. (0, 90, 0)
                // turns a quarter turn every second.
                transform.Rotate(rotateVector * Time.deltaTime);
            }
            if (rotateSpace == spaceEnum.World)
            {
                transform.Rotate(rotateVector * Time.deltaTime, Space.World);
            }
        }
    }
}
