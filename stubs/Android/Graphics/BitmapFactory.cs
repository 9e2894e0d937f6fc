// Stand-in for Mono.Android's Android.Graphics.BitmapFactory: decodes PNG (and what else StbImageSharp reads) into a Bitmap.
using StbImageSharp;

namespace Android.Graphics
{
    public static class BitmapFactory
    {
        // As on Android: null when the data cannot be decoded.
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if (data == null || length <= 0)
                return null;
            try
            {
                var bytes = new byte[length];
                System.Array.Copy(data, offset, bytes, 0, length);
                ImageResult image = ImageResult.FromMemory(bytes, ColorComponents.RedGreenBlueAlpha);
                var pixels = new int[image.Width * image.Height];
                for (int i = 0; i < pixels.Length; i++)
                {
                    byte[] d = image.Data;
                    pixels[i] = d[i * 4 + 3] << 24 | d[i * 4] << 16 | d[i * 4 + 1] << 8 | d[i * 4 + 2];
                }
                return Bitmap.FromPixels(image.Width, image.Height, pixels, false);
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
