// Stand-in for the Unity engine: assets. Nothing is drawn or played; an asset is a named blank,
// and missing art is a blank placeholder. Texture2D.LoadImage reads the size of a PNG or JPEG and
// refuses other bytes. An AssetBundle is the stand-in's own format: a UTF-8 list of asset names.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }

        public TextureWrapMode wrapMode { get; set; }

        /// <summary>
        /// A new texture here starts on Point, the enum's first value, while Unity starts a new
        /// Texture2D on Bilinear.
        /// </summary>
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        // Takes PNG or JPEG bytes; the size is read from the header, the pixels are not decoded.
        public bool LoadImage(byte[] data)
        {
            if (ImageSize(data, out int w, out int h))
            {
                width = w;
                height = h;
                pixels = new Color[w * h];
                return true;
            }
            return false;
        }

        private static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24)
            {
                return false;
            }
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return w > 0 && h > 0;
            }
            if (d[0] == 0xFF && d[1] == 0xD8)
            {
                for (int i = 2; i + 9 < d.Length;)
                {
                    if (d[i] != 0xFF)
                    {
                        return false;
                    }
                    int marker = d[i + 1];
                    int length = d[i + 2] << 8 | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = d[i + 5] << 8 | d[i + 6];
                        w = d[i + 7] << 8 | d[i + 8];
                        return w > 0 && h > 0;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }

        public void SetPixels(Color[] colors)
        {
            pixels = (Color[])colors.Clone();
        }

        /// <summary>
        /// Apply does nothing here, while Unity's Apply uploads the pixels set on the texture to
        /// the GPU; here, pixels set with SetPixels are read straight from the array by
        /// EncodeToPNG.
        /// </summary>
        public void Apply()
        {
        }

        // A real PNG of the texture's pixels (8-bit RGBA).
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    foreach (float v in new[] { c.r, c.g, c.b, c.a })
                    {
                        raw.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255));
                    }
                }
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true))
            {
                raw.Position = 0;
                raw.CopyTo(z);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var header = new byte[13];
            BigEndian(header, 0, width);
            BigEndian(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void BigEndian(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in head.Skip(4).Concat(data))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            var tail = new byte[4];
            BigEndian(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }
    }

    public struct WebCamDevice
    {
        public string name { get; set; }
    }

    // One camera is listed, and it plays nothing.
    public sealed class WebCamTexture : Texture
    {
        public WebCamTexture(string deviceName)
        {
        }

        public static WebCamDevice[] devices
        {
            get { return new[] { new WebCamDevice { name = "Camera" } }; }
        }

        /// <summary>
        /// Always false here, even after Play, while Unity's isPlaying turns true once a camera has
        /// started.
        /// </summary>
        public bool isPlaying
        {
            get { return false; }
        }

        public int requestedWidth { get; set; }

        public int requestedHeight { get; set; }

        public int videoRotationAngle
        {
            get { return 0; }
        }

        public bool videoVerticallyMirrored
        {
            get { return false; }
        }

        public void Play()
        {
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Gives a zeroed array of width times height, so every pixel is (0, 0, 0, 0), and with the
        /// default size of zero the array is empty; Unity's GetPixels gives the current camera
        /// frame.
        /// </summary>
        public Color[] GetPixels()
        {
            return new Color[width * height];
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture?.name };
        }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    public sealed class AudioClip : Object
    {
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; } = string.Empty;
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public static class Resources
    {
        internal static T Blank<T>(string name) where T : Object
        {
            if (typeof(T) == typeof(GameObject) || typeof(T) == typeof(Object))
            {
                return (T)(Object)Player.MakeChild(null, name, false).gameObject;
            }
            if (typeof(T).IsAbstract)
            {
                return (T)(Object)Blank<Texture2D>(name);
            }
            var blank = (T)Activator.CreateInstance(typeof(T), true);
            blank.name = name;
            // A missing animation's frame list: one frame, slice 0 of its blank one-slice sheet.
            if (blank is TextAsset frames && name.Contains(".animlist"))
            {
                frames.text = "0";
            }
            return blank;
        }

        /// <summary>
        /// Never gives null here, as every path yields a named blank, while Unity's Load returns
        /// null when no asset of that type is at the path.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            return Blank<T>(path);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return new[] { Blank<T>(path) };
        }

        /// <summary>
        /// The operation given back is already done, so isDone is true at once and a completed
        /// handler runs when it is added; in Unity the unloading runs over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return AsyncOperation.Finished();
        }
    }

    public sealed class AssetBundle : Object
    {
        private readonly HashSet<string> names;

        internal AssetBundle(string name, string list)
        {
            this.name = name;
            names = new HashSet<string>(list.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
        }

        public bool Contains(string name)
        {
            return names.Contains(name);
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return Contains(name) ? Resources.Blank<T>(name) : null;
        }

        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object
        {
            return Contains(name) ? new[] { Resources.Blank<T>(name) } : new T[0];
        }
    }

    public struct Cache
    {
        public string path
        {
            get { return Path.Combine(Application.persistentDataPath, "cache"); }
        }
    }

    // Downloads are not kept between runs, so the cache is always ready and empty.
    public static class Caching
    {
        public static bool ready
        {
            get { return true; }
        }

        public static Cache defaultCache
        {
            get { return new Cache(); }
        }

        public static bool ClearCache()
        {
            return true;
        }

        public static bool ClearAllCachedVersions(string assetBundleName)
        {
            return true;
        }
    }
}
