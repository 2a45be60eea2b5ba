// Stand-in for UnityEngine's Renderer, MeshRenderer, SpriteRenderer, Sprite, Texture, Texture2D, Material, Mesh, AssetBundle, Camera and ParticleSystem, plain holders (Unity engine, absent here).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public int sortingOrder;
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
            // As Unity: a rect outside the texture gives no sprite.
            if (texture == null || rect.x < 0 || rect.y < 0 || rect.x + rect.width > texture.width || rect.y + rect.height > texture.height) {
                Debug.LogError(string.Format("Could not create sprite ({0}, {1}, {2}, {3}) from a {4}x{5} texture.",
                    rect.x, rect.y, rect.width, rect.height, texture == null ? 0 : texture.width, texture == null ? 0 : texture.height));
                return null;
            }
            // The sprite keeps none of texture, rect or pivot here, whereas a Unity Sprite reports
            // them through its texture, rect and pivot properties.
            return new Sprite();
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        byte[] _png;

        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Blank placeholder for missing art.
        public Texture2D() : this(8, 8) { }

        // From downloaded bytes: the size comes from the PNG header; anything else gives Unity's 8x8 stand-in.
        internal Texture2D(byte[] data) : this(8, 8) {
            if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') {
                width = BigEndian(data, 16);
                height = BigEndian(data, 20);
                _png = data;
            }
        }

        /// <summary>
        /// Gives back the downloaded PNG or a blank transparent one, not an encoding of pixels as
        /// in Unity, since no pixels are held here.
        /// </summary>
        public byte[] EncodeToPNG() {
            if (_png == null) _png = BlankPng(Math.Max(1, width), Math.Max(1, height));
            return (byte[])_png.Clone();
        }

        static int BigEndian(byte[] b, int i) { return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3]; }

        // A valid, fully transparent RGBA PNG of the given size.
        internal static byte[] BlankPng(int w, int h) {
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var ihdr = new byte[13];
            PutBigEndian(ihdr, 0, w);
            PutBigEndian(ihdr, 4, h);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true)) z.Write(new byte[h * (1 + w * 4)]);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void PutBigEndian(byte[] b, int i, int v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data) {
            var head = new byte[8];
            PutBigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
            foreach (byte b in data) crc = Crc(crc, b);
            var tail = new byte[4];
            PutBigEndian(tail, 0, (int)~crc);
            s.Write(head); s.Write(data); s.Write(tail);
        }

        static uint Crc(uint crc, byte b) {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            return crc;
        }
    }

    public class Material : Object { }

    public class Mesh : Object { }

    public class AssetBundle : Object
    {
        public Object mainAsset { get; set; }
    }

    public class Camera : Behaviour
    {
        // The first enabled Camera on an active object.
        public static Camera main {
            get {
                // There is no tag check: Unity's Camera.main gives the first enabled camera tagged
                // MainCamera, while this takes any enabled Camera.
                foreach (Object o in FindObjectsOfType(typeof(Camera))) {
                    var cam = (Camera)o;
                    if (cam.enabled) return cam;
                }
                return null;
            }
        }

        // No projection here: screen coordinates are used as world coordinates.
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }

    public class ParticleSystem : Component
    {
        public float duration = 1f;

        /// <summary>
        /// Does nothing here, while Unity starts emitting particles.
        /// </summary>
        public void Play() { }
    }
}
