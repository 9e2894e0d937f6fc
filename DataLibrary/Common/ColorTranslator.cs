/*
 * Converts between Android Color values and "#AARRGGBB" hex strings, and unpacks a decimal integer
 * holding red in its low byte, then green, then blue. ToHtml writes the same layout that FromHtml
 * reads, so the two round-trip.
 */
using Android.Graphics;
using System;

namespace DataLibrary.Common
{
    public class ColorTranslator
    {
        public static readonly string Transparent = "#00000000";

        public static Color GetColor(string colorString)
        {
            // Any bits above the blue byte are dropped and alpha is forced to 255. For example,
            // "65280" (0x00FF00) gives red 0, green 255, blue 0.
            int color = int.Parse(colorString);
            int red = (0xFF & color);
            int green = (0xFF & (color >> 8));
            int blue = (0xFF & (color >> 16));
            return Color.Argb(0xFF, red, green, blue);
        }

        public static string ToHtml(Color c)
        {
            return "#" + c.A.ToString("X2") + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        public static Color FromHtml(string htmlColor)
        {
            // Needs '#' followed by four hex pairs; shorter strings throw from Substring.
            byte a = (byte)HexToInt(htmlColor.Substring(1, 2));
            byte r = (byte)HexToInt(htmlColor.Substring(3, 2));
            byte g = (byte)HexToInt(htmlColor.Substring(5, 2));
            byte b = (byte)HexToInt(htmlColor.Substring(7, 2));

            return Color.Argb(a, r, g, b);
        }

        private static int HexToInt(string hexstr)
        {
            return Convert.ToInt32(hexstr, 16);
        }
    }
}
