/*
 * Gives each cloud a random Animator speed from 0.4 to 1.2 and a scale of 2 minus that speed, so
 * faster clouds are drawn smaller. It then re-enables the Animator through Helper.DW with a random
 * value from 0 to 10.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CloudAnim : MonoBehaviour {

	// Use this for initialization
	void Start () {
        StartCoroutine(InitDelayWork());
	}

    IEnumerator InitDelayWork()
    {
        yield return new WaitUntil(() => {

            return Helper.GD() != null;
        });
        float speed = Random.Range(0.4f, 1.2f);
        Animator anim = GetComponent<Animator>();
        anim.speed = speed;
        anim.enabled = false;
        // For example, a speed of 0.5 gives a scale of 1.5.
        transform.localScale = new Vector2(2 - speed, 2 - speed);
        float time = Random.Range(0f, 10f);
        Helper.DW(time, () => {
            // Unity's null check skips a cloud that has been destroyed.
            if (this != null)
            {
                anim.enabled = true;
            }
            
        });
    }

	// Update is called once per frame
	void Update () {
		
	}
}
