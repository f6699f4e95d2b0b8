// Stand-in for the Unity engine's TextAsset, Texture, Texture2D, ImageConversion, Sprite and texture enums (UnityEngine): only the members this project calls.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public partial class TextAsset : Object
    {
        private readonly byte[] _bytes;

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            _bytes = bytes;
        }

        public TextAsset(string text) : this("", Encoding.UTF8.GetBytes(text))
        {
        }

        public byte[] bytes => _bytes;

        public string text => Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF');
    }

    public partial class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    // The pixels are not held: a texture keeps the image file it was loaded from (if any) and its size.
    public partial class Texture2D : Texture
    {
        internal byte[] imageBytes;

        internal Texture2D() : this(1, 1)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.ARGB32, bool mipChain = true)
        {
            this.width = width;
            this.height = height;
        }

        // Drawing over the texture drops the kept image; EncodeToPNG then writes a blank one of its size.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            imageBytes = null;
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }
    }

    public static partial class ImageConversion
    {
        // Keeps a PNG or JPEG file and takes its size; anything else fails.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            if (!TryReadSize(data, out int w, out int h))
            {
                return false;
            }
            tex.width = w;
            tex.height = h;
            tex.imageBytes = data;
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            if (tex.imageBytes != null && IsPng(tex.imageBytes))
            {
                return tex.imageBytes;
            }
            // A texture created only by size, loaded from a JPEG, or drawn over with ReadPixels
            // encodes to a blank PNG here. Unity encodes the texture's actual pixels.
            return BlankPng(tex.width, tex.height);
        }

        private static bool IsPng(byte[] d) => d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G';

        private static int Be(byte[] d, int i, int n)
        {
            int v = 0;
            for (int k = 0; k < n; k++)
            {
                v = (v << 8) | d[i + k];
            }
            return v;
        }

        private static bool TryReadSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null)
            {
                return false;
            }
            if (IsPng(d))
            {
                w = Be(d, 16, 4);
                h = Be(d, 20, 4);
                return true;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
            {
                return false;
            }
            // JPEG: walk the segments to the first start-of-frame marker.
            for (int i = 2; i + 9 < d.Length && d[i] == 0xFF; i += 2 + Be(d, i + 2, 2))
            {
                int m = d[i + 1];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    h = Be(d, i + 5, 2);
                    w = Be(d, i + 7, 2);
                    return true;
                }
            }
            return false;
        }

        // A valid PNG of the given size, all pixels transparent black.
        private static byte[] BlankPng(int w, int h)
        {
            w = Math.Max(w, 1);
            h = Math.Max(h, 1);
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + w * 4];
                for (int y = 0; y < h; y++)
                {
                    z.Write(row);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var ihdr = new byte[13];
            PutBe(ihdr, 0, w);
            PutBe(ihdr, 4, h);
            ihdr[8] = 8;
            ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void PutBe(byte[] d, int i, int v)
        {
            d[i] = (byte)(v >> 24);
            d[i + 1] = (byte)(v >> 16);
            d[i + 2] = (byte)(v >> 8);
            d[i + 3] = (byte)v;
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            PutBe(head, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head);
            s.Write(data);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc >> 1) ^ (0xEDB88320 & (0 - (crc & 1)));
                }
            }
            var tail = new byte[4];
            PutBe(tail, 0, (int)~crc);
            s.Write(tail);
        }
    }

    public partial class Sprite : Object
    {
        internal Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            // The rect, pivot and pixelsPerUnit arguments are dropped, so the sprite holds only
            // its texture and a name copied from it. Unity's sprite keeps all three and exposes
            // them as its rect, pivot and pixelsPerUnit.
            return new Sprite { texture = texture, name = texture != null ? texture.name : "" };
        }
    }
}
