// Stand-in for Mono.Android's Android.Graphics.Bitmap: holds its ARGB pixels in memory.
using System;

namespace Android.Graphics
{
    public class Bitmap
    {
        public sealed class Config
        {
            public static readonly Config Argb8888 = new Config();

            private Config()
            {
            }
        }

        private readonly int[] _Pixels;

        public int Width { get; }
        public int Height { get; }
        public bool HasAlpha { get; set; }
        public bool IsMutable { get; }

        private Bitmap(int width, int height, int[] pixels, bool isMutable)
        {
            Width = width;
            Height = height;
            _Pixels = pixels;
            IsMutable = isMutable;
            HasAlpha = true;
        }

        // pixels: Width * Height ARGB values, row by row.
        internal static Bitmap FromPixels(int width, int height, int[] pixels, bool isMutable)
        {
            return new Bitmap(width, height, pixels, isMutable);
        }

        /// <summary>
        /// Samples the nearest source pixel whatever filter says, unlike Android, which blends
        /// neighbouring pixels when filter is true.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (dstWidth <= 0 || dstHeight <= 0)
                throw new ArgumentException("width and height must be > 0");
            if (dstWidth == src.Width && dstHeight == src.Height)
                return src;
            var pixels = new int[dstWidth * dstHeight];
            for (int y = 0; y < dstHeight; y++)
            {
                int sy = (int)((long)y * src.Height / dstHeight);
                for (int x = 0; x < dstWidth; x++)
                    pixels[y * dstWidth + x] = src._Pixels[sy * src.Width + (int)((long)x * src.Width / dstWidth)];
            }
            return new Bitmap(dstWidth, dstHeight, pixels, false) { HasAlpha = src.HasAlpha };
        }

        /// <summary>
        /// The config argument is ignored, and the copy keeps the source's ARGB pixels as they are.
        /// </summary>
        public Bitmap Copy(Config config, bool isMutable)
        {
            return new Bitmap(Width, Height, (int[])_Pixels.Clone(), isMutable) { HasAlpha = HasAlpha };
        }

        public int GetPixel(int x, int y)
        {
            CheckPixel(x, y);
            return _Pixels[y * Width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (!IsMutable)
                throw new InvalidOperationException("Bitmap is immutable");
            CheckPixel(x, y);
            _Pixels[y * Width + x] = color.ToArgb();
        }

        private void CheckPixel(int x, int y)
        {
            if (x < 0 || x >= Width)
                throw new ArgumentException("x must be >= 0 and < bitmap.width()");
            if (y < 0 || y >= Height)
                throw new ArgumentException("y must be >= 0 and < bitmap.height()");
        }
    }
}
