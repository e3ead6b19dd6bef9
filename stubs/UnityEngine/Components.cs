// Stand-in for the Unity engine's rendering, audio and animation components: they keep their
// state (sprite, colour, enabled, playing) and Animator/Animation play named states and clips for
// their length, fire their events and move on, so scripts that wait for them run on (the frame
// loop drives them as it drives scripts).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object { public int width = 64, height = 64; }
    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public Color[] GetPixels() => (Color[])pixels.Clone();
        /// <summary>
        /// Only checks that there are bytes and does not decode the image, so size and pixels stay
        /// as they were; the engine loads PNG or JPG data into the texture.
        /// </summary>
        public bool LoadImage(byte[] data) => data != null && data.Length > 0;
        public void Apply() { }
    }
    public enum TextureFormat { RGBA32, ARGB32, RGB24 }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        /// A blank sprite, the placeholder for art that is not here.
        public static Sprite Blank(string name) => new Sprite { objName = name, texture = new Texture2D(64, 64), rect = new Rect(0, 0, 64, 64) };
        /// <summary>
        /// The pivot is kept as passed, relative to the rect, while the engine's Sprite.pivot gives
        /// it in pixels.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { objName = "sprite", texture = texture, rect = rect, pivot = pivot };
        /// <summary>
        /// Assumes 100 pixels per unit and a centre at zero whatever the pivot.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / 100f, rect.height / 100f, 0));
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents => size / 2;
    }

    public class Material : Object { public Color color = Color.white; }
    public class Font : Object { }
    public class Shader : Object { }

    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public Material material = new Material();
        /// <summary>
        /// True for any enabled renderer on an active object; in the engine it means some camera
        /// sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
        public SpriteMaskInteraction maskInteraction;
        public Vector2 size = Vector2.one;
    }

    public class MeshRenderer : Renderer { }
    public class SpriteMask : Renderer { public Sprite sprite; }
    public class ParticleSystemRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Nothing here starts playback on awake, so isPlaying stays false until Play is called.
        /// </summary>
        public bool playOnAwake = true;
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Clear() { }
        public void Emit(int count) { }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public float range = 10f;
        public Color color = Color.white;
    }

    public class AudioClip : Object { public float length = 1f; }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake;
        float endsAt = -1;
        /// Names of the sounds played, newest last (what a listener would hear).
        public static readonly List<string> Played = new List<string>();
        public bool isPlaying => endsAt >= 0 && (loop || Time.time < endsAt);
        public void Play() { endsAt = Time.time + (clip != null ? clip.length : 1f); Played.Add(gameObject.name); }
        /// <summary>
        /// The given clip is ignored; this restarts the source's own clip and its timing.
        /// </summary>
        public void PlayOneShot(AudioClip c) => Play();
        public void Stop() => endsAt = -1;
        public void Pause() => endsAt = -1;
    }

    /// One named state of an Animator or clip of an Animation: its length, the state that follows
    /// it (or a loop), and events that call a method of the object's scripts at a time.
    [Serializable]
    public class AnimationClip : Object
    {
        public float length = 1f;
        public bool loop;
        public string next;
        public List<(float time, string function)> events = new List<(float, string)>();
        public AnimationClip() { }
        public AnimationClip(string name, float length, bool loop = false, string next = null, params (float, string)[] events)
        { objName = name; this.length = length; this.loop = loop; this.next = next; this.events = events.ToList(); }
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public bool IsName(string name) => state == name || (state != null && state.EndsWith("." + name));
    }

    public class Animator : MonoBehaviour
    {
        public List<AnimationClip> clips = new List<AnimationClip>();
        public string defaultState;
        public float speed = 1f;
        [NonSerialized] string state;
        [NonSerialized] float t;
        [NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        AnimationClip Clip(string n) => clips.FirstOrDefault(c => c.name == n);
        void OnEnable() { if (state == null) state = defaultState; }
        public void Play(string name) => Play(name, 0, 0);
        public void Play(string name, int layer) => Play(name, layer, 0);
        /// <summary>
        /// The layer is ignored, since the whole Animator has one current state.
        /// </summary>
        public void Play(string name, int layer, float normalizedTime)
        {
            state = name;
            var c = Clip(name);
            t = c == null ? 0 : normalizedTime * c.length;
        }
        public void Rebind() { state = defaultState; t = 0; }
        public bool GetBool(string n) => parameters.TryGetValue(n, out var v) && (bool)v;
        public void SetFloat(string n, float v) => parameters[n] = v;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            var c = Clip(state ?? "");
            return new AnimatorStateInfo { state = state, length = c?.length ?? 0, normalizedTime = c == null || c.length == 0 ? 1 : t / c.length };
        }

        void Update()
        {
            if (state == null) state = defaultState;
            var c = Clip(state ?? "");
            if (c == null) return;
            float before = t;
            t += Time.deltaTime * speed;
            foreach (var e in c.events.Where(e => e.time > before && e.time <= t).ToList())
                Engine.SendMessage(gameObject, e.function, null);
            if (t < c.length) return;
            // A finished state with no next one holds at its end, so normalizedTime stays 1, where
            // the engine lets it grow past 1.
            if (c.loop) t -= c.length;
            else if (c.next != null) { state = c.next; t = 0; }
            else t = c.length;
        }
    }

    public class Animation : MonoBehaviour
    {
        public List<AnimationClip> clips = new List<AnimationClip>();
        public AnimationClip clip;
        public bool playAutomatically = true;
        [NonSerialized] AnimationClip playing;
        [NonSerialized] float t;
        public bool isPlaying => playing != null;
        void OnEnable() { if (playAutomatically && clip != null) Play(clip.name); }
        public bool Play() { if (clip == null) clip = clips.FirstOrDefault(); return Play(clip?.name); }
        public bool Play(string name)
        {
            playing = clips.FirstOrDefault(c => c.name == name) ?? (clip != null && clip.name == name ? clip : null);
            t = 0;
            return playing != null;
        }
        public void Stop() => playing = null;
        public bool IsPlaying(string name) => playing != null && playing.name == name;

        void Update()
        {
            if (playing == null) return;
            var c = playing;
            float before = t;
            t += Time.deltaTime;
            foreach (var e in c.events.Where(e => e.time > before && e.time <= t).ToList())
            {
                Engine.SendMessage(gameObject, e.function, null);
                if (playing != c) return;
            }
            if (t < c.length) return;
            if (c.loop) t -= c.length; else playing = null;
        }
    }
}
