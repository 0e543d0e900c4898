// Stand-in for the Unity engine (UnityEngine): assets and Resources (prefabs the host registers, files next to the program).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Func<Object>> builders = new Dictionary<string, Func<Object>>();
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        /// Host: what Load(path) returns. The builder runs once, at the first Load; GameObjects it makes are
        /// prefabs (assets): outside the scene, no messages, only copied by Instantiate.
        public static void Register(string path, Func<Object> builder)
        {
            path = Normalize(path);
            builders[path] = builder;
            cache.Remove(path);
        }

        /// A registered prefab, else a file Resources/<path>.<extension> next to the program:
        /// text (.txt .xml .json .bytes ...) as TextAsset, images as a blank Texture2D, sounds as a silent AudioClip.
        public static Object Load(string path)
        {
            path = Normalize(path);
            if (cache.TryGetValue(path, out Object found) && found) return found;
            Object obj = null;
            if (builders.TryGetValue(path, out Func<Object> build))
            {
                Engine.assetDepth++;
                try { obj = build(); }
                finally { Engine.assetDepth--; }
            }
            else obj = LoadFile(path);
            if (obj != null) cache[path] = obj;
            return obj;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object obj = Load(path);
            if (obj == null || systemTypeInstance.IsInstanceOfType(obj)) return obj;
            if (obj is GameObject g && typeof(Component).IsAssignableFrom(systemTypeInstance)) return g.GetComponent(systemTypeInstance);
            return null;
        }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        /// <summary>
        /// Unloads nothing here and returns an operation that is already done, unlike Unity, where
        /// it unloads the assets nothing refers to.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        /// Objects of the type in the scene, inactive ones included.
        public static Object[] FindObjectsOfTypeAll(Type type) { return Engine.FindAll(type, true); }

        internal static void ClearCache()
        {
            foreach (Object o in cache.Values) o.destroyed = true;
            cache.Clear();
        }

        private static string Normalize(string path) { return (path ?? "").Replace('\\', '/').Trim('/'); }

        private static Object LoadFile(string path)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            string name = Path.GetFileName(path);
            if (name.Length == 0 || !Directory.Exists(dir)) return null;
            foreach (string file in Directory.GetFiles(dir, name + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(file) != name) continue;
                byte[] bytes = File.ReadAllBytes(file);
                switch (Path.GetExtension(file).ToLowerInvariant())
                {
                    case ".txt": case ".xml": case ".json": case ".bytes": case ".csv": case ".html": case ".htm": case ".yaml":
                        return new TextAsset(bytes) { name = name };
                    case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd": case ".gif": case ".bmp": case ".tif": case ".tiff":
                        return Texture2D.Placeholder(name, bytes);
                    case ".wav": case ".mp3": case ".ogg": case ".aif": case ".aiff":
                        return AudioClip.Silent(name, bytes);
                }
            }
            return null;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_bytes;
        public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        public TextAsset(byte[] bytes) { m_bytes = bytes ?? new byte[0]; }
        public byte[] bytes { get { return (byte[])m_bytes.Clone(); } }
        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(m_bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }
    }

    public class Texture : Object
    {
        internal int m_width, m_height;
        public int width { get { return m_width; } }
        public int height { get { return m_height; } }
    }

    /// No pixels: only the size.
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { m_width = width; m_height = height; }

        /// Size read from a PNG header; other images are 1x1.
        internal static Texture2D Placeholder(string name, byte[] b)
        {
            bool png = b.Length >= 24 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G';
            int w = png ? b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19] : 1;
            int h = png ? b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23] : 1;
            return new Texture2D(w, h) { name = name };
        }
    }

    /// Silent; only its length.
    public class AudioClip : Object
    {
        private float m_length;
        public float length { get { return m_length; } }

        /// A silent clip of lengthSamples / frequency seconds.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // Only the length is kept here: channels and stream are ignored, unlike Unity, which
            // uses them for the clip it creates.
            return new AudioClip { name = name, m_length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }

        /// Length from a WAV header (data size / bytes per second); other formats are 0 seconds long.
        internal static AudioClip Silent(string name, byte[] b)
        {
            float length = 0f;
            if (b.Length >= 44 && Encoding.ASCII.GetString(b, 0, 4) == "RIFF" && Encoding.ASCII.GetString(b, 8, 4) == "WAVE")
            {
                int byteRate = BitConverter.ToInt32(b, 28);
                if (byteRate > 0) length = (float)(b.Length - 44) / byteRate;
            }
            return new AudioClip { name = name, m_length = length };
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always gives a new shader with that name, even for a name that matches no shader,
        /// whereas Unity returns null when it finds none.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    /// Keeps the textures, offsets and scales set on it, by property name ("_MainTex" for mainTexture), and its colour.
    public class Material : Object
    {
        private Color m_color = Color.white;
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            textures = new Dictionary<string, Texture>(source.textures);
            offsets = new Dictionary<string, Vector2>(source.offsets);
            scales = new Dictionary<string, Vector2>(source.scales);
            m_color = source.m_color;
        }

        public Shader shader { get; set; }
        /// The main colour ("_Color"); white by default.
        public Color color { get { return m_color; } set { m_color = value; } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }
        public Texture GetTexture(string propertyName) { return textures.TryGetValue(propertyName, out Texture t) ? t : null; }
        public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }
        public Vector2 GetTextureOffset(string propertyName) { return offsets.TryGetValue(propertyName, out Vector2 v) ? v : Vector2.zero; }
        public void SetTextureScale(string propertyName, Vector2 scale) { scales[propertyName] = scale; }
        public Vector2 GetTextureScale(string propertyName) { return scales.TryGetValue(propertyName, out Vector2 v) ? v : Vector2.one; }

        internal override Object CloneAsset() { return new Material(this); }
    }

    public class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0];
        private int[] m_triangles = new int[0];
        /// Setting vertices or triangles recalculates the bounds.
        public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); } }
        public int[] triangles { get { return (int[])m_triangles.Clone(); } set { m_triangles = (int[])(value ?? new int[0]).Clone(); RecalculateBounds(); } }
        /// <summary>
        /// Unlike vertices and triangles, uv returns and stores the caller's array itself, so
        /// changing that array changes the mesh; Unity's uv returns a copy.
        /// </summary>
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = m_vertices[0], max = m_vertices[0];
            foreach (Vector3 v in m_vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        internal override Object CloneAsset()
        {
            return new Mesh { m_vertices = m_vertices, m_triangles = m_triangles, uv = (Vector2[])uv.Clone(), bounds = bounds };
        }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always done at once with full progress, unlike Unity's operations, which report their
        /// progress while they run.
        /// </summary>
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
    }

    /// There is no network: every request is done at once, with an error.
    public class WWW : IDisposable
    {
        public WWW(string url) { this.url = url; }
        public string url { get; }
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public string error { get { return "no network in this build: " + url; } }
        public AssetBundle assetBundle { get { return null; } }
        /// <summary>
        /// The version is ignored and nothing is cached or downloaded, unlike Unity.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
        public void Dispose() { }
    }

    public class AssetBundle : Object
    {
        internal AssetBundle() { }
        /// <summary>
        /// Always empty here, whereas Unity's LoadAll returns every asset in the bundle.
        /// </summary>
        public Object[] LoadAll() { return new Object[0]; }
    }
}
