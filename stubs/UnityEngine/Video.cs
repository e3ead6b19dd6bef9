// Stand-in for UnityEngine.Video: a VideoClip has a length and a frame size; a VideoPlayer prepares
// a clip in a frame, then plays it for the clip's length (or on, when looping) as the frames run.
using System;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }

    public class VideoClip : Object
    {
        public double length = 5;
        public uint width = 640, height = 360;
        public VideoClip() { }
        /// The host makes the clips a scene would hold.
        public VideoClip(string name, double length) { objName = name; this.length = length; }
    }

    public class VideoPlayer : Behaviour
    {
        public VideoSource source;
        public VideoClip clip;
        public bool isLooping;
        [NonSerialized] int readyFrame = -1;
        [NonSerialized] float startedAt = -1;
        [NonSerialized] Texture2D frame;

        /// Preparing takes until the next frame.
        public void Prepare() { if (readyFrame < 0) readyFrame = Time.frameCount + 1; }
        public bool isPrepared => clip != null && readyFrame >= 0 && Time.frameCount >= readyFrame;
        public Texture texture => isPrepared ? frame ?? (frame = new Texture2D((int)clip.width, (int)clip.height)) : null;

        public void Play() { Prepare(); startedAt = Time.time; }
        public void Stop() { startedAt = -1; readyFrame = -1; frame = null; }

        float played => startedAt < 0 ? 0 : Time.time - startedAt;
        public bool isPlaying => startedAt >= 0 && clip != null && enabled && (isLooping || played < clip.length);
        public double time => clip == null || startedAt < 0 ? 0 : isLooping ? played % clip.length : Math.Min(played, clip.length);
    }
}
