// Stand-in for Unity's UnityEngine.Texture, Texture2D, TextureFormat and FilterMode. Nothing is drawn:
// a texture holds its size and a pixel buffer. LoadImage reads the size from a PNG, JPEG or WebP header (pixels are
// not decoded); EncodeToPNG writes a real PNG of the buffer.
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, RGBA4444 = 13 }
    public enum FilterMode { Point = 0, Bilinear = 1 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get { return m_Width; } }
        public virtual int height { get { return m_Height; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public sealed class Texture2D : Texture
    {
        TextureFormat m_Format;
        /// <summary>
        /// Raw bytes and Color32 pixels are separate buffers here, so writing one does not show in
        /// the other; in Unity both read and write the texture's single pixel data.
        /// </summary>
        byte[] m_Raw;
        Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The mipmap argument is ignored and no mip levels exist, whereas Unity allocates a mip
        /// chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            m_Width = width; m_Height = height; m_Format = format; m_Name = "";
        }

        public TextureFormat format { get { return m_Format; } }
        static int BytesPerPixel(TextureFormat f)
        {
            switch (f) { case TextureFormat.Alpha8: return 1; case TextureFormat.RGB565: case TextureFormat.RGBA4444: return 2; default: return 4; }
        }

        public byte[] GetRawTextureData()
        {
            int n = m_Width * m_Height * BytesPerPixel(m_Format);
            if (m_Raw == null || m_Raw.Length != n) m_Raw = new byte[n];
            return m_Raw;
        }
        /// <summary>
        /// The array is kept as given with no size check, and the next GetRawTextureData replaces
        /// an array of the wrong length with a zeroed one; Unity rejects data that is too short for
        /// the texture.
        /// </summary>
        public void LoadRawTextureData(byte[] data) { m_Raw = data; }
        public Color32[] GetPixels32() { return (Color32[])Pixels.Clone(); }
        public void SetPixels32(Color32[] colors) { m_Pixels = (Color32[])colors.Clone(); }
        Color32[] Pixels
        {
            get
            {
                if (m_Pixels == null || m_Pixels.Length != m_Width * m_Height) m_Pixels = new Color32[m_Width * m_Height];
                return m_Pixels;
            }
        }
        /// <summary>
        /// Empty here: Unity uploads pixel changes to the graphics device on Apply, but nothing is
        /// drawn in this stub, so the buffers simply stay as they are.
        /// </summary>
        public void Apply() { }

        /// Takes the image size from the header; false (and an 8x8 texture, as Unity) when the data is no PNG/JPEG/WebP.
        public bool LoadImage(byte[] data)
        {
            int w, h;
            m_Pixels = null; m_Raw = null;
            if (!ImageSize(data, out w, out h)) { m_Width = m_Height = 8; return false; }
            m_Width = w; m_Height = h; m_Format = TextureFormat.RGBA32;
            return true;
        }

        static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 16) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G' && d.Length >= 24)
            {
                w = BE32(d, 16); h = BE32(d, 20); return w > 0 && h > 0;
            }
            if (d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte m = d[i + 1];
                    if (m == 0xFF) { i++; continue; }
                    if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7)) { i += 2; continue; }
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6]; w = (d[i + 7] << 8) | d[i + 8];
                        return w > 0 && h > 0;
                    }
                    i += 2 + len;
                }
                return false;
            }
            if (d.Length >= 30 && d[0] == 'R' && d[1] == 'I' && d[2] == 'F' && d[3] == 'F' && d[8] == 'W' && d[9] == 'E' && d[10] == 'B' && d[11] == 'P')
            {
                string chunk = System.Text.Encoding.ASCII.GetString(d, 12, 4);
                if (chunk == "VP8 ") { w = (d[26] | (d[27] << 8)) & 0x3FFF; h = (d[28] | (d[29] << 8)) & 0x3FFF; }
                else if (chunk == "VP8L") { uint b = (uint)(d[21] | (d[22] << 8) | (d[23] << 16) | (d[24] << 24)); w = (int)(b & 0x3FFF) + 1; h = (int)((b >> 14) & 0x3FFF) + 1; }
                else if (chunk == "VP8X") { w = (d[24] | (d[25] << 8) | (d[26] << 16)) + 1; h = (d[27] | (d[28] << 8) | (d[29] << 16)) + 1; }
                return w > 0 && h > 0;
            }
            return false;
        }
        static int BE32(byte[] d, int o) { return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3]; }

        /// A real RGBA PNG of the pixel buffer (rows written top first, as Unity's bottom-up buffer is flipped).
        public byte[] EncodeToPNG()
        {
            var px = Pixels;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
                for (int y = m_Height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < m_Width; x++) { var c = px[y * m_Width + x]; z.WriteByte(c.r); z.WriteByte(c.g); z.WriteByte(c.b); z.WriteByte(c.a); }
                }
            var o = new MemoryStream();
            o.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            Put32(ihdr, 0, m_Width); Put32(ihdr, 4, m_Height); ihdr[8] = 8; ihdr[9] = 6;
            Chunk(o, "IHDR", ihdr); Chunk(o, "IDAT", raw.ToArray()); Chunk(o, "IEND", new byte[0]);
            return o.ToArray();
        }
        static void Put32(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            Put32(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8); s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
            foreach (var b in data) crc = Crc(crc, b);
            var c = new byte[4]; Put32(c, 0, (int)(crc ^ 0xFFFFFFFF)); s.Write(c, 0, 4);
        }
        static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            return crc;
        }
    }
}
