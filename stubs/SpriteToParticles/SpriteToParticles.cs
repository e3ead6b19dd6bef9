// Stand-in for the Sprite To Particles asset (SpriteToParticlesAsset): a component that, while
// enabled, emits particles from the sprite of its object's SpriteRenderer through its ParticleSystem.
// Awake reads the renderer's sprite again, so the game calls it after changing that sprite.
using UnityEngine;

namespace SpriteToParticlesAsset
{
    public class SpriteToParticles : MonoBehaviour
    {
        /// Particles emitted per second while enabled.
        public float EmissionRate = 60f;

        [System.NonSerialized] SpriteRenderer spriteRenderer;
        [System.NonSerialized] ParticleSystem particles;
        [System.NonSerialized] Sprite sprite;
        [System.NonSerialized] float pending;

        public void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            particles = GetComponent<ParticleSystem>();
            sprite = spriteRenderer != null ? spriteRenderer.sprite : null;
            pending = 0;
        }

        void OnEnable()
        {
            if (particles != null && sprite != null) particles.Play();
        }

        void Update()
        {
            if (particles == null || sprite == null || spriteRenderer == null || !spriteRenderer.enabled) return;
            if (!particles.isPlaying) particles.Play();
            pending += EmissionRate * Time.deltaTime;
            int count = (int)pending;
            if (count <= 0) return;
            pending -= count;
            particles.Emit(count);
        }

        void OnDisable()
        {
            if (particles != null) particles.Stop();
        }
    }
}
