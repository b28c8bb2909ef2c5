// Stand-in for Unity engine: Texture, Texture2D (pixels kept in memory, real PNG encoding), RenderTexture.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20,
        R8 = 63
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Shadowmap = 3,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7,
        ARGB2101010 = 8,
        DefaultHDR = 9,
        ARGB64 = 10,
        ARGBFloat = 11,
        RGFloat = 12,
        RGHalf = 13,
        RFloat = 14,
        RHalf = 15,
        R8 = 16,
        BGRA32 = 20
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1,
        sRGB = 2
    }

    public class Texture : Object
    {
        protected int m_width;
        protected int m_height;

        public virtual int width { get { return m_width; } set { m_width = value; } }
        public virtual int height { get { return m_height; } set { m_height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }

        public IntPtr GetNativeTexturePtr() { return IntPtr.Zero; }
    }

    public class Texture2D : Texture
    {
        private Color32[] m_pixels;
        private TextureFormat m_format;
        // Encoded bytes given to LoadImage (kept; decoding is not done).
        private byte[] m_imageBytes;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_format = textureFormat;
            Allocate(Math.Max(1, width), Math.Max(1, height));
        }

        private static Texture2D s_white;
        private static Texture2D s_black;

        public static Texture2D whiteTexture
        {
            get
            {
                if (s_white == null)
                {
                    s_white = new Texture2D(4, 4);
                    s_white.SetPixels32(Fill(16, new Color32(255, 255, 255, 255)));
                }
                return s_white;
            }
        }

        public static Texture2D blackTexture
        {
            get
            {
                if (s_black == null)
                {
                    s_black = new Texture2D(4, 4);
                    s_black.SetPixels32(Fill(16, new Color32(0, 0, 0, 255)));
                }
                return s_black;
            }
        }

        private static Color32[] Fill(int n, Color32 c)
        {
            Color32[] a = new Color32[n];
            for (int i = 0; i < n; i++) a[i] = c;
            return a;
        }

        private void Allocate(int w, int h)
        {
            m_width = w;
            m_height = h;
            m_pixels = new Color32[w * h];
        }

        public override int width { get { return m_width; } set { throw new NotSupportedException("Texture2D width is read-only; use Resize."); } }
        public override int height { get { return m_height; } set { throw new NotSupportedException("Texture2D height is read-only; use Resize."); } }
        public TextureFormat format { get { return m_format; } }
        public bool isReadable { get { return true; } }

        internal void CopyPixelsFrom(Texture2D other)
        {
            m_pixels = (Color32[])other.m_pixels.Clone();
        }

        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, m_width - 1);
            y = Mathf.Clamp(y, 0, m_height - 1);
            return m_pixels[y * m_width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
            m_pixels[y * m_width + x] = color;
        }

        public Color[] GetPixels() { return GetPixels(0, 0, m_width, m_height); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = GetPixel(x + i, y + j);
            return result;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_width, m_height, colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        public Color32[] GetPixels32() { return (Color32[])m_pixels.Clone(); }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < m_pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, m_pixels, m_pixels.Length);
        }

        public void LoadRawTextureData(byte[] data)
        {
            int bpp = m_format == TextureFormat.RGB24 ? 3 : m_format == TextureFormat.Alpha8 || m_format == TextureFormat.R8 ? 1 : 4;
            if (data == null || data.Length < m_pixels.Length * bpp) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < m_pixels.Length; i++)
            {
                int o = i * bpp;
                switch (m_format)
                {
                    case TextureFormat.RGB24: m_pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.ARGB32: m_pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    case TextureFormat.BGRA32: m_pixels[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]); break;
                    case TextureFormat.Alpha8: m_pixels[i] = new Color32(255, 255, 255, data[o]); break;
                    case TextureFormat.R8: m_pixels[i] = new Color32(data[o], 0, 0, 255); break;
                    default: m_pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                }
            }
        }

        // Keeps the encoded bytes; the size is read from a PNG header (1x1 otherwise), pixels stay blank.
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            m_imageBytes = (byte[])data.Clone();
            int w = 1, h = 1;
            bool png = data.Length >= 24 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47;
            if (png)
            {
                w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            else if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
            {
                return false;
            }
            if (w <= 0 || h <= 0 || (long)w * h > 64L * 1024 * 1024) return false;
            m_format = TextureFormat.RGBA32;
            Allocate(w, h);
            return true;
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public bool Resize(int width, int height)
        {
            Allocate(Math.Max(1, width), Math.Max(1, height));
            return true;
        }

        // Copies from RenderTexture.active (its pixels are blank unless something wrote them).
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture rt = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
            {
                for (int i = 0; i < (int)source.width; i++)
                {
                    Color c = rt != null ? rt.GetPixel((int)source.x + i, (int)source.y + j) : Color.black;
                    SetPixel(destX + i, destY + j, c);
                }
            }
        }

        public byte[] EncodeToPNG() { return Png.Encode(m_width, m_height, m_pixels); }

    }

    public class RenderTexture : Texture
    {
        private static RenderTexture s_active;
        private Color[] m_pixels;
        private bool m_created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_width = Math.Max(1, width);
            m_height = Math.Max(1, height);
            this.depth = depth;
            this.format = format;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }

        public static RenderTexture active
        {
            get { return s_active; }
            set { s_active = value; }
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;

        public override int width
        {
            get { return m_width; }
            set { m_width = value; m_pixels = null; }
        }

        public override int height
        {
            get { return m_height; }
            set { m_height = value; m_pixels = null; }
        }

        public bool Create()
        {
            m_created = true;
            return true;
        }

        public bool IsCreated() { return m_created; }

        public void Release()
        {
            m_created = false;
            m_pixels = null;
        }

        public void DiscardContents() { m_pixels = null; }

        internal Color GetPixel(int x, int y)
        {
            if (m_pixels == null || x < 0 || y < 0 || x >= m_width || y >= m_height) return Color.black;
            return m_pixels[y * m_width + x];
        }

        internal void SetPixels(Color[] pixels)
        {
            m_pixels = pixels;
        }

        private static readonly List<RenderTexture> s_temporaries = new List<RenderTexture>();

        public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0, RenderTextureFormat.Default); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default, 1); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) { return GetTemporary(width, height, depthBuffer, format, readWrite, 1); }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            RenderTexture rt = new RenderTexture(width, height, depthBuffer, format);
            rt.antiAliasing = antiAliasing;
            rt.Create();
            s_temporaries.Add(rt);
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null) return;
            s_temporaries.Remove(temp);
            temp.Release();
        }
    }

    // Minimal PNG writer (RGBA8, no filtering) using zlib from System.IO.Compression.
    internal static class Png
    {
        public static byte[] Encode(int width, int height, Color32[] pixels)
        {
            byte[] raw = new byte[(width * 4 + 1) * height];
            int p = 0;
            // PNG rows go top to bottom, Unity textures bottom to top
            for (int y = height - 1; y >= 0; y--)
            {
                raw[p++] = 0;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    raw[p++] = c.r;
                    raw[p++] = c.g;
                    raw[p++] = c.b;
                    raw[p++] = c.a;
                }
            }
            byte[] compressed;
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZLibStream z = new ZLibStream(ms, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
                compressed = ms.ToArray();
            }
            using (MemoryStream png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                byte[] ihdr = new byte[13];
                WriteInt(ihdr, 0, width);
                WriteInt(ihdr, 4, height);
                ihdr[8] = 8;
                ihdr[9] = 6;
                WriteChunk(png, "IHDR", ihdr);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void WriteInt(byte[] b, int o, int v)
        {
            b[o] = (byte)(v >> 24);
            b[o + 1] = (byte)(v >> 16);
            b[o + 2] = (byte)(v >> 8);
            b[o + 3] = (byte)v;
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] len = new byte[4];
            WriteInt(len, 0, data.Length);
            s.Write(len, 0, 4);
            byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = Crc(typeBytes, 0xFFFFFFFFu);
            crc = Crc(data, crc) ^ 0xFFFFFFFFu;
            byte[] crcBytes = new byte[4];
            WriteInt(crcBytes, 0, (int)crc);
            s.Write(crcBytes, 0, 4);
        }

        private static uint[] s_table;

        private static uint Crc(byte[] data, uint crc)
        {
            if (s_table == null)
            {
                s_table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    s_table[n] = c;
                }
            }
            foreach (byte b in data) crc = s_table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }
}
