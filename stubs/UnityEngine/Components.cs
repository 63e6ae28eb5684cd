// Stand-in for Unity's built-in components (not Unity itself): colliders, renderers, text, cameras
// and audio hold their settings; the audio source prints what it plays, as the stand-in's speaker.
using System;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 center;

        internal void Bounds(out Vector2 min, out Vector2 max)
        {
            Vector3 scale = transform.localScale;
            Vector2 middle = (Vector2)transform.position + new Vector2(center.x * scale.x, center.y * scale.y);
            Vector2 half = new Vector2(Math.Abs(size.x * scale.x) / 2, Math.Abs(size.y * scale.y) / 2);
            min = middle - half;
            max = middle + half;
        }

        internal bool Overlaps(Collider2D other)
        {
            BoxCollider2D box = other as BoxCollider2D;
            if (box == null) return false;
            Bounds(out Vector2 min, out Vector2 max);
            box.Bounds(out Vector2 otherMin, out Vector2 otherMax);
            return min.x < otherMax.x && otherMin.x < max.x && min.y < otherMax.y && otherMin.y < max.y;
        }
    }

    public struct RaycastHit2D
    {
        public float fraction;
        public Vector2 point;
    }

    public static class Physics2D
    {
        /// <summary>Nearest hit on an active non-trigger box in the mask; a ray that starts inside a box hits at fraction 0.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            // With no hit, this returns the default struct, with fraction 0 and point zero, the
            // same as a ray that starts inside a box. Unity's RaycastHit2D also carries a
            // collider, which is null on a miss.
            RaycastHit2D best = new RaycastHit2D();
            float bestDistance = float.MaxValue;
            foreach (GameObject go in Engine.Active())
            {
                if ((layerMask & (1 << go.layer)) == 0) continue;
                // Only box colliders are hit here, as unrotated rectangles from position and local
                // scale. Unity's raycast checks every 2D collider shape and its rotation.
                foreach (BoxCollider2D box in System.Linq.Enumerable.OfType<BoxCollider2D>(go.components))
                {
                    if (box.isTrigger || !box.enabled) continue;
                    box.Bounds(out Vector2 min, out Vector2 max);
                    float near = 0, far = distance;
                    if (!Slab(origin.x, direction.x, min.x, max.x, ref near, ref far)) continue;
                    if (!Slab(origin.y, direction.y, min.y, max.y, ref near, ref far)) continue;
                    if (near < bestDistance)
                    {
                        bestDistance = near;
                        best = new RaycastHit2D { fraction = near / distance, point = origin + direction * near };
                    }
                }
            }
            return best;
        }

        static bool Slab(float origin, float direction, float min, float max, ref float near, ref float far)
        {
            if (direction == 0) return origin >= min && origin <= max;
            float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
            near = Math.Max(near, Math.Min(t1, t2));
            far = Math.Min(far, Math.Max(t1, t2));
            return near <= far;
        }
    }

    public class Renderer : Component { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = new Color(1, 1, 1, 1);
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Camera : Behaviour
    {
        public Rect rect = new Rect(0, 0, 1, 1);
    }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool mute;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // Prints the clip's name instead of producing sound, and mute only stops the print.
            isPlaying = true;
            Speak("play", clip);
        }

        public void Pause()
        {
            isPlaying = false;
            Speak("pause", clip);
        }

        public void PlayOneShot(AudioClip effect) { Speak("effect", effect); }

        void Speak(string what, AudioClip sound)
        {
            if (!mute) Console.WriteLine("[audio] " + what + " " + (sound == null ? "(none)" : sound.name));
        }
    }
}
