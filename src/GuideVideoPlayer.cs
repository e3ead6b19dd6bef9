/*
 * Plays a video clip into a RawImage in a loop while the component is enabled. Each OnEnable
 * starts the playVideo coroutine. On its first run the coroutine adds a VideoPlayer to the
 * GameObject, and later runs reuse it. It prepares the player, waits for preparation, points the
 * image at the player's texture and plays. When playback stops while the component is still
 * enabled, the coroutine starts a fresh copy of itself, so the clip repeats.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class GuideVideoPlayer : MonoBehaviour {
    public RawImage image;
    public VideoClip videoToPlay;

    private VideoPlayer videoPlayer;

    private bool isClose = false;

    void Start () {
        
    }

    void Awake () 
    {
        
    }

    void OnEnable () {
        isClose = false;
        StartCoroutine(playVideo());
    }

    IEnumerator playVideo() {
        if (!this.enabled) {
            yield break;
        }

        Debug.Log("play video");
        if (videoPlayer == null) 
        {
            //Add VideoPlayer to the GameObject
            videoPlayer = gameObject.AddComponent<VideoPlayer>();

            //Set video To Play
            videoPlayer.source = VideoSource.VideoClip;
            videoPlayer.clip = videoToPlay;
        }

        //Prepare Video to prevent Buffering
        videoPlayer.Prepare();

        //Wait until video is prepared
        while (!videoPlayer.isPrepared)
        {
            yield return null;
        }

        image.texture = videoPlayer.texture;

        //Play Video
        Debug.Log(videoPlayer.time);

        Debug.Log("Playing Video");
        videoPlayer.Play();

        // Exits when playback ends or the component is disabled.
        while (videoPlayer.isPlaying && this.enabled) 
        {
            yield return null;
        }

        if (this.enabled) {
            StartCoroutine(playVideo());
        }

        Debug.Log("Done Playing Video");
    }

    void OnDisable() {
        isClose = true;
    }

    void Update () {
		
	}
}
