// Stand-in for Unity's textures: Texture, Texture2D, RenderTexture, Sprite, Graphics.Blit and ImageConversion.
// Pixels are RGBA (Color32), row 0 at the bottom as in Unity. PNG through StbImageWriteSharp / StbImageSharp.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
    }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;
        internal Color32[] m_Pixels = new Color32[0];
        internal FilterMode m_FilterMode = FilterMode.Bilinear;

        protected Texture()
        {
        }

        public virtual int width => m_Width;
        public virtual int height => m_Height;
        public virtual int mipmapCount => 1;
        public FilterMode filterMode { get => m_FilterMode; set => m_FilterMode = value; }

        internal void Allocate(int w, int h)
        {
            if (w <= 0 || h <= 0) throw new ArgumentException($"Texture has out of range width / height ({w} x {h})");
            m_Width = w;
            m_Height = h;
            m_Pixels = new Color32[w * h];
        }

        // Bilinear (or nearest for Point filtering) sample at normalized coordinates, texel centres at (i + 0.5) / size.
        internal Color Sample(float u, float v)
        {
            // Only the full-size pixels are sampled, and coordinates past the edge clamp to the
            // border texel; Unity would pick a mip level when minifying and apply the texture's
            // wrap mode, which is Repeat by default.
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            if (m_FilterMode == FilterMode.Point)
                return At((int)Math.Floor(fx + 0.5f), (int)Math.Floor(fy + 0.5f));
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            var bottom = Color.Lerp(At(x0, y0), At(x0 + 1, y0), tx);
            var top = Color.Lerp(At(x0, y0 + 1), At(x0 + 1, y0 + 1), tx);
            return Color.Lerp(bottom, top, ty);
        }

        private Color At(int x, int y) => m_Pixels[Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1)];
    }

    public class Texture2D : Texture
    {
        internal TextureFormat m_Format;
        internal bool m_MipChain;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Allocate(width, height);
            // The format is only recorded: pixels always hold four channels, so an RGB24 texture
            // keeps any alpha written to it, where Unity would read it back as 255.
            m_Format = textureFormat;
            m_MipChain = mipChain;
        }

        public override int mipmapCount
        {
            get
            {
                if (!m_MipChain) return 1;
                int n = 1;
                for (int s = Math.Max(m_Width, m_Height); s > 1; s >>= 1) n++;
                return n;
            }
        }

        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < m_Pixels.Length)
                throw new ArgumentException("SetPixels32 called with invalid number of pixels in the array");
            Array.Copy(colors, m_Pixels, m_Pixels.Length);
        }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height)
                throw new ArgumentException($"Texture2D.SetPixels32: rect ({x}, {y}, {blockWidth}, {blockHeight}) is out of bounds of a {m_Width}x{m_Height} texture");
            if (colors == null || colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("SetPixels32 called with invalid number of pixels in the array");
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(colors, row * blockWidth, m_Pixels, (y + row) * m_Width + x, blockWidth);
        }

        // Copies the source rect of RenderTexture.active to (destX, destY); parts outside either texture are skipped.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            if (src == null)
            {
                Debug.LogError("ReadPixels was called to read pixels from system frame buffer, while not inside drawing frame.");
                return;
            }
            int sx = Mathf.RoundToInt(source.x), sy = Mathf.RoundToInt(source.y);
            int w = Mathf.RoundToInt(source.width), h = Mathf.RoundToInt(source.height);
            if (sx < 0 || sy < 0 || sx + w > src.m_Width || sy + h > src.m_Height)
                Debug.LogError("Trying to read pixel out of bounds");
            for (int j = 0; j < h; j++)
            {
                int ry = sy + j, dy = destY + j;
                if (ry < 0 || ry >= src.m_Height || dy < 0 || dy >= m_Height) continue;
                for (int i = 0; i < w; i++)
                {
                    int rx = sx + i, dx = destX + i;
                    if (rx < 0 || rx >= src.m_Width || dx < 0 || dx >= m_Width) continue;
                    m_Pixels[dy * m_Width + dx] = src.m_Pixels[ry * src.m_Width + rx];
                }
            }
        }

        // The stand-in keeps one copy of the pixels, so there is nothing to upload.
        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        private static RenderTexture s_Active;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            // Depth and format are ignored; every render texture stores RGBA pixels allocated
            // here, so Create has nothing left to do.
            Allocate(width, height);
        }

        public static RenderTexture active
        {
            get => s_Active;
            set => s_Active = value;
        }

        public bool Create()
        {
            return true;
        }

        internal void Clear(Color color, int x0, int y0, int x1, int y1)
        {
            Color32 c = color;
            for (int y = Math.Max(y0, 0); y < Math.Min(y1, m_Height); y++)
                for (int x = Math.Max(x0, 0); x < Math.Min(x1, m_Width); x++)
                    m_Pixels[y * m_Width + x] = c;
        }
    }

    public static class Graphics
    {
        // Scales the source over the whole target (bilinear, or nearest for Point filtering); the target becomes active.
        public static void Blit(Texture source, RenderTexture dest)
        {
            RenderTexture.active = dest;
            // A null destination ends the call here, where Unity would draw the source to the
            // screen.
            if (source == null || dest == null) return;
            for (int y = 0; y < dest.m_Height; y++)
            {
                float v = (y + 0.5f) / dest.m_Height;
                for (int x = 0; x < dest.m_Width; x++)
                    dest.m_Pixels[y * dest.m_Width + x] = source.Sample((x + 0.5f) / dest.m_Width, v);
            }
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            int w = tex.m_Width, h = tex.m_Height;
            bool alpha = tex.m_Format != TextureFormat.RGB24;
            int comp = alpha ? 4 : 3;
            var data = new byte[w * h * comp];
            for (int y = 0; y < h; y++)
            {
                // PNG rows run top to bottom.
                int src = (h - 1 - y) * w, dst = y * w * comp;
                for (int x = 0; x < w; x++, dst += comp)
                {
                    var p = tex.m_Pixels[src + x];
                    data[dst] = p.r;
                    data[dst + 1] = p.g;
                    data[dst + 2] = p.b;
                    if (alpha) data[dst + 3] = p.a;
                }
            }
            using (var stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(data, w, h,
                    alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
                return stream.ToArray();
            }
        }

        // Replaces size and contents with the image's; PNG becomes ARGB32, other formats RGB24. False on bad data.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            if (data == null || data.Length == 0) return false;
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (image == null || image.Data == null || image.Width <= 0 || image.Height <= 0) return false;
            bool png = data.Length > 4 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47;
            tex.Allocate(image.Width, image.Height);
            tex.m_Format = png ? TextureFormat.ARGB32 : TextureFormat.RGB24;
            int w = image.Width, h = image.Height;
            for (int y = 0; y < h; y++)
            {
                int src = (h - 1 - y) * w * 4, dst = y * w;
                for (int x = 0; x < w; x++, src += 4)
                    tex.m_Pixels[dst + x] = new Color32(image.Data[src], image.Data[src + 1], image.Data[src + 2], image.Data[src + 3]);
            }
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        internal Texture2D m_Texture;
        internal Rect m_Rect;

        private Sprite()
        {
        }

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (rect.x < 0 || rect.y < 0 || rect.width < 0 || rect.height < 0
                || rect.x + rect.width > texture.width || rect.y + rect.height > texture.height)
                throw new ArgumentException($"Could not create sprite ({rect.x}, {rect.y}, {rect.width}, {rect.height}) from a {texture.width}x{texture.height} texture.");
            // The pivot argument is ignored, unlike Unity, which keeps it as the sprite's pivot.
            return new Sprite { m_Texture = texture, m_Rect = rect };
        }
    }
}
