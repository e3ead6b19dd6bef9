/*
 * Plays named sound effects from child AudioSource objects and caches each lookup by name. Once
 * Helper.GD() is non-null, it stores itself there so other code can call PlayWithName and
 * StopWithName.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioSourcePlayer : MonoBehaviour
{
    private Dictionary<string, AudioSource> audioDic = new Dictionary<string, AudioSource>();

    private void Awake()
    {

    }

    private void Start()
    {
        StartCoroutine(InitDelayWork());
    }


    IEnumerator InitDelayWork()
    {
        yield return new WaitUntil(() =>
        {
            return Helper.GD() != null;
        });
        Helper.GD().audioSourcePlayer = this;
    }

    public void Play(AudioSource source)
    {
        source.Play();
    }


    public AudioSource PlayWithName(string name)
    {
        AudioSource source = null;

        // While isMuteSXF is set, nothing is looked up or played and null is returned.
        if (!Helper.SV().isMuteSXF)
        {
            if (!audioDic.ContainsKey(name))
            {
                // A missing child is not cached, so later calls search for it again.
                var aus = transform.Find(name);
                if (aus != null)
                {
                    source = aus.GetComponent<AudioSource>();
                    audioDic[name] = source;
                }
            }
            else
            {
                source = audioDic[name];
            }
        }

        if (source != null)
        {
            // BlockHole is started with Play, which restarts that source's clip; other names use
            // PlayOneShot, so repeated calls overlap.
            if (!string.Equals("BlockHole", name))
            {
                source.PlayOneShot(source.clip);
            }
            else
            {
                Play(source);
            }
        }

        return source;
    }

    public void StopWithName(string name)
    {
        if (audioDic.ContainsKey(name))
        {
            audioDic[name].Stop();
        }
    }
}
