// Stand-in for Unity's rendering and animation components. There is no renderer: these keep the values they
// are given and record what is played or triggered. Texture2D gives a blank image that EncodeToPNG writes as a real PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        internal static Camera mainCached;
        public static Camera current;
        public static Camera main
        {
            get
            {
                // Only the tag and active state are checked, not whether the Camera is enabled,
                // unlike Unity's Camera.main.
                if (mainCached && mainCached.gameObject.CompareTag("MainCamera") && mainCached.gameObject.activeInHierarchy) return mainCached;
                mainCached = Engine.LiveObjects.Where(o => o.CompareTag("MainCamera") && o.activeInHierarchy)
                    .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);
                return mainCached;
            }
        }
        /// <summary>
        /// Orthographic by default here, unlike Unity, whose new cameras use perspective.
        /// </summary>
        public bool orthographic = true;
        public float orthographicSize = 5;
        /// 単純な正射影: カメラ前方の平面へ
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float unit = Screen.height / (2 * Mathf.Max(orthographicSize, 0.01f));
            return new Vector3(Screen.width / 2f + l.x * unit, Screen.height / 2f + l.y * unit, l.z);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
        /// メッシュの大きさ × 拡大率
        public Bounds bounds
        {
            get
            {
                // Centred on the transform and ignoring rotation, unlike Unity, whose bounds
                // enclose the rotated mesh in world space.
                var mesh = (this as SkinnedMeshRenderer)?.sharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh;
                return new Bounds(transform.position, Vector3.Scale(mesh != null ? mesh.bounds.size : Vector3.one, transform.lossyScale));
            }
        }
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Color color = Color.white; }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh = new Mesh(); }
    public class LineRenderer : Renderer
    {
        public int positionCount;
        public float startWidth, endWidth;
        public Vector3[] positions = new Vector3[0];
        public void SetPosition(int i, Vector3 p) { if (positions.Length <= i) Array.Resize(ref positions, i + 1); positions[i] = p; }
    }
    public class MeshFilter : Component
    {
        public Mesh sharedMesh = new Mesh();
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }
    [Serializable]
    public class Mesh : Object
    {
        public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
    }
    public class Material : Object
    {
        public Color color = Color.white;
    }
    public class Font : Object { }
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = Math.Max(1, width); this.height = Math.Max(1, height); }
        /// 画面は描かれないので、読み込んだ部分は白紙のまま
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
        /// 白紙 (RGBA 透明) の本物の PNG
        public byte[] EncodeToPNG()
        {
            var ms = new MemoryStream();
            ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(ms, "IHDR", BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + width * 4];
                for (int y = 0; y < height; y++) z.Write(row);
            }
            Chunk(ms, "IDAT", raw.ToArray());
            Chunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }
        static byte[] BigEndian(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        static void Chunk(Stream s, string type, byte[] data)
        {
            var t = System.Text.Encoding.ASCII.GetBytes(type);
            s.Write(BigEndian(data.Length));
            s.Write(t); s.Write(data);
            s.Write(BigEndian((int)Crc(t.Concat(data).ToArray())));
        }
        static uint Crc(byte[] bytes)
        {
            uint c = 0xffffffff;
            foreach (var b in bytes)
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xffffffff;
        }
    }
    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = "sprite" };
    }
    public class Skybox : Behaviour { public Material material; }

    public class Animator : Behaviour
    {
        public float speed = 1;
        [NonSerialized] public readonly List<string> triggers = new List<string>();
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        /// <summary>
        /// The id comes from the .NET string hash, so ids differ from Unity's and between
        /// processes. The name is stored so that SetTrigger(int) can record it.
        /// </summary>
        public static int StringToHash(string name) { int h = name.GetHashCode(StringComparison.Ordinal); names[h] = name; return h; }
        public void SetTrigger(int id) => SetTrigger(names.TryGetValue(id, out var n) ? n : id.ToString());
        public void SetTrigger(string name) { triggers.Add(name); }
    }

    public class ParticleSystem : Component
    {
        public int played;
        public void Play() { played++; }
    }
}
