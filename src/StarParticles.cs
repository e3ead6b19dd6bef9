/*
 * A MonoBehaviour whose Start and Update are empty, so it does nothing.
 */
using System.Timers;
using UnityEngine;

public class StarParticles : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
