// Stand-in for the Unity engine (UnityEngine): built-in components (camera, renderers, text, colliders, audio, particles).
using System;

namespace UnityEngine
{
    /// Looks along its forward axis (+z without rotation); the viewport spans 2 * orthographicSize in height.
    public class Camera : Behaviour
    {
        public float depth;
        public int cullingMask = -1;
        /// <summary>
        /// Cameras here are orthographic unless changed, while a new Unity camera starts out with a
        /// perspective projection.
        /// </summary>
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;

        /// The first enabled camera on an active object tagged "MainCamera".
        public static Camera main { get { return Engine.MainCamera(); } }
        /// <summary>
        /// The view always covers the whole screen here, while Unity sizes it by the camera's
        /// viewport rectangle.
        /// </summary>
        public float pixelWidth { get { return Screen.width; } }
        public float pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// Half the view's height and width at distance z.
        private Vector2 HalfSize(float z)
        {
            float h = orthographic ? orthographicSize : z * (float)System.Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            return new Vector2(h * aspect, h);
        }

        /// x and y from 0 to 1 across the view; z is the distance in front of the camera.
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Vector2 half = HalfSize(v.z);
            var local = new Vector3((v.x * 2 - 1) * half.x, (v.y * 2 - 1) * half.y, v.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            Vector2 half = HalfSize(local.z);
            float hx = half.x == 0 ? 1 : half.x, hy = half.y == 0 ? 1 : half.y;
            return new Vector3(local.x / hx / 2 + 0.5f, local.y / hy / 2 + 0.5f, local.z);
        }
        /// Pixels, origin at the bottom left of the screen.
        public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z)); }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        /// Starts on the near plane.
        public Ray ScreenPointToRay(Vector3 s)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }
    }

    public class Renderer : Component
    {
        private bool m_enabled = true;
        private Material m_material;
        [NonSerialized] private bool ownsMaterial;

        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
        public Material sharedMaterial { get { return m_material; } set { m_material = value; ownsMaterial = false; } }
        /// As in Unity, reading it gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!ownsMaterial)
                {
                    m_material = m_material == null ? new Material() : new Material(m_material) { name = m_material.name + " (Instance)" };
                    ownsMaterial = true;
                }
                return m_material;
            }
            set { sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        /// <summary>
        /// A plain field here: reading it gives the assigned mesh itself, whereas Unity's mesh
        /// property gives this filter its own copy of the shared mesh and keeps the shared one in
        /// sharedMesh.
        /// </summary>
        public Mesh mesh;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum TextAlignment { Left, Center, Right }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public TextAnchor anchor = TextAnchor.UpperLeft;
        public TextAlignment alignment = TextAlignment.Left;
        public float characterSize = 1f;
        public int fontSize;
        public Font font;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform { get { return collider?.transform; } }
    }

    public class Collider : Component
    {
        private bool m_enabled = true;
        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!Intersect(ray, maxDistance, out float d)) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = this };
            return true;
        }

        /// <summary>
        /// The base collider never reports a hit, so in this stub only a BoxCollider can be found
        /// by raycasts.
        /// </summary>
        internal virtual bool Intersect(Ray ray, float maxDistance, out float distance) { distance = 0f; return false; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// World-space box around the rotated and scaled collider.
        public override Bounds bounds
        {
            get
            {
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3(i % 2 == 0 ? -0.5f : 0.5f, (i / 2) % 2 == 0 ? -0.5f : 0.5f, i < 4 ? -0.5f : 0.5f);
                    Vector3 p = transform.TransformPoint(center + Vector3.Scale(corner, size));
                    min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                    max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        /// The ray is taken into the collider's local space, where the box is axis-aligned.
        internal override bool Intersect(Ray ray, float maxDistance, out float distance)
        {
            distance = 0f;
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
            // tMin starts at 0, so a ray whose origin is inside the box hits it at distance 0,
            // while Unity's raycasts do not detect colliders that contain the ray's origin.
            float tMin = 0f, tMax = maxDistance;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, los = { lo.x, lo.y, lo.z }, his = { hi.x, hi.y, hi.z };
            for (int a = 0; a < 3; a++)
            {
                if (Math.Abs(ds[a]) < 1e-9f)
                {
                    if (os[a] < los[a] || os[a] > his[a]) return false;
                    continue;
                }
                float t1 = (los[a] - os[a]) / ds[a], t2 = (his[a] - os[a]) / ds[a];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax) return false;
            }
            distance = tMin;
            return true;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// The nearest enabled collider of an active object whose layer is in layerMask.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            bool hit = false;
            foreach (GameObject g in Engine.objects)
            {
                if (!g.activeInHierarchy || (layerMask & (1 << g.layer)) == 0) continue;
                foreach (Component c in g.components)
                    if (c is Collider col && col.enabled && col.Raycast(ray, out RaycastHit h, maxDistance) && (!hit || h.distance < hitInfo.distance))
                    {
                        hitInfo = h;
                        hit = true;
                    }
            }
            return hit;
        }
    }

    /// Keeps the play state only; time runs on while playing and it stops at the clip's end unless it loops.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public float time;
        [NonSerialized] private bool playing;

        public bool isPlaying { get { return playing; } }
        public void Play()
        {
            playing = true;
            if (!destroyed) Engine.playingAudio.Add(this);
        }
        public void Stop()
        {
            playing = false;
            time = 0f;
            Engine.playingAudio.Remove(this);
        }
        internal void Advance(float dt)
        {
            float length = clip == null ? 0f : clip.length;
            time += dt;
            if (time < length) return;
            if (loop && length > 0f) time %= length;
            else Stop();
        }
    }

    public class AudioListener : Behaviour { }

    /// Keeps the play state only.
    public class ParticleSystem : Component
    {
        public float startLifetime = 5f;
        [NonSerialized] private bool playing;
        public bool isPlaying { get { return playing; } }
        public void Play() { playing = true; }
        public void Stop() { playing = false; }
        /// <summary>
        /// Clear and Simulate do nothing in this stub, unlike Unity, where Clear removes the live
        /// particles and Simulate advances the simulation.
        /// </summary>
        public void Clear() { }
        public void Simulate(float t) { }
    }

    public class Animation : Behaviour { }
}
